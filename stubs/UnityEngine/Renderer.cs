// Stand-in for Unity's UnityEngine.Renderer (Unity can't be had here): holds its material and
// enabled flag; draws nothing.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool myEnabled = true;
        private Material mySharedMaterial;
        private bool myOwnsMaterial;

        public bool enabled
        {
            get { return myEnabled; }
            set { myEnabled = value; }
        }

        public Material sharedMaterial
        {
            get { return mySharedMaterial; }
            set
            {
                mySharedMaterial = value;
                myOwnsMaterial = false;
            }
        }

        /// <summary>
        /// As in Unity, this renderer's own copy of the shared material, made on first read (so
        /// changes to it touch no other renderer); a material assigned here is used as it is.
        /// </summary>
        public Material material
        {
            get
            {
                if (mySharedMaterial != null && !myOwnsMaterial)
                {
                    mySharedMaterial = new Material(mySharedMaterial) { name = mySharedMaterial.name + " (Instance)" };
                    myOwnsMaterial = true;
                }
                return mySharedMaterial;
            }
            set
            {
                mySharedMaterial = value;
                myOwnsMaterial = true;
            }
        }

        /// <summary>A copy shares the material, and makes its own copy of it on first read of material.</summary>
        internal override Component cloneComponent()
        {
            Renderer copy = (Renderer) base.cloneComponent();
            copy.myOwnsMaterial = false;
            return copy;
        }
    }
}
