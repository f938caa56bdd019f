/*
 * Holds the UI pieces for resource lines, a stretchable textured grid mesh, a box-collider
 * container and popup show/hide timing. LineItem entries get their order from the game data
 * model's resource order. Multiline builds a grid of size_x by size_y quads from per-column widths
 * and per-row heights. When it is resized, its edge columns and rows keep their size and the inner
 * ones absorb the change, and its children are moved to match. buildMesh must run before
 * updateMesh because it allocates the vertex and UV arrays, and storeOriginalSizes fixes the
 * layout that child positions are mapped from. PopupTiming cancels any pending job before queueing
 * a new show or hide job, and a show plays a slide-and-grow tween.
 */
using System;
using System.Collections.Generic;
using App;
using App.Processing;
using Events;
using Animation2;
using Core;
using Components;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.serialization;
using ni.tween;
using ni.tween.ease;
using ni.utils.calc;
using ni.utils.colliders;
using ni.utils.material;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.ui
{
    /// <summary>
    /// Sorts ascending by positionInLine, which only sortLineItems assigns.
    /// </summary>
    public class LineItem : IComparable<LineItem>
    {
        private readonly Str icon;
        private readonly string value;
        private readonly Str fontColour;
        private readonly bool myIsEnoughRes;
        /// <summary>
        /// Starts at int.MaxValue, so an item whose icon is not in the resource order sorts after
        /// every item that is. Ties keep no guaranteed order, because List.Sort is not stable.
        /// </summary>
        private int positionInLine = int.MaxValue;

        public LineItem(Str icon, string value, Str fontColour, bool isEnoughRes)
        {
            this.icon = icon;
            this.value = value;
            this.fontColour = fontColour;
            myIsEnoughRes = isEnoughRes;
        }

        /// <summary>
        /// One shared instance, handed out by getList.
        /// </summary>
        private static readonly List<LineItem> lineItemList = new List<LineItem>();

        /// <summary>
        /// Each item's position becomes the index of its icon in the game's resource order. For
        /// example, with order [A,B,C] and items C, X, A, the positions are 2, MaxValue and 0, and
        /// the sorted list is A, C, X.
        /// </summary>
        public static void sortLineItems(List<LineItem> lineItemList)
        {

            Str[] allResOrder = GameContext.GetBootManager().getGameDataModel().getResourcesOrder();
            for (int i = 0; i < lineItemList.Count; i++)
            {
                Str itemName = lineItemList[i].getIcon();
                int orderIndex = Array.IndexOf(allResOrder, itemName);
                if (orderIndex >= 0)
                {
                    lineItemList[i].positionInLine = orderIndex;
                }
            }

            lineItemList.Sort();
        }

        /// <summary>
        /// Clears and returns the same static list on every call, so a new call empties whatever an
        /// earlier caller filled.
        /// </summary>
        public static List<LineItem> getList()
        {
            lineItemList.Clear();
            return lineItemList;
        }

        public bool isEnoughRes()
        {
            return myIsEnoughRes;
        }

        public Str getIcon()
        {
            return icon;
        }

        public string getValue()
        {
            return value;
        }

        public Str getFontColor()
        {
            return fontColour;
        }

        public int CompareTo(LineItem other)
        {
            if (positionInLine > other.positionInLine) return 1;
            if (positionInLine < other.positionInLine) return -1;
            return 0;
        }
    }

    /// <summary>
    /// Vertex (row i, column j) sits at the running sums of myWidths[0..j] and myHeights[0..i], and
    /// the grid grows right and downward from the origin.
    /// </summary>
    public class Multiline : BaseObject
    {
        #region SERIALIZABLE FIELDS
        /// <summary>
        /// Counts of quads per axis. Each axis has one more vertex than its quad count, so size_x =
        /// 3 gives four width entries.
        /// </summary>
        public int size_x = 3;
        public int size_y = 3;

        /// <summary>
        /// Total size of the grid. updateMesh overwrites these with the actual sums of the parts,
        /// and the resize methods rely on that when they compute their ratios.
        /// </summary>
        private float myWidth = 1;
        private float myHeight = 1;
        #endregion

        #region vars

        public MeshApplier MULTILINE_APPLIER;

        /// <summary>
        /// Entry i is the gap between vertex column i-1 and column i. Index 0 is forced to 0, so in
        /// practice only indices 1 and up matter.
        /// </summary>
        public float[] myWidths;
        public float[] myHeights;
        /// <summary>
        /// The UVs applied per vertex column and row. The Original arrays are the serialized base
        /// values that setTextureFromFrame maps into an atlas frame.
        /// </summary>
        public float[] myUVX;
        public float[] myUVY;

        public float[] myUVXOriginal;
        public float[] myUVYOriginal;

        private Mesh myMesh;
        private Vector3[] myVertices;
        private Vector2[] myUV;

        public Str myTexturePath;
        private Str myResName;
        private Str mySequenceName;

        private Texture myTexture;
        /// <summary>
        /// Cumulative column and row boundaries of the layout as it was when storeOriginalSizes
        /// last ran. calculateCoord locates children against these.
        /// </summary>
        private float[] myOriginalXs;
        private float[] myOriginalYs;
        /// <summary>
        /// Taken from the animation frame. When set, updateMesh writes each row's UVs onto the
        /// mirrored row.
        /// </summary>
        private bool myRotated;
        #endregion

        #region BaseObject Implementation
        /// <summary>
        /// Adds the mesh collider to the window manager's ignore list. The destroy handler removes
        /// it again and frees the mesh.
        /// </summary>
        public override void onObjectCreated()
        {
            MeshCollider meshCollider = _sys_getViewObject().GetOrAddComponent<MeshCollider>();
            GameContext.windowManager.addColliderToIgnoreList(meshCollider);
            addDestroyHandler(new HookHandler(() =>
            {
                GameContext.windowManager.removeColliderFromIgnoreList(meshCollider);
                ni.utils.mesh.MeshUtils.freeMesh(myMesh);
            }));
        }

        public Texture getTexture()
        {
            return myTexture;
        }

        /// <summary>
        /// Logs and returns without changes if the animation JSON is missing. myUVXOriginal and
        /// myUVYOriginal must already be filled, as _unSerializeImpl does.
        /// </summary>
        public void setTextureFromFrame(Str maName, Str maSequence, int frameIndex)
        {
            JsonSerializer json = AnimatorRegistry.getJson(maName);
            if (json == null)
            {
                Debug.LogError("Cannot find MA: " + maName);
                return;
            }

            Str textureName = json.getStr("atlas");
            setTexture(textureName);
            // setTexture just set the path to the atlas. Clearing it makes serialize and
            // _unSerializeImpl use resName and sequenceName instead.
            myTexturePath = Str.Empty;
            myResName = maName;
            mySequenceName = maSequence;
            Frame readFrame = AnimatorRegistry.readFrame(AnimatorRegistry.getSequenceSerializer(json, maSequence).getJsonSerializerArray("frames"), frameIndex);
            myUVX = new float[myUVXOriginal.Length];
            myUVY = new float[myUVYOriginal.Length];
            // Maps base UVs into the frame rectangle. For example, with originals [0, 0.5, 1],
            // frame x 0.2 and width 0.4, the result is [0.2, 0.4, 0.6].
            for (int i = 0; i < myUVXOriginal.Length; i++)
            {
                myUVX[i] = (myUVXOriginal[i] * readFrame.myUVSize.x) + readFrame.myUV.x;
            }
            for (int i = 0; i < myUVYOriginal.Length; i++)
            {
                // Stores the values reversed and subtracted from 1. With originals [0, 0.5, 1],
                // frame y 0.1 and height 0.2, myUVY becomes [0.7, 0.8, 0.9], and updateMesh's 1 -
                // myUVY then gives rows top to bottom v = 0.3, 0.2, 0.1.
                myUVY[myUVYOriginal.Length - 1 - i] = 1 - (myUVYOriginal[i] * readFrame.myUVSize.y + readFrame.myUV.y);
            }
            myRotated = readFrame.myRotated;

            // buildMesh keeps these UVs only if myWidths and myHeights already have size+1
            // entries. Otherwise it regenerates them evenly.
            buildMesh();
        }

        /// <summary>
        /// A missing texture is logged and then thrown as GameLoadException, so nothing after this
        /// call runs.
        /// </summary>
        public void setTexture(Str texturePath)
        {
            myTexturePath = texturePath;
            ResourceHandle<Texture> textureHandle = GameContext.resourceManager.Load<Texture>(texturePath);

            if (textureHandle == null)
            {
                GameContext.GetLogger(LogLevel.error)?.Log("red", "Cannot find texture: " + texturePath);
                throw new GameLoadException("Cannot find texture: " + texturePath);
            }

            setTexture(textureHandle.Asset());
        }

        /// <summary>
        /// The renderer holder, its HSBA material and the texture binding are set up only on the
        /// first call, while rendererHolder is null. Later calls only replace myTexture.
        /// </summary>
        public void setTexture(Texture texture)
        {

            myTexture = texture;
            if (rendererHolder == null)
            {
                MeshRenderer meshRenderer = _sys_getViewObject().GetOrAddComponent<MeshRenderer>();
                Entity entity = getEntity();
                // The condition always passes.
                rendererHolder = new RendererHolder(meshRenderer, TransformDataComponent, new ConditionCheck(() => true));

                rendererHolder.allocMaterial(
                    "Multiline: " + name,
                    MaterialUtils.shaderHSBA
                );
                // Points the entity's renderer component back at this object.
                entity.getComponent<RendererComponent>(RendererComponent.index).baseObject = this;
                rendererHolder.setTexture(myTexture);
                updateShader();
            }
        }

        /// <summary>
        /// Writes both the view transform and the transform data component so the two agree. The
        /// getters read the view transform's local position.
        /// </summary>
        public override void setWindowX(float x)
        {
            transform.setPositionX(x);
            TransformDataComponent.SetX(x);
        }

        public override void setWindowY(float y)
        {
            transform.setPositionY(y);
            TransformDataComponent.SetY(y);
        }

        public override float getWindowX()
        {
            return transform.localPosition.x;
        }

        public override float getWindowY()
        {
            return transform.localPosition.y;
        }

        /// <summary>
        /// Each child's position as first seen after storeOriginalSizes cleared the map. Every
        /// resize maps from these rather than from positions already moved.
        /// </summary>
        private readonly Dictionary<object, PosAndSize> myChildrenOriginalPositions = new Dictionary<object, PosAndSize>();
        #endregion

        #region methods
        /// <summary>
        /// These write the arrays directly. The change shows only after updateMesh, and index 0 is
        /// reset to 0 there.
        /// </summary>
        public void setPartWidth(int index, float width)
        {
            myWidths[index] = width;
        }

        public void setPartHeight(int index, float height)
        {
            myHeights[index] = height;
        }

        public float getPartWidth(int index)
        {
            return myWidths[index];
        }

        public float getPartHeight(int index)
        {
            return myHeights[index];
        }

        public int getPartWidthCount()
        {
            return myWidths.Length;
        }

        public int getPartHeightCount()
        {
            return myHeights.Length;
        }

        /// <summary>
        /// Keeps column 1 and the last column fixed and spreads the rest over columns 2 to
        /// Length-2. The ratio uses myWidth before it is overwritten. For example, widths
        /// [0,10,20,20,10] with myWidth 60, resized to 100: edges sum to 20, dif = 80, ratio
        /// (60-20)/80 = 0.5, and the inner widths become 40 each. Equal width returns early.
        /// </summary>
        protected override void onSetWindowWidth(float width)
        {
            if (myWidth.equal(width))
            {
                return;
            }

            float widthSum = myWidths[1] + myWidths[myWidths.Length - 1];
            float dif = width - widthSum;
            float onscreenToReal = 0;
            if (dif > 0)
            {
                onscreenToReal = (myWidth - widthSum) / dif;
            }

            myWidth = width;
            // A zero ratio can come from dif <= 0 or from inner columns with no width, and it
            // falls back to an equal split of dif. When the new width is no larger than the edges,
            // that share is zero or negative. With fewer than four entries the loop does not run.
            if (onscreenToReal.zero())
            {
                onscreenToReal = dif / (myWidths.Length - 3);

                for (int i = 2; i < myWidths.Length - 1; i++)
                {
                    myWidths[i] = onscreenToReal;
                }
            }
            else
            {
                for (int i = 2; i < myWidths.Length - 1; i++)
                {
                    myWidths[i] /= onscreenToReal;
                }
            }



            // Pushes the new width into the alignment calc var so dependents see it.
            getAlignmentHolder().getWidthCalcVar().setValue(width);
        }


        /// <summary>
        /// Same scheme as onSetWindowWidth, applied to rows: row 1 and the last row stay fixed, and
        /// the inner rows scale by the old-to-new inner-height ratio.
        /// </summary>
        protected override void onSetWindowHeight(float height)
        {
            if (myHeight.equal(height))
            {
                return;
            }

            float heightSum = myHeights[1] + myHeights[myHeights.Length - 1];
            float dif = height - heightSum;
            float onscreenToReal = 0;
            if (dif > 0)
            {
                onscreenToReal = (myHeight - heightSum) / dif;
            }

            myHeight = height;
            if (onscreenToReal.zero())
            {
                onscreenToReal = dif / (myHeights.Length - 3);

                for (int i = 2; i < myHeights.Length - 1; i++)
                {
                    myHeights[i] = onscreenToReal;
                }
            }
            else
            {
                for (int i = 2; i < myHeights.Length - 1; i++)
                {
                    myHeights[i] /= onscreenToReal;
                }
            }

            getAlignmentHolder().getHeightCalcVar().setValue(height);
        }

        public override float getWindowWidth()
        {
            return myWidth;
        }

        public override float getWindowHeight()
        {
            return myHeight;
        }

        /// <summary>
        /// Rebuilds vertices first, then records any child not yet in the map at its current local
        /// position, and remaps every child from its recorded position.
        /// </summary>
        protected override void onApplyModifications()
        {
            updateMesh();
            IIndexedCollection<BaseObject> children = getChildren();

            for (int t = 0; t < children.GetCount(); t++)
            {
                BaseObject child = children.GetItem(t);
                PosAndSize posAndSize;
                myChildrenOriginalPositions.TryGetValue(child, out posAndSize);
                if (posAndSize == null)
                {
                    posAndSize = new PosAndSize(child.transform.localPosition, 0, 0);
                    myChildrenOriginalPositions.Add(child, posAndSize);
                }

                updateChildPosition(child, posAndSize);
            }

        }

        /// <summary>
        /// Maps a coordinate in the original layout to the current one. It finds the last boundary
        /// at or below coord, adds the current sizes of all columns passed, then adds the same
        /// fraction of the next column, or the unscaled overshoot past the last boundary. For
        /// example, original [0,10,20,10] gives boundaries [10,30,40]; with current [0,10,60,10],
        /// coord 20 becomes 10 + 60*0.5 = 40 and coord 45 becomes 80 + 5 = 85. It returns true only
        /// when the value changed.
        /// </summary>
        private bool calculateCoord(float[] originalCoords, float[] sizes, float coord, out float newCoord)
        {
            newCoord = coord;
            // Coordinates at or before the origin are left as they are.
            if (coord <= 0)
            {
                return false;
            }

            int currentCoordIndex = -1;

            int lastOriginalCoordIndex = originalCoords.Length - 1;

            for (int i = 0; i < originalCoords.Length; i++)
            {
                if (coord >= originalCoords[i])
                {
                    currentCoordIndex = i;
                }
            }

            float calculatedCoord = 0;
            for (int i = 1; i < currentCoordIndex + 2; i++)
            {
                calculatedCoord += sizes[i];
            }

            if (currentCoordIndex == lastOriginalCoordIndex)
            {
                calculatedCoord += (coord - originalCoords[lastOriginalCoordIndex]);
            }
            else
            {
                float priorMultilineDistance = 0;
                if (currentCoordIndex != -1)
                {
                    priorMultilineDistance = originalCoords[currentCoordIndex];
                }

                float onscreenMaDistance = originalCoords[currentCoordIndex + 1] - priorMultilineDistance;
                float current = coord - priorMultilineDistance;
                float topYRatio = current / onscreenMaDistance;

                calculatedCoord += sizes[currentCoordIndex + 2] * (topYRatio);
            }

            if (newCoord != calculatedCoord)
            {
                newCoord = calculatedCoord;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mesh rows grow toward negative y, so y is negated into a positive distance for the
        /// mapping and negated back when written.
        /// </summary>
        private void updateChildPosition(BaseObject control, PosAndSize originalPosSize)
        {
            float newX = originalPosSize.pos.x;
            float newY = -originalPosSize.pos.y;


            bool xChanged = calculateCoord(myOriginalXs, myWidths, newX, out newX);
            bool yChanged = calculateCoord(myOriginalYs, myHeights, newY, out newY);

            if (xChanged || yChanged)
            {
                control.TransformDataComponent.SetPositionXY(newX, -newY);
            }
        }

        /// <summary>
        /// Requires buildMesh to have allocated myVertices and myUV at (width entries) × (height
        /// entries). For example, widths [0,1,2,1] give vertex x positions 0, 1, 3 and 4 in every
        /// row.
        /// </summary>
        public void updateMesh()
        {
            myWidths[0] = 0;
            myHeights[0] = 0;

            int widthPartsCount = myWidths.Length;
            int heightPartsCount = myHeights.Length;

            float x = 0, y = 0;

            for (int i = 0; i < heightPartsCount; i++)
            {
                x = 0;

                y += myHeights[i];
                for (int j = 0; j < widthPartsCount; j++)
                {
                    x += myWidths[j];
                    int index = i * widthPartsCount + j;

                    myVertices[index] = new Vector3(x, -y, 0);
                    if (myRotated)
                    {
                        // Only the UV goes to the mirrored row index, so the texture is flipped
                        // vertically while the vertex positions stay in place.
                        index = (heightPartsCount - i - 1) * widthPartsCount + j;
                    }
                    myUV[index] = new Vector2(myUVX[j], 1 - myUVY[i]);
                }
            }

            myMesh.vertices = myVertices;
            myMesh.uv = myUV;

            // Records the real summed size, which the next resize compares against.
            myWidth = x;
            myHeight = y;
        }

        /// <summary>
        /// Regenerates the width and height arrays only when their length differs from size+1. The
        /// new parts split myWidth and myHeight evenly, and the UVs run from 0 to 1 in steps of
        /// 1/size. It then records original sizes, allocates the arrays and builds two triangles
        /// per quad.
        /// </summary>
        public void buildMesh()
        {
            int quadsCount = size_x * size_y;
            int verticesHorizontally = size_x + 1;
            int verticesVertically = size_y + 1;

            if (myWidths == null || myWidths.Length != verticesHorizontally)
            {
                myWidths = new float[verticesHorizontally];
                myUVX = new float[verticesHorizontally];

                myWidths[0] = 0;
                for (int i = 1; i < verticesHorizontally; i++)
                {
                    // For example, size_x 3 and myWidth 6 give [0,2,2,2] with UVs [0, 1/3, 2/3,
                    // 1]. myUVX[0] stays at its default of 0.
                    myWidths[i] = (1 / (float)size_x) * myWidth;
                    myUVX[i] = i / (float)size_x;
                }
            }

            if (myHeights == null || myHeights.Length != verticesVertically)
            {
                myHeights = new float[verticesVertically];
                myUVY = new float[verticesVertically];
                myHeights[0] = 0;
                for (int i = 1; i < verticesVertically; i++)
                {
                    myHeights[i] = (1 / (float)size_y) * myHeight;
                    myUVY[i] = i / (float)size_y;
                }
            }

            storeOriginalSizes();

            int trianglesCount = quadsCount * 2;
            int verticesCount = verticesHorizontally * verticesVertically;

            myVertices = new Vector3[verticesCount];
            myUV = new Vector2[verticesCount];

            int[] triangles = new int[trianglesCount * 3];

            for (int i = 0; i < size_y; i++)
            {
                for (int j = 0; j < size_x; j++)
                {
                    // Six indices per quad. With top-left a = i*w + j, the triangles are (a,
                    // a+w+1, a+w) and (a, a+1, a+w+1). For size_x 3 (w = 4), quad (0,0) gives
                    // [0,5,4,0,1,5].
                    int polygonOffset = (i * size_x + j) * 6;
                    triangles[polygonOffset + 0] = i * verticesHorizontally + j;
                    triangles[polygonOffset + 2] = i * verticesHorizontally + j + verticesHorizontally;
                    triangles[polygonOffset + 1] = i * verticesHorizontally + j + verticesHorizontally + 1;

                    triangles[polygonOffset + 3] = i * verticesHorizontally + j;
                    triangles[polygonOffset + 5] = i * verticesHorizontally + j + verticesHorizontally + 1;
                    triangles[polygonOffset + 4] = i * verticesHorizontally + j + 1;
                }
            }

            myMesh = ni.utils.mesh.MeshUtils.getMesh();
            myMesh.name = "multiline: " + name;
            // The mesh is cleared and applyModifications runs before triangles are assigned. Unity
            // rejects triangle indices beyond the current vertex count, so vertices have to be in
            // place first.
            myMesh.Clear();

            applyModifications();

            myMesh.triangles = triangles;

            myMesh.uv = myUV;

            MeshFilter mf = _sys_getViewObject().GetOrAddComponent<MeshFilter>();

            MeshCollider meshCollider = _sys_getViewObject().GetOrAddComponent<MeshCollider>();
            // The same mesh serves both rendering and the mesh collider.
            mf.mesh = myMesh;
            meshCollider.sharedMesh = myMesh;
        }

        /// <summary>
        /// Writes the base UVs rather than the frame-mapped ones, so loading can map them into the
        /// atlas frame again. A texture path and a resource name are written only when they are
        /// non-empty.
        /// </summary>
        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);

            serializer.add("size_x", size_x);
            serializer.add("size_y", size_y);

            serializer.add("Width", myWidth);
            serializer.add("Height", myHeight);

            if (!Str.isNullOrEmpty(myTexturePath))
            {
                serializer.add("myTexturePath", myTexturePath);
            }
            if (!Str.isNullOrEmpty(myResName))
            {
                serializer.add("resName", myResName);
            }

            if (!Str.isNullOrEmpty(mySequenceName))
            {
                serializer.add("sequenceName", mySequenceName);
            }

            string value = SerializerHelper.stringFromArray(myWidths);
            serializer.add("myWidths", value);

            value = SerializerHelper.stringFromArray(myHeights);
            serializer.add("myHeights", value);

            value = SerializerHelper.stringFromArray(myUVXOriginal);
            serializer.add("myUVX", value);

            value = SerializerHelper.stringFromArray(myUVYOriginal);
            serializer.add("myUVY", value);


        }

        /// <summary>
        /// Each boundary is the running sum of parts 1 onward, so [0,10,20,10] gives [10,30,40].
        /// Needs at least two entries per array. Clearing the child map makes children be
        /// re-captured at their current positions on the next apply.
        /// </summary>
        public void storeOriginalSizes()
        {
            myChildrenOriginalPositions.Clear();

            myOriginalXs = new float[myWidths.Length - 1];
            myOriginalXs[0] = myWidths[1];
            for (int i = 1; i < myWidths.Length - 1; i++)
            {
                myOriginalXs[i] = myWidths[i + 1] + myOriginalXs[i - 1];
            }

            myOriginalYs = new float[myHeights.Length - 1];
            myOriginalYs[0] = myHeights[1];
            for (int i = 1; i < myHeights.Length - 1; i++)
            {
                myOriginalYs[i] = myHeights[i + 1] + myOriginalYs[i - 1];
            }
        }

        /// <summary>
        /// Order matters. The sizes and arrays are read and the base UVs copied, then buildMesh,
        /// which keeps loaded widths whose length matches size+1. Then the texture is bound by
        /// path, or otherwise by frame 0 of the named sequence, which builds the mesh again. Sizes
        /// and Width/Height default to 3.
        /// </summary>
        protected override void _unSerializeImpl(JsonSerializer serializer)
        {
            base._unSerializeImpl(serializer);

            size_x = serializer.getInt("size_x", 3);
            size_y = serializer.getInt("size_y", 3);

            myWidth = serializer.getFloat("Width", 3);
            myHeight = serializer.getFloat("Height", 3);

            myTexturePath = serializer.getStr("myTexturePath", Str.Empty);
            myResName = serializer.getStr("resName", Str.Empty);
            mySequenceName = serializer.getStr("sequenceName", Str.Empty);

            myWidths = SerializerHelper.floatArrayFromString(serializer.getString("myWidths", ""));
            myHeights = SerializerHelper.floatArrayFromString(serializer.getString("myHeights", ""));
            myUVXOriginal = SerializerHelper.floatArrayFromString(serializer.getString("myUVX", ""));
            myUVYOriginal = SerializerHelper.floatArrayFromString(serializer.getString("myUVY", ""));

            myUVX = new float[myUVXOriginal.Length];
            myUVY = new float[myUVYOriginal.Length];

            for (int i = 0; i < myUVXOriginal.Length; i++)
            {
                myUVX[i] = myUVXOriginal[i];
            }

            for (int i = 0; i < myUVYOriginal.Length; i++)
            {
                myUVY[i] = myUVYOriginal[i];
            }

            buildMesh();

            if (!Str.isNullOrEmpty(myTexturePath))
            {
                setTexture(myTexturePath);
            }
            else if (!Str.isNullOrEmpty(myResName))
            {
                setTextureFromFrame(myResName, mySequenceName, 0);
            }

            storeOriginalSizes();
        }

        /// <summary>
        /// Returns the mesh bounds with y mirrored, so a mesh spanning y -4..0 reports 0..4.
        /// setMaxAABB, however, receives the unmirrored bounds.
        /// </summary>
        public override Bounds calculateMaxAABB()
        {
            Bounds b = myMesh.bounds;
            Bounds result = new Bounds()
            {
                min = new Vector2(b.min.x, -b.max.y),
                max = new Vector2(b.max.x, -b.min.y)
            };

            setMaxAABB(b);
            return result;
        }

        /// <summary>
        /// Changes coming from the absolute width and height calc vars resize the grid and reapply
        /// the layout at once.
        /// </summary>
        protected override void absoluteWListener(CalcVar calcVar, float oldValue, float newValue)
        {
            setWindowWidth(newValue);
            applyModifications();
        }

        protected override void absoluteHListener(CalcVar calcVar, float oldValue, float newValue)
        {
            setWindowHeight(newValue);
            applyModifications();
        }
        #endregion
    }

    /// <summary>
    /// pos is mutable but width and height are fixed. Multiline stores them as 0.
    /// </summary>
    public class PosAndSize
    {
        public Vector3 pos;
        public readonly float width;
        public readonly float height;

        public PosAndSize(Vector3 pos, float width, float height)
        {
            this.height = height;
            this.width = width;
            this.pos = pos;
        }
    }

    /// <summary>
    /// build starts creating the object with a null argument. construct sets the name and size
    /// before onObjectCreated, so update registration comes last.
    /// </summary>
    public abstract class NIContainerClass : NIContainer
    {
        public static NIContainer build(string objectName, float width = 0, float height = 0)
        {
            NIContainer newContainer = startObjectCreation<NIContainer>(null);
            construct(newContainer, objectName, width, height);
            return newContainer;
        }


        public static void construct(NIContainer container, string objectName, float width = 0, float height = 0)
        {
            container.name = objectName;
            container.setWindowWidth(width);
            container.setWindowHeight(height);

            container.onObjectCreated();
        }
    }

    public class NIContainer : BaseObject
    {
        /// <summary>
        /// Stored size, default 1. _unSerializeImpl passes it to setWindowWidth and
        /// setWindowHeight.
        /// </summary>
        public float myColliderWidth = 1, myColliderHeight = 1;

        public override void onObjectCreated()
        {
            registerForUpdates();
        }

        /// <summary>
        /// Transform data is written before the base data. The collider flag is written only when
        /// false, and loading defaults it to true.
        /// </summary>
        public override void serialize(JsonSerializer serializer)
        {
            serializeTransformData(serializer);
            base.serialize(serializer);

            if (!isColliderEnabled())
            {
                serializer.add("isColliderEnabled", false);
            }
        }

        protected override void _unSerializeImpl(JsonSerializer serializer)
        {
            base._unSerializeImpl(serializer);

            // Prefers the key myWindowWidth, falls back to myColliderWidth, and then to 1.
            myColliderWidth = serializer.getFloat("myWindowWidth", serializer.getFloat("myColliderWidth", 1));
            setWindowWidth(myColliderWidth);

            myColliderHeight = serializer.getFloat("myWindowHeight", serializer.getFloat("myColliderHeight", 1));
            setWindowHeight(myColliderHeight);

            unSerializeTransformData(serializer);

            setColliderEnabled(serializer.getBool("isColliderEnabled", true));

            // Runs last, so the box collider fits the size and transform loaded above.
            applyModifications();
        }

        protected bool isColliderEnabled()
        {
            return getCollider().Enabled;
        }

        public void setColliderEnabled(bool state)
        {
            getCollider().Enabled = state;
        }

        /// <summary>
        /// Fits the box collider's center and size to the max AABB. getCollider always wraps a
        /// BoxCollider, so the cast matches.
        /// </summary>
        protected override void onApplyModifications()
        {
            BoxCollider boxCollider = getCollider().getPhysicCollider() as BoxCollider;
            Bounds bounds = getMaxAABB();

            boxCollider.center = bounds.center;
            boxCollider.size = bounds.size;
        }

        /// <summary>
        /// Creates the wrapper around a BoxCollider on first use. Both collider-enabled methods go
        /// through here.
        /// </summary>
        public override BaseCollider getCollider()
        {
            if (myCollider == null)
            {
                myCollider = new BaseCollider(this, this.GetOrAddComponent<BoxCollider>(), null);
            }
            return myCollider;
        }

        /// <summary>
        /// Passes the darken state to children only when the base call reports that a change was
        /// possible, and returns that result.
        /// </summary>
        public override bool setDarken(bool darken, bool forcedMode = false)
        {
            bool posibleToChange = base.setDarken(darken, forcedMode);
            if (posibleToChange)
            {
                forEachChildren<BaseObject>(child =>
                {
                    child.setDarken(darken, forcedMode);
                    return true;
                }, false);
            }

            return posibleToChange;

        }

        public override void updateShader()
        {
            base.updateShader();
            forEachChildren<BaseObject>(child =>
            {
                child.updateShader();
                return true;
            }, false);
        }
    }

    /// <summary>
    /// Only one show job and one hide job are tracked, and every queue call cancels both first, so
    /// a new request replaces a pending one.
    /// </summary>
    public class PopupTiming
    {
        private int myShowTimeout;
        private int myHideTimeout;
        private ITween myShowTween;

        private int myHidePopupJob;
        private int myShowPopupJob;

        private BaseObject myWindow;

        /// <summary>
        /// The window's scale at construction. Each show restores it before tweening, so a show
        /// that was interrupted does not leave the scale shrunk.
        /// </summary>
        private float scaleX;
        private float scaleY;

        /// <summary>
        /// Set from the start of a show job until its tween completes. This class only sets it, and
        /// LockUpdates exposes it.
        /// </summary>
        private bool myLockUpdates;

        private float myShowTweenDuration;

        public PopupTiming(BaseObject window, int showTimeout, int hideTimeout, float showTweenDuration)
        {
            myWindow = window;
            scaleX = myWindow.TransformDataComponent.GetScaleX();
            scaleY = myWindow.TransformDataComponent.GetScaleY();

            myShowTimeout = showTimeout;
            myHideTimeout = hideTimeout;
            myShowTweenDuration = showTweenDuration;
        }
        public bool LockUpdates
        {
            get { return myLockUpdates; }
            set { myLockUpdates = value; }
        }

        public void queueShowPopup(ActionHandler showFunction, ActionHandler hideFunction, int showTimeOut = -1, bool byTwoTweens = false)
        {
            // Pending jobs are cancelled before the null checks, so a call that throws still drops
            // them. -1 selects the constructor timeout.
            cancelJobs();

            if (showFunction == null)
            {
                throw new GameDataException("showFunction must be not null");
            }

            if (hideFunction == null)
            {
                throw new GameDataException("hideFunction must be not null");
            }

            if (showTimeOut == -1)
            {
                showTimeOut = myShowTimeout;
            }

            myShowPopupJob = GameContext.jobProcessor.Schedule(
                showTimeOut,
                () =>
                {
                    // Stops any running show tween before the hide function runs. The scale is
                    // then reset on both transforms, the show function runs and a new tween
                    // starts. Completing that tween releases the lock.
                    destroy();
                    myLockUpdates = true;
                    hideFunction();
                    myWindow.transform.localScale = new Vector3(scaleX, scaleY, 1);
                    myWindow.TransformDataComponent.SetScale(scaleX, scaleY);
                    showFunction();

                    myShowTween = createShowTween();
                    TweenEngine.addTween(myShowTween);
                    myShowTween.setTweenCompletedDelegate(() =>
                    {
                        myLockUpdates = false;
                    });

                },
                "ShowPopupJob");
        }



        /// <summary>
        /// Reads scale and y when the tween is created, which is after the reset. As value goes
        /// 0→1, y rises from y0 - 0.3 to y0 and scale grows from 60% to 100%. At value 0.5, y is y0
        /// - 0.15 and the scale is 0.8.
        /// </summary>
        private ITween createShowTween()
        {
            EntityTransform windowTransformDataComponent = myWindow.TransformDataComponent;
            float scaleX0 = windowTransformDataComponent.GetScaleX();
            float scaleY0 = windowTransformDataComponent.GetScaleY();

            float y0 = windowTransformDataComponent.GetY();
            return new Tween(myShowTweenDuration, 0, 1, EaseQuadratic.easeInOut, value =>
                {
                    windowTransformDataComponent.SetY(y0 - 0.3f + 0.3f * value);

                    float newScaleRatio = 0.6f + 0.4f * value;
                    windowTransformDataComponent.SetScale(scaleX0 * newScaleRatio, scaleY0 * newScaleRatio);

                    windowTransformDataComponent.ApplyChanges();
                });
        }

        public void queueHidePopup(bool forcedHide, ActionHandler hideFunction, int hideTimeOut = -1)
        {
            cancelJobs();

            if (hideFunction == null)
            {
                throw new GameDataException("hideFunction must be not null");
            }

            // A forced hide skips scheduling and ends the tween and hides at once. Otherwise -1
            // selects the default timeout.
            if (forcedHide)
            {
                destroyTweens();
                hideFunction();
                return;
            }

            if (hideTimeOut == -1)
            {
                hideTimeOut = myHideTimeout;
            }

            myHidePopupJob = GameContext.jobProcessor.Schedule(hideTimeOut, () =>
            {
                destroyTweens();
                hideFunction();
            }, "HidePopupJob");
        }

        /// <summary>
        /// Cancels pending jobs and ends the show tween, which is also the first step of each show
        /// job.
        /// </summary>
        public void destroy()
        {
            cancelJobs();
            destroyTweens();
        }

        private void destroyTweens()
        {
            if (myShowTween != null)
            {
                myShowTween.finalise();
                myShowTween.destroy();
            }
        }

        private void cancelJobs()
        {
            // A job id of 0 means no pending job. Ids are reset to 0 after cancelling.
            if (myHidePopupJob > 0)
            {
                GameContext.jobProcessor.Cancel(myHidePopupJob);
                myHidePopupJob = 0;
            }

            if (myShowPopupJob > 0)
            {
                GameContext.jobProcessor.Cancel(myShowPopupJob);
                myShowPopupJob = 0;
            }
        }
    }
}
