/*
 * A line object backed by a LineRenderer. LineClass.build starts the object, and construct
 * finishes creation, optionally parents it, and writes the width and the two endpoints in the
 * line's local space. setColor then gives it a material shared with every line of the same colour
 * and alpha.
 */
using App;
using Collections;
using ni.game.based;
using ni.game.logic;
using UnityEngine;
using ni.utils.material;

namespace ni.ui.controls
{
    public abstract class LineClass: Line 
    {
        public static Line build(Color color, float alpha, Vector3 beginPos, Vector3 endPos, float width,
            BaseObject parent = null)
        {
            var line = BaseObject.startObjectCreation<Line>();
            
            construct(line, color, alpha, beginPos, endPos, width, parent);

            return line;
        }
        
        public static void construct(Line line, Color color, float alpha, Vector3 beginPos, Vector3 endPos, float width,
            BaseObject parent = null)
        {
            line.onObjectCreated();
            if (parent != null)
            {
                parent.addChild(line);
            }
            
            var lineRenderer = line.getLineRenderer();
            lineRenderer.startWidth = width;
            lineRenderer.endWidth = width;
            lineRenderer.SetPosition(0, beginPos);
            lineRenderer.SetPosition(1, endPos);
            lineRenderer.useWorldSpace = false;

            line.setColor(color, alpha);
        }
    }
    
    public class Line : BaseObject
    {
        /// <summary>
        /// One material per RGB plus alpha, shared by every line using it, so altering a pooled
        /// material recolours each of those lines.
        /// </summary>
        private static readonly HashMap<Color, Material> materialPool = new HashMap<Color, Material>(10);
        /// <summary>
        /// White texture loaded when the first line is created and reused by every material made
        /// afterwards.
        /// </summary>
        private static Texture myTexture; 

        private LineRenderer myLineRenderer;
        public override void onObjectCreated()
        {
            if (myTexture == null)
            {
                myTexture = GameContext.resourceManager.Load<Texture>(SystemStrings.str_whitePixelPath).Asset();
            }
            
            base.onObjectCreated();
            name = "Line";
            
            myLineRenderer = addComponent<LineRenderer>();
        }
        
        public LineRenderer getLineRenderer()
        {
            return myLineRenderer;
        }

        /// <summary>
        /// Reads alpha back from the w component of the HSLA adjustment, where setColor stores it;
        /// the tint's own alpha is always written as 0.
        /// </summary>
        public override float getAlpha()
        {
            return myLineRenderer.sharedMaterial.GetVector(MaterialUtils._HSLAAdjust).w;
        }
        
        public void setColor(Color color, float alpha)
        {
            // The alpha argument replaces color.a in the key, so (1,0,0,0.5) and (1,0,0,1) get
            // separate materials, while color.a itself has no effect.
            var poolKey = new Color(color.r, color.g, color.b, alpha);
            var _material = materialPool[poolKey];
            
            if (_material == null)
            {
                _material = new Material(MaterialUtils.shaderHSBA);
                _material.SetTexture(MaterialUtils._MainTex, myTexture);
                color.a = 0f;
                _material.SetVector(MaterialUtils._Tint, color);
                _material.SetVector(MaterialUtils._HSLAAdjust, new Vector4(0, 0, 0, alpha));

                materialPool.Put(poolKey, _material);
            }
            
            myLineRenderer.sharedMaterial = _material;

        }
    }
}
