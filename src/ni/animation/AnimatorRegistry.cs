/*
 * Keeps process-wide static tables of animator definitions as JSON, keyed by object name, plus a
 * category index and several side registries: ground flags, per-sequence FPS, bounds, slots, tween
 * data, category overrides and category suppression. loadRegistry and saveRegistry move the side
 * registries to and from one config file. loadObjectsData reads atlas lists for the current locale
 * and for Common, then links items to their base definitions, assigns categories and attaches part
 * items to their owners. createFromJson turns a stored definition into a BaseObject-derived
 * instance, choosing the concrete type from the definition's "format" and "class" keys. Object
 * loading reads CATEGORIES and CATEGORY_REGISTRY, so if loadRegistry has not run, every object
 * falls back to the category named in its own JSON.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using scg = System.Collections.Generic;

using ni.utils.str;
using ni.utils.json;
using ni.serialization;
using ni.game.based;
using ni.animation.mesh;
using ni.tween;

using App;
using Animation2;
using Collections;
using Core;
using Spots;
using Entity = Core.Entity;

namespace ni.animation
{
    public static class AnimatorRegistry
	{
        /// <summary>
        /// Every loaded or registered definition, keyed by object name. Entries come from
        /// addObjectData, which throws on a repeated name, and from registerNewObject, which
        /// overwrites.
        /// </summary>
        private static readonly Dictionary<Str, JsonSerializer> myObjects = new Dictionary<Str, JsonSerializer>();
        /// <summary>
        /// Names seen in the current atlas-list pass. It is cleared at the start of each pass, so a
        /// name from an earlier pass does not count as a duplicate here.
        /// </summary>
        private static readonly HashSet<Str> myDuplicateCheckMap = new HashSet<Str>();
        /// <summary>
        /// Category name to the object names in it. Indexing a missing category yields null, which
        /// setCategory checks before creating the list.
        /// </summary>
        private static readonly HashMap<string, List<Str>> myCategoriesMap = new HashMap<string, List<Str>>(true, "AnimatorRegistry.myCategoriesMap");
        public const int DefaultFPS = 30;

        /// <summary>
        /// Keyed by "animatorName/sequenceName", for example "hero/idle".
        /// </summary>
        private static readonly Dictionary<string, int> FPS_REGISTRY = new Dictionary<string, int>();
        private static readonly HashSet<string> GROUND_REGISTRY = new HashSet<string>();
        private static readonly Dictionary<string, BoundsRegistry> BOUNDS_REGISTRY = new Dictionary<string, BoundsRegistry>();
        private static readonly Dictionary<string, SlotsRegistry> SLOTS_REGISTRY = new Dictionary<string, SlotsRegistry>();
        private static readonly Dictionary<string, TweenAnimDataContainer> TWEEN_ANIM_REGISTRY = new Dictionary<string, TweenAnimDataContainer>();
        private static readonly Dictionary<string, string> CATEGORY_REGISTRY = new Dictionary<string, string>();
        /// <summary>
        /// Category name to its suppress flag. _sys_loadObjectsData pre-creates only the categories
        /// whose flag is false.
        /// </summary>
        private static readonly Dictionary<string, bool> CATEGORIES = new Dictionary<string, bool>();

        /// <summary>
        /// Includes categories that currently hold no objects and leaves out the "_sys_" key. The
        /// result is sorted with the default string comparer.
        /// </summary>
        public static List<string> getCategories()
        {
            List<string> names = new List<string>(myCategoriesMap.Count);

            IEnumerator iter = myCategoriesMap.GetEnumerator();
            while (iter.MoveNext())
            {
                HashMap<string, List<Str>>.Entry data = iter.Current as HashMap<string, List<Str>>.Entry;
                if (data != null && data.Key != "_sys_")
                {
                    names.Add(data.Key);
                }
            }
            names.Sort();
            return names;
        }

        /// <summary>
        /// Same as getCategories, but also skips categories whose list is empty.
        /// </summary>
        public static List<string> getNotEmptyCategories()
        {
            List<string> names = new List<string>(myCategoriesMap.Count);

            IEnumerator iter = myCategoriesMap.GetEnumerator();
            while (iter.MoveNext())
            {
                HashMap<string, List<Str>>.Entry data = iter.Current as HashMap<string, List<Str>>.Entry;
                if (data != null && data.Value.Count > 0 && data.Key != "_sys_")
                {
                    names.Add(data.Key);
                }
            }
            names.Sort();
            return names;
        }

        /// <summary>
        /// Returns the live list held by the map, so changes made by the caller change the
        /// registry. An unknown category gives null.
        /// </summary>
        public static List<Str> getTypesForCategory(string category)
		{
            return myCategoriesMap[category];
        }

        /// <summary>
        /// The override in CATEGORY_REGISTRY wins. Otherwise the first category in enumeration
        /// order whose list contains the name is returned. Returns an empty string when the object
        /// is in no category.
        /// </summary>
        public static string getCategory(Str objectName)
        {
            string category = getObjectCategoryFromRegistry(objectName);
            if (!string.IsNullOrEmpty(category))
            {
                return category;
            }

            var iter = myCategoriesMap.GetEnumerator();
            while (iter.MoveNext())
            {
                var data = iter.Current as HashMap<string, List<Str>>.Entry;
                if (data != null && data.Value.Contains(objectName))
                {
                    return data.Key;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Null when no definition with this name has been loaded or registered.
        /// </summary>
        public static JsonSerializer getJson(Str objectName)
        {
            myObjects.TryGetValue(objectName, out var json);
            return json;
        }

        /// <summary>
        /// Linear search of the "sequences" array by "name" that returns the first match. Returns
        /// null when the array is missing or no entry matches.
        /// </summary>
        public static JsonSerializer getSequenceSerializer(JsonSerializer serializer, Str sequenceName)
        {
            JsonSerializer.Array sequenceArray = serializer.getJsonSerializerArray("sequences");
            if (sequenceArray != null)
            {
                int sequencesCount = sequenceArray.size();

                for (int i = 0; i < sequencesCount; i++)
                {
                    JsonSerializer data = sequenceArray.getItem(i);
                    Str name = data.getStr("name");
                    if (sequenceName == name)
                    {
                        return data;
                    }
                }
            }
            return null;
        }

		/// <summary>
		/// Missing keys default to 0. The pivot is read rounded to two decimals, and the frame
		/// counts as rotated only when "r" is exactly 1.
		/// </summary>
		public static Frame readFrame(JsonSerializer.Array framesData, int frameIndex)
		{
			JsonSerializer data 	= framesData.getItem(frameIndex);
			Frame 		   frame 	= new Frame
									{
										myPivot 	= new Vector2(data.getFloatRounded2("px", 0.0f), 			data.getFloatRounded2("py", 0.0f)),
										mySize 		= new Vector2(data.getFloat("w", 0.0f),						data.getFloat("h", 0.0f)),
										myUV 		= new Vector2(data.getFloat("u", 0.0f),						data.getFloat("v", 0.0f)),
										myUVSize 	= new Vector2(data.getFloat("cu", 0.0f),					data.getFloat("cv", 0.0f)),
                                        mySrcSize   = new Vector2(data.getFloat("sw", 0.0f),                    data.getFloat("sh", 0.0f)),
                                        mySrcPos    = new Vector2(data.getFloat("sx", 0.0f),                    data.getFloat("sy", 0.0f)),
										myRotated 	= data.getInt("r", 0) == 1
									};

			prepareFrameData(frame);
			return frame;
		}

		/// <summary>
		/// Builds a quad in the order bottom-left, top-left, top-right, bottom-right, offset by the
		/// negated pivot in the same units as the size. Example: w=2, h=1, px=0.5, py=0.5 gives
		/// corners (-0.5,-0.5), (-0.5,0.5), (1.5,0.5), (1.5,-0.5).
		/// </summary>
		private static void prepareFrameData(Frame frame)
		{
			float width 	= frame.mySize.x;
			float height 	= frame.mySize.y;

			float pivotX 	= -frame.myPivot.x;
			float pivotY 	= -frame.myPivot.y;

            frame.vertices 	= new Vector3[4];
			frame.uv 		= new Vector2[4];

			Vector3[] vertices = frame.vertices;
			Vector2[] uvs = frame.uv;

			vertices[0] = new Vector3(pivotX, 			pivotY, 			0.0f);
			vertices[1] = new Vector3(pivotX, 			pivotY + height, 	0.0f);
			vertices[2] = new Vector3(pivotX + width, 	pivotY + height, 	0.0f);
			vertices[3] = new Vector3(pivotX + width, 	pivotY, 			0.0f);
			
			Vector2 uv 			= frame.myUV;
			Vector2 uvSize 		= frame.myUVSize;
			
			// For rotated frames the same four UV corners are assigned one vertex later around the
			// quad. Vertex 0 takes the top-left UV instead of the bottom-left, so the atlas region
			// is turned a quarter turn on the quad.
			if (frame.myRotated)
			{
				float vDown 	= uv.y;
				float vUp 		= uv.y + uvSize.y;
				float uLeft 	= uv.x;
				float uRight 	= uv.x + uvSize.x;
				
				uvs[3] = new Vector2(uLeft, 	vDown);
				uvs[0] = new Vector2(uLeft, 	vUp);
				uvs[1] = new Vector2(uRight, 	vUp);
				uvs[2] = new Vector2(uRight, 	vDown);
			}
			else
			{
				float vDown 	= uv.y;
				float vUp 		= uv.y + uvSize.y;
				float uLeft 	= uv.x;
				float uRight 	= uv.x + uvSize.x;
				
				uvs[0] = new Vector2(uLeft, vDown);
				uvs[1] = new Vector2(uLeft, vUp);
				uvs[2] = new Vector2(uRight, vUp);
				uvs[3] = new Vector2(uRight, vDown);
			}
		}

        /// <summary>
        /// With no sequence name, the definition existing is enough. With one, the definition must
        /// also contain a sequence of that exact name.
        /// </summary>
        public static bool isObjectExists(Str objectName, Str sequenceName = null)
        {
            myObjects.TryGetValue(objectName, out var json);
            if (json != null)
            {
                if (!Str.isNullOrEmpty(sequenceName))
                {
                    JsonSerializer.Array sequenceArray = json.getJsonSerializerArray("sequences");
                    if (sequenceArray != null)
                    {
                        int sequencesCount = sequenceArray.size();

                        for (int i = 0; i < sequencesCount; i++)
                        {
                            JsonSerializer data = sequenceArray.getItem(i);
                            Str name = data.getStr("name");
                            if (sequenceName == name)
                            {
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Picks the concrete type to build. formatType and returnType must lie on one inheritance
        /// line. A requestedType derived from formatType replaces it; otherwise requestedType must
        /// equal formatType or be an ancestor of it. The more derived of returnType and formatType
        /// is then returned. Examples: returnType BaseObject with formatType MeshAnimator gives
        /// MeshAnimator, and returnType MeshAnimator with formatType BaseObject also gives
        /// MeshAnimator.
        /// </summary>
        public static Type getTypeForObjectCreation(Type returnType, Type requestedType, Type formatType)
        {
            if (returnType == null)
            {
                throw new GameDataException("returnType - must be not null");
            }

            if (formatType == null)
            {
                throw new GameDataException("mostBaseType - must be not null");
            }

            if (!(formatType == returnType || formatType.IsSubclassOf(returnType) || returnType.IsSubclassOf(formatType)))
            {
                throw new GameDataException("Cannot convert type " + formatType + " to target type " + returnType);
            }

            if (requestedType != null)
            {
                if (requestedType.IsSubclassOf(formatType))
                {
                    formatType = requestedType;
                }
                else
                {
                    if (!(requestedType == formatType || formatType.IsSubclassOf(requestedType)))
                    {
                        throw new GameDataException("Cannot convert type " + formatType + " to target type " + requestedType);
                    }
                }
            }


            if (returnType == formatType)
            {
                return returnType;
            }
            if (returnType.IsSubclassOf(formatType))
            {
                return returnType;
            }
            return formatType;
        }

        /// <summary>
        /// When the name is not loaded, refJson is used as the main definition and no extra data is
        /// applied. Without refJson the result is null.
        /// </summary>
        public static TAnimator createFromJson<
            TAnimator
        >(Str resourceName, bool gameplayTime = false, bool safe = false, Type requestedType = null, Str name = null, JsonSerializer refJson = null, bool asPart = false, bool isDecor = false) where TAnimator : BaseObject
        {
            myObjects.TryGetValue(resourceName, out var json);
            if (json == null)
            {
                if (refJson != null)
                {
                    return createFromJson<TAnimator>(refJson, gameplayTime, safe, requestedType, name, null, asPart, isDecor);
                }
                else
                {
                    return default(TAnimator);
                }
            }
            return createFromJson<TAnimator>(json, gameplayTime, safe, requestedType, name, refJson, asPart, isDecor);
        }


        /// <summary>
        /// The "format" key selects the base type and a branch code used for part setup. Unknown
        /// formats build BaseObject and share code 2 with spineAnimator.
        /// </summary>
        public static TAnimator createFromJson<TAnimator>(JsonSerializer json, bool gameplayTime = false, bool safe = false, Type requestedType = null, Str name = null, JsonSerializer refJson = null, bool asPart = false, bool isDecor = false) where TAnimator : BaseObject
        {
            Type targetType;
            string format = json.getString("format", "");
            int type;
            if (format == "meshAnimator")
            {
                targetType = typeof(MeshAnimator);
                type = 0;
            }
            else if (format == "splineAnimator")
            {
                targetType = typeof(SplineAnimator);
                type = 1;
            }
            else if (format == "spineAnimator")
            {
                targetType = typeof(SpineAnimator);
                type = 2;
            }
            else
            {
                targetType = typeof(BaseObject);
                type = 2;
            }
            Type typeOfResult = typeof(TAnimator);
            TAnimator animator;
            // Only when the caller gave no type: the "class" key of refJson is tried first, then
            // that of json. Type.GetType returns null for a name it cannot resolve, and the lookup
            // then falls back to the format type.
            if (requestedType == null)
            {
                if (refJson != null)
                {
                    string refClassName = refJson.getString("class", "");
                    if (!string.IsNullOrEmpty(refClassName))
                    {
                        requestedType = System.Type.GetType(refClassName);
                    }
                }
                if (requestedType == null)
                {

                    string jsonClassName = json.getString("class", "");
                    if (!string.IsNullOrEmpty(jsonClassName))
                    {
                        requestedType = System.Type.GetType(jsonClassName);
                    }
                }
            }

            animator = BaseObject.startObjectCreation<TAnimator>(getTypeForObjectCreation(typeOfResult, requestedType, targetType));

            Entity entity = animator.getEntity();

            // The gameplay-time flag is set before unSerialize, so loading already sees the chosen
            // time source.
            entity.GetComponent<AnimationComponent>(AnimationComponent.index).SetGameplayTime(gameplayTime);

            // An explicit name wins over the JSON "name". The blackboard receives whichever name
            // was applied.
            if (!Str.isNullOrEmpty(name))
            {
                animator.setName(name);
            }
            else
            {
                animator.setName(json.getStr("name"));
            }

            entity.GetComponent<BlackboardComponent>(BlackboardComponent.index).SetName(animator.getName());

            animator.myIsPart = asPart;
            animator.myIsDecor = isDecor;

            // For parts, mesh and other formats switch off their own animation updates. Spline
            // parts register for updates, turn on transform auto-update and start playing.
            if (asPart)
            {
                AnimationComponent mac = entity.GetComponent<AnimationComponent>(AnimationComponent.index);
                switch (type)
                {
                    case 0:
                    {
                        if (mac != null)
                        {
                            mac.SetUpdateEnabled(false);
                        }
                        break;
                    }
                    case 1:
                    {
                        animator.registerForUpdates();
                        animator.TransformDataComponent.SetAutoUpdate(true);
                        mac.Play();
                        break;
                    }
                    case 2:
                    {
                        if (mac != null)
                        {
                            mac.SetUpdateEnabled(false);
                        }
                        break;
                    }
                }
            }

            // Any exception while loading data is reported, and a partly set-up object is still
            // returned.
            try
            {
                animator.unSerialize(json);
                if (refJson != null)
                {
                    animator.unSerializeExtra(refJson);
                }
                animator.onObjectCreated();
            }
            catch (Exception e)
            {
                GameContext.errorManager.registerException(e, "");
            }

            return animator;
        }

        public static void reloadFromResource(MeshAnimator baseObject, Str objectName)
        {
            baseObject.reloadFromResource(objectName, null);
        }

        /// <summary>
        /// Adding a name that is already present, or removing one that is absent, changes nothing.
        /// </summary>
        public static void setGroundToRegistry(string animatorName, bool bGround = true)
        {
            if (bGround)
            {
                GROUND_REGISTRY.Add(animatorName);
            }
            else
            {
                GROUND_REGISTRY.Remove(animatorName);
            }
        }

        public static bool getGroundToRegistry(string animatorName)
        {
            return GROUND_REGISTRY.Contains(animatorName);
        }

        /// <summary>
        /// Overwrites any earlier value for the same animator and sequence pair.
        /// </summary>
        public static void setFPSToRegistry(string animatorName, string sequenceName, int FPS = DefaultFPS)
        {
            string key = animatorName + "/" + sequenceName;
            if (FPS_REGISTRY.ContainsKey(key))
            {
                FPS_REGISTRY[key] = FPS;
            }
            else
            {
                FPS_REGISTRY.Add(animatorName + "/" + sequenceName, FPS);
            }
        }

        /// <summary>
        /// Returns defaultFPS, which is -1 unless the caller passes another value, when the pair
        /// has no entry. This lets callers tell "unset" from a stored rate.
        /// </summary>
        public static int getFPSFromRegistry(string animatorName, string sequenceName, int defaultFPS = -1)
        {
            string key = animatorName + "/" + sequenceName;
            int FPS;
            if(FPS_REGISTRY.TryGetValue(key, out FPS))
            {
                return FPS;
            }
            return defaultFPS;
        }

        /// <summary>
        /// Replaces any existing entry for the name.
        /// </summary>
        public static void addBoundsRegistry(string animatorName, BoundsRegistry boundsRegistry)
        {
            if(BOUNDS_REGISTRY.ContainsKey(animatorName))
            {
                BOUNDS_REGISTRY[animatorName] = boundsRegistry;
            }
            else
            {
                BOUNDS_REGISTRY.Add(animatorName, boundsRegistry);
            }
        }

        /// <summary>
        /// Does nothing when the name is absent.
        /// </summary>
        public static void removeBoundsRegistry(string animatorName)
        {
            if (BOUNDS_REGISTRY.ContainsKey(animatorName))
            {
                BOUNDS_REGISTRY.Remove(animatorName);
            }
        }

        /// <summary>
        /// Null when the name has no bounds entry.
        /// </summary>
        public static BoundsRegistry getBoundsRegistry(string animatorName)
        {
            if (BOUNDS_REGISTRY.ContainsKey(animatorName))
            {
                return BOUNDS_REGISTRY[animatorName];
            }
            return null;
        }

        /// <summary>
        /// Replaces any existing entry for the name.
        /// </summary>
        public static void addSlotsRegistry(string animatorName, SlotsRegistry slotsRegistry)
        {
            if (SLOTS_REGISTRY.ContainsKey(animatorName))
            {
                SLOTS_REGISTRY[animatorName] = slotsRegistry;
            }
            else
            {
                SLOTS_REGISTRY.Add(animatorName, slotsRegistry);
            }
        }

        public static void removeSlotsRegistry(string animatorName)
        {
            if (SLOTS_REGISTRY.ContainsKey(animatorName))
            {
                SLOTS_REGISTRY.Remove(animatorName);
            }
        }

        /// <summary>
        /// Null when the name has no slots entry.
        /// </summary>
        public static SlotsRegistry getSlotsRegistry(string animatorName)
        {
            if (SLOTS_REGISTRY.ContainsKey(animatorName))
            {
                return SLOTS_REGISTRY[animatorName];
            }
            return null;
        }

        /// <summary>
        /// Replaces any existing entry for the name.
        /// </summary>
        public static void addTweenAnimRegistry(string animatorName, TweenAnimDataContainer tweenAnimDataContainer)
        {
            if (TWEEN_ANIM_REGISTRY.ContainsKey(animatorName))
            {
                TWEEN_ANIM_REGISTRY[animatorName] = tweenAnimDataContainer;
            }
            else
            {
                TWEEN_ANIM_REGISTRY.Add(animatorName, tweenAnimDataContainer);
            }
        }

        public static void removeTweenAnimRegistry(string animatorName)
        {
            if (TWEEN_ANIM_REGISTRY.ContainsKey(animatorName))
            {
                TWEEN_ANIM_REGISTRY.Remove(animatorName);
            }
        }

        /// <summary>
        /// Null when the name has no tween entry.
        /// </summary>
        public static TweenAnimDataContainer getTweenAnimRegistry(string animatorName)
        {
            if (TWEEN_ANIM_REGISTRY.ContainsKey(animatorName))
            {
                return TWEEN_ANIM_REGISTRY[animatorName];
            }
            return null;
        }

        /// <summary>
        /// This override takes priority over the JSON "category" in both setCategory and
        /// getCategory.
        /// </summary>
        public static void setObjectCategoryToRegistry(string animatorName, string category)
        {
            if (CATEGORY_REGISTRY.ContainsKey(animatorName))
            {
                CATEGORY_REGISTRY[animatorName] = category;
            }
            else
            {
                CATEGORY_REGISTRY.Add(animatorName, category);
            }
        }

        public static void removeObjectCategoryFromRegistry(string animatorName)
        {
            if (CATEGORY_REGISTRY.ContainsKey(animatorName))
            {
                CATEGORY_REGISTRY.Remove(animatorName);
            }
        }

        /// <summary>
        /// Looks the name up by its string form. Returns an empty string when there is no override.
        /// </summary>
        private static string getObjectCategoryFromRegistry(Str animatorName)
        {
            if (CATEGORY_REGISTRY.TryGetValue(animatorName.String, out var category))
            {
                return category;
            }
            return string.Empty;
        }

        /// <summary>
        /// Clears only the side registries. Loaded definitions, the category index and the
        /// duplicate set are kept.
        /// </summary>
        public static void clearRegistry()
        {
            GROUND_REGISTRY.Clear();
            FPS_REGISTRY.Clear();
            BOUNDS_REGISTRY.Clear();
            SLOTS_REGISTRY.Clear();
            TWEEN_ANIM_REGISTRY.Clear();
            CATEGORY_REGISTRY.Clear();
            CATEGORIES.Clear();
        }

        static readonly Str strConfigMeshAnimatorRegistry = Str.create("Config/meshAnimatorRegistry");
        /// <summary>
        /// Starts from empty registries, and leaves them empty if the file cannot be read. The
        /// "categoryRegistry", "categories" and "FPSRegistry" arrays are read without a null check,
        /// so the file must contain them; the other arrays are optional. In categoryRegistry the
        /// first entry for a name wins. Every category it names starts out unsuppressed, then
        /// "categories" sets the suppress flags and may add further categories.
        /// </summary>
        public static void loadRegistry()
        {
            clearRegistry();

            JsonSerializer regJS = JsonSerializer.createFromCommonTextFile(strConfigMeshAnimatorRegistry, false);

            if(regJS == null)
            {
                return;
            }

            JsonSerializer.Array catRegAry = regJS.getJsonSerializerArray("categoryRegistry");
            for (int i = 0; i < catRegAry.size(); i++)
            {
                string name = catRegAry.getItem(i).getString("name", "");
                string category = catRegAry.getItem(i).getString("category", "");

                if (!CATEGORY_REGISTRY.ContainsKey(name))
                {
                    CATEGORY_REGISTRY.Add(name, category);
                }
            }

            foreach(var item in CATEGORY_REGISTRY.Values)
            {
                if (!CATEGORIES.ContainsKey(item))
                {
                    CATEGORIES.Add(item, false);
                }
            }

            JsonSerializer.Array catRegAry2 = regJS.getJsonSerializerArray("categories");
            for (int i = 0; i < catRegAry2.size(); i++)
            {
                string name = catRegAry2.getItem(i).getString("name", "");
                bool suppress = catRegAry2.getItem(i).getBool("suppress", false);

                if (CATEGORIES.ContainsKey(name))
                {
                    CATEGORIES[name] = suppress;
                }
                else
                {
                    CATEGORIES.Add(name, suppress);
                }
                
            }

            JsonSerializer.Array groundRegAry = regJS.getJsonSerializerArray("GroundRegistry");
            if (groundRegAry != null)
            {
                for (int i = 0; i < groundRegAry.size(); i++)
                {
                    string key = groundRegAry.getItem(i).getString("key", "");

                    GROUND_REGISTRY.Add(key);
                }
            }

            JsonSerializer.Array fpsRegAry = regJS.getJsonSerializerArray("FPSRegistry");
            // Dictionary.Add throws on a repeated key, so each FPS key may appear only once in the
            // file.
            for (int i = 0; i < fpsRegAry.size(); i++)
            {
                string key = fpsRegAry.getItem(i).getString("key", "");
                int value = fpsRegAry.getItem(i).getInt("fps", 0);

                FPS_REGISTRY.Add(key, value);
            }

            JsonSerializer.Array boundsRegAry = regJS.getJsonSerializerArray("BoundsRegistry");
            if (boundsRegAry != null)
            {
                for (int i = 0; i < boundsRegAry.size(); i++)
                {
                    JsonSerializer serializer = boundsRegAry.getItem(i);
                    string key = serializer.getString("key", "");
                    BoundsRegistry value = new BoundsRegistry();
                    value.unSerialize(serializer);
                    // Keys must be unique within each of these arrays, because Dictionary.Add
                    // throws on a repeat.
                    BOUNDS_REGISTRY.Add(key, value);
                }
            }

            JsonSerializer.Array tweenARegAry = regJS.getJsonSerializerArray("TweenAnimRegistry");
            if (tweenARegAry != null)
            {
                for (int i = 0; i < tweenARegAry.size(); i++)
                {
                    JsonSerializer serializer = tweenARegAry.getItem(i);
                    string key = serializer.getString("key", "");
                    TweenAnimDataContainer value = new TweenAnimDataContainer();
                    value.unSerialize(serializer);
                    TWEEN_ANIM_REGISTRY.Add(key, value);
                }
            }

            JsonSerializer.Array slotsRegAry = regJS.getJsonSerializerArray("SlotsRegistry");
            if (slotsRegAry != null)
            {
                for (int i = 0; i < slotsRegAry.size(); i++)
                {
                    JsonSerializer serializer = slotsRegAry.getItem(i);
                    string key = serializer.getString("key", "");
                    SlotsRegistry value = new SlotsRegistry();
                    value.unSerialize(serializer);
                    SLOTS_REGISTRY.Add(key, value);
                }
            }
        }

        /// <summary>
        /// Writes every registry in the layout loadRegistry reads. "suppress" is written only when
        /// it is true. FPS entries equal to DefaultFPS are dropped, so after a reload
        /// getFPSFromRegistry returns the caller's default for them rather than 30.
        /// </summary>
        public static void saveRegistry()
		{
            JsonSerializer regJS = new JsonSerializer();

            JsonSerializer.Array catAry = regJS.addArray("categories");
            foreach (scg::KeyValuePair<string, bool> obj in CATEGORIES)
            {
                JsonSerializer serializer = catAry.addItem();
                serializer.add("name", obj.Key);
                if (obj.Value)
                {
                    serializer.add("suppress", obj.Value);
                }
            }

            JsonSerializer.Array catRegAry = regJS.addArray("categoryRegistry");
            foreach (scg::KeyValuePair<string, string> obj in CATEGORY_REGISTRY)
            {
                JsonSerializer serializer = catRegAry.addItem();
                serializer.add("name", obj.Key);
                serializer.add("category", obj.Value);
            }

            JsonSerializer.Array groundRegAry = regJS.addArray("GroundRegistry");
            foreach (string key in GROUND_REGISTRY)
            {
                JsonSerializer serializer = groundRegAry.addItem();
                serializer.add("key", key);
            }

            JsonSerializer.Array fpsRegAry = regJS.addArray("FPSRegistry");
            foreach (scg::KeyValuePair<string, int> obj in FPS_REGISTRY)
            {
                if (obj.Value != DefaultFPS)
                {
                    JsonSerializer serializer = fpsRegAry.addItem();
                    serializer.add("key", obj.Key);
                    serializer.add("fps", obj.Value);
                }
            }

            JsonSerializer.Array boundsRegAry = regJS.addArray("BoundsRegistry");
            foreach (scg::KeyValuePair<string, BoundsRegistry> obj in BOUNDS_REGISTRY)
            {
                JsonSerializer serializer = boundsRegAry.addItem();
                serializer.add("key", obj.Key);
                obj.Value.serialize(serializer);
            }

            JsonSerializer.Array tweenARegAry = regJS.addArray("TweenAnimRegistry");
            foreach (scg::KeyValuePair<string, TweenAnimDataContainer> obj in TWEEN_ANIM_REGISTRY)
            {
                JsonSerializer serializer = tweenARegAry.addItem();
                serializer.add("key", obj.Key);
                obj.Value.serialize(serializer);
            }

            JsonSerializer.Array slotsRegAry = regJS.addArray("SlotsRegistry");
            foreach (scg::KeyValuePair<string, SlotsRegistry> obj in SLOTS_REGISTRY)
            {
                JsonSerializer serializer = slotsRegAry.addItem();
                serializer.add("key", obj.Key);
                obj.Value.serialize(serializer);
            }


            // Relative path, resolved against the process's working directory.
            TextFileWriter file = new TextFileWriter("Assets/Resources/Common/Config/meshAnimatorRegistry.txt", Encoding.UTF8);
            file.WriteAll(regJS.serialize());
        }

        /// <summary>
        /// Sequence names that createOneFrameSequence adds to every definition that lacks them.
        /// </summary>
        public static readonly Str str_new 						= Str.create("new");
        public static readonly Str str_del 						= Str.create("del");

        /// <summary>
        /// Links an item to its base definition through a "baseJson" child. An item that already
        /// has one is left alone, which makes repeated post-processing passes harmless. If the
        /// base's own baseJson has the item's name, that deeper definition is used instead, so an
        /// item redefining a name links to the original definition rather than to the entry it
        /// replaces.
        /// </summary>
        private static void processBaseJson(JsonSerializer itemJson, JsonSerializer jsonOfBase)
		{
			if (itemJson.getObject("baseJson") != null)
			{
				return;
			}

			Str itemName 		= itemJson.getStr("name");
			if (jsonOfBase == null)
			{
				return;
			}



			JsonSerializer obj 	= jsonOfBase.getObject("baseJson");
			if (obj != null && obj.getStr("name") == itemName)
			{
				jsonOfBase = obj;
			}

			// Guards against an item pointing at itself.
			if (itemJson != jsonOfBase)
			{
				itemJson.addObject("baseJson", jsonOfBase);
			}
		}

        static readonly Str strAnimationMeshAnimator 			= Str.create("Animation/meshAnimator");
        static readonly Str strEngineAnimationMeshAnimator      = Str.create("Animation/engineMeshAnimator");


        /// <summary>
        /// The registry override wins over the JSON "category". A missing key gives an empty-string
        /// category. A category absent from the map, including a suppressed one, is created here
        /// when an object names it. An object is added to a category's list at most once.
        /// </summary>
        private static void setCategory(Str objectName, JsonSerializer json)
		{
            if(!CATEGORY_REGISTRY.TryGetValue(objectName.String, out string category))
            {
                category = json.getString("category", "");
            }
            
			List<Str> objects = myCategoriesMap[category];
            if (objects == null)
            {
                objects = new List<Str>();
                myCategoriesMap[category] = objects;
            }

            if (!objects.Contains(objectName))
			{
				objects.Add(objectName);
			}
        }

        /// <summary>
        /// Reassigns every loaded definition to its category.
        /// </summary>
        public static void setCategories()
		{
			foreach (scg::KeyValuePair<Str, JsonSerializer> pair in myObjects)
			{
				setCategory(pair.Key, pair.Value);
			}
		}

		/// <summary>
		/// Matches names that contain the text anywhere, not only at the start. For example, "Tree"
		/// matches "bigTree". The "z" category is skipped unless includeParts is set.
		/// </summary>
		public static List<Str> getObjectsWithNameContains(string start, bool includeParts = false)
		{
			int length 			= start.Length;
			List<Str> objects 	= new List<Str>();

			
            IEnumerator iter = myCategoriesMap.GetEnumerator();
            while (iter.MoveNext())
            {
                HashMap<string, List<Str>>.Entry obj = iter.Current as HashMap<string, List<Str>>.Entry;
                if ((!includeParts) && (obj.Key == "z"))
				{
					continue;
				}

                if (obj != null && obj.Value != null)
				{
					List<Str> list = obj.Value;
					for (int i = 0; i < list.Count; i++)
					{
						Str objectName = list[i];
						string name = objectName.String;

						if (length <= name.Length && name.Contains(start))
						{
							objects.Add(objectName);
						}
					}
				}

			}

			return objects;
		}

		/// <summary>
		/// Handles one atlas file. Entries in "animations" get the atlas path, the file's format
		/// and the fixed category "splineAnimator", and are added with Dictionary.Add, so their
		/// names must not be loaded yet. Entries in "objects" are split by the capital letters in
		/// their names into standalone objects and part items. Part items are queued for
		/// _sys_loadObjectsData to attach.
		/// </summary>
		private static void loadObjectsData(JsonSerializer json, string resPath, List<JsonSerializer> objectsParts, List<string> nameParts, List<JsonSerializer> objectsPostProcess)
		{
			JsonSerializer.Array animationsData = json.getJsonSerializerArray("animations");
			if (animationsData != null)
			{
				for (int i = 0; i < animationsData.size(); i++)
				{
					JsonSerializer itemJson  = animationsData.getItem(i);
					Str animatorName 		 = itemJson.getStr("name");

					itemJson.add("atlas",    resPath);
					itemJson.add("format",   json.getString("format", ""));
					itemJson.add("category", "splineAnimator");
					addObjectData(animatorName, itemJson);
					myDuplicateCheckMap.Add(animatorName);
				}
			}

			JsonSerializer.Array objectsData = json.getJsonSerializerArray("objects");
			if (objectsData != null)
			{
				int count = objectsData.size();
				for (int index = 0; index < count; index++)
				{
					JsonSerializer itemJson = objectsData.getItem(index);

					Str itemName = itemJson.getStr("name");
					Str itemBase = itemJson.getStr("base");

					// Items with a base are queued for postProcessObjectsData. An item naming
					// itself as its base takes over the earlier definition of that name: the old
					// entry becomes its baseJson and is removed, so the item can be added under
					// the same name below.
					if (!Str.isNullOrEmpty(itemBase))
					{
						objectsPostProcess.Add(itemJson);
						if (itemName == itemBase)
						{
							Str myBase 		= itemJson.getStr("base");

							myObjects.TryGetValue(myBase, out var jsonOfBase);

							processBaseJson(itemJson, jsonOfBase);

							myObjects.Remove(myBase);
							myDuplicateCheckMap.Remove(myBase);
						}
					}


					// Composite items get a fixed transparent texture as their atlas instead of
					// the file's atlas.
					bool isComposite = itemJson.getBool("composite", false);
					if (isComposite == false)
					{
						itemJson.@add("atlas", json.getString("atlas", ""));
					}
					else
					{
						itemJson.@add("atlas", "Textures/utils/fullTransparent");
					}

					itemJson.@add("format", json.getString("format", ""));

					string[] parts = StringUtils.splitByCapitals(itemName.String);

					// A name that splits into just "Ico" or just "Small" is still treated as a
					// standalone object.
					if (parts.Length == 1)
					{
						if (parts[0] == "Ico")
						{
							parts = new string[0];
						}
						else if (parts[0] == "Small")
						{
							parts = new string[0];
						}
					}


					// Within one pass, a later item with a known name replaces the earlier one. A
					// name loaded in an earlier pass is in neither the duplicate set nor free in
					// myObjects, so neither block runs and the earlier definition stays.
					// _sys_loadObjectsData loads the locale before Common, so the locale's version
					// of a name wins.
					if (parts.Length == 0)
					{
						if (myDuplicateCheckMap.Contains(itemName))
						{
							myObjects[itemName] = itemJson;
							itemJson.@add("category", itemJson.getString("t", ""));
						}

						if (!myObjects.ContainsKey(itemName))
						{
							myDuplicateCheckMap.Add(itemName);
							addObjectData(itemName, itemJson);
							itemJson.@add("category", itemJson.getString("t", ""));
						}
					}
					else
					{
						// objectsParts and nameParts grow together, so the same index pairs an
						// item with one piece of its name.
						for (int index1 = 0; index1 < parts.Length; index1++)
						{
							string part = parts[index1];
							objectsParts.Add(itemJson);
							nameParts.Add(part);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gives every loaded definition the "new" and "del" sequences if it lacks them.
		/// </summary>
		private static void createOneFrameSequences()
		{
			foreach (scg::KeyValuePair<Str, JsonSerializer> item in myObjects)
			{
				createOneFrameSequence(item.Value);
			}
		}

		/// <summary>
		/// Throws on a name that is already present.
		/// </summary>
		private static void addObjectData(Str name, JsonSerializer json)
		{
			myObjects.Add(name, json);
		}

		/// <summary>
		/// Only a file holding exactly one object is accepted; with more, it logs an error and
		/// returns false. Every key already in the stored definition is replaced by the file's node
		/// for that key. Keys missing from the file are kept, and keys only in the file are
		/// ignored. The name must already be loaded, or the dictionary indexer throws.
		/// </summary>
		public static bool reloadAddObjectJsonFromFile(Str name)
		{
			JsonSerializer.Array array = JsonSerializer.create(AnimatorExporter.GetEmptyPath(name.String), false).getJsonSerializerArray("objects");
			if (array.size() > 1)
			{
				Debug.LogError("Ошибка, нету такой поддержки");
				return false;
			}

			JsonSerializer sState = array.getItem(0);
			JsonSerializer sJson = myObjects[name];

			var keys = sJson.getKeys();
			for (int i = 0; i < keys.Count; i++)
			{
				string key = keys[i];

				JSONNode node = sState.getJSONNode(key);
				if (node == null)
				{
					continue;
				}

				sJson.remove(key);
				sJson.add(key, node);
			}

			return true;
		}

		/// <summary>
		/// Lists names that have no BOUNDS_REGISTRY entry but do have a part whose partType is
		/// "bounds" or "hotzone". Names containing "$" and definitions without a "parts" array are
		/// skipped. Each name appears at most once because of the break.
		/// </summary>
		public static scg::List<string> getObjectsWithoutNewBounds()
		{
			List<string> res = new List<string>();
			foreach (scg::KeyValuePair<Str, JsonSerializer> item in myObjects)
			{
				string key = item.Key.String;

				if (key.Contains("$"))
				{
					continue;
				}

				if(BOUNDS_REGISTRY.ContainsKey(key))
				{
					continue;
				}

				JsonSerializer.Array parts = item.Value.getJsonSerializerArray("parts");

				if (parts == null)
				{
					continue;
				}

				for (int p = 0; p < parts.size(); p++)
				{
					JsonSerializer part = parts.getItem(p);
					if (part.getString("partType", "") == "bounds" || part.getString("partType", "") == "hotzone")
					{
						res.Add(key);
						break;
					}
				}
			}

			return res;
		}

		private static void createOneFrameSequence(JsonSerializer objSerializer)
		{
			JsonSerializer.Array sequences = objSerializer.getJsonSerializerArray("sequences");
			if (sequences != null)
			{
				bool crNew = true;
				bool crDel = true;

				// The scan stops early once both sequence names have been found.
				for (int seqIndex = 0; (crNew || crDel) && seqIndex < sequences.size(); seqIndex++)
				{
					Str sequenceName 			= sequences.getItem(seqIndex).getStr("name");
					if (str_new == sequenceName)
					{
						crNew 	= false;
					}
					else if (str_del == sequenceName)
					{
						crDel 	= false;
					}
				}

				if (crNew)
				{
					createFrame(sequences, str_new);
				}

				if (crDel)
				{
					createFrame(sequences, str_del);
				}
			}
		}

        /// <summary>
        /// Appends a one-frame sequence at DefaultFPS. The frame is 1×1 with pivot 0.5,0.5 and zero
        /// UV size, so readFrame builds a quad from (-0.5,-0.5) to (0.5,0.5).
        /// </summary>
        private static void createFrame(JsonSerializer.Array sequencesData, Str sequenceName)
		{
			JsonSerializer result = sequencesData.addItem();
			result.@add("name", sequenceName.String);
			result.@add("fps", DefaultFPS);
			JsonSerializer.Array frames = result.addArray("frames");

			JsonSerializer frame = frames.addItem();

			frame.@add("px", 0.5);
			frame.@add("py", 0.5);
			frame.@add("r", 0);
			frame.@add("u", 0);
			frame.@add("v", 0);
			frame.@add("cu", 0);
			frame.@add("cv", 0);
			frame.@add("w", 1);
			frame.@add("h", 1);
		}

        /// <summary>
        /// Links each queued item to its base, walking the list backwards. Items whose base is not
        /// loaded stay unlinked. The pass repeats only when the list's length changed during it.
        /// </summary>
        public static void postProcessObjectsData(List<JsonSerializer> objectsPostProcess)
		{
			int sizeAtStart = 0;
			do
			{
				sizeAtStart = objectsPostProcess.Count;
				int reserveCount 	= objectsPostProcess.Count - 1;
				for (int i = reserveCount; i >= 0; i--)
				{
					JsonSerializer obj 		= objectsPostProcess[i];
					Str objectBaseName 		= obj.getStr("base");

					myObjects.TryGetValue(objectBaseName, out var json);
					if (json != null)
					{
						processBaseJson(obj, json);
					}
				}
			} while (sizeAtStart != objectsPostProcess.Count && objectsPostProcess.Count != 0);
		}

        /// <summary>
        /// With engineOnly set, only the single engine index file is read. Otherwise the locale's
        /// main and engine index files are read in that order, and the "new" and "del" sequences
        /// are added once at the end.
        /// </summary>
        private static void loadObjectsData(Str locale, List<JsonSerializer> objectsParts, List<string> nameParts, List<JsonSerializer> objectsPostProcess, bool engineOnly)
		{
            if (engineOnly)
            {
                _sys_loadEngineObjectsData(Str.create("Assets/Engine/Resources/Common/Animation/engineMeshAnimator.txt"), objectsParts, nameParts, objectsPostProcess);
            }
            else
            {
                _loadObjectsData(strAnimationMeshAnimator, locale, objectsParts, nameParts, objectsPostProcess);
                _loadObjectsData(strEngineAnimationMeshAnimator, locale, objectsParts, nameParts, objectsPostProcess);

                createOneFrameSequences();
            }
		}

        /// <summary>
        /// Treats the whole engine index as one duplicate pass. Each atlas file is resolved under
        /// the engine resources path with an "MA.txt" suffix. After each atlas, one-frame sequences
        /// are added to everything loaded so far; objects that already have them are skipped. The
        /// index must contain an "atlases" array.
        /// </summary>
        public static void _sys_loadEngineObjectsData(Str meshAnimatorTxt, List<JsonSerializer> objectsParts, List<string> nameParts, List<JsonSerializer> objectsPostProcess)
        {
            myDuplicateCheckMap.Clear();
            JsonSerializer animatorJson = JsonSerializer.create(meshAnimatorTxt.String, false);
            if (animatorJson != null)
            {
                JsonSerializer.Array atlases  = animatorJson.getJsonSerializerArray("atlases");
                int length 					  = atlases.size();

                for (int i = 0; i < length; i++)
                {
                    string path = atlases.getItem(i).getString("path", "");
                    JsonSerializer json = JsonSerializer.create("Assets/Engine/Resources/Common/" + path + "MA.txt", false);
                    if (json != null)
                    {
                        loadObjectsData(json, path, objectsParts, nameParts, objectsPostProcess);
                        createOneFrameSequences();
                    }
                }
            }


        }

        /// <summary>
        /// Each index file is one duplicate pass. Atlas files are resolved through the locale
        /// text-file lookup with the "MA" suffix.
        /// </summary>
        private static void _loadObjectsData(Str meshAnimatorTxt, Str locale, List<JsonSerializer> objectsParts, List<string> nameParts, List<JsonSerializer> objectsPostProcess)
        {
            myDuplicateCheckMap.Clear();
            JsonSerializer animatorJson = JsonSerializer.createFromTextFile(locale, meshAnimatorTxt, false);
            if (animatorJson != null)
            {
                JsonSerializer.Array atlases  = animatorJson.getJsonSerializerArray("atlases");
                int length 					  = atlases.size();

                for (int i = 0; i < length; i++)
                {
                    string path = atlases.getItem(i).getString("path", "");
                    JsonSerializer json = JsonSerializer.createFromTextFile(locale, Str.create(path + "MA"), false);
                    if (json != null)
                    {
                        loadObjectsData(json, path, objectsParts, nameParts, objectsPostProcess);
                    }
                }
            }
        }

        /// <summary>
        /// registerAs, when given, overrides the object's own name. Replacing an existing
        /// definition outside an import copies its atlas to the new object. It also links the new
        /// object to the old one's baseJson, or to the old one itself when it has none, so the link
        /// always points at the first definition rather than building a chain. The new object then
        /// overwrites the entry and is filed into its category.
        /// </summary>
        public static void registerNewObject(JsonSerializer newObject, Str registerAs = null, bool importProcess = false)
        {
            Str name = newObject.getStr("name");
            if (registerAs != null)
            {
                name = registerAs;
            }

            myObjects.TryGetValue(name, out var json);
            if (json != null)
            {
                if (!importProcess)
                {
                    JsonSerializer baseJson = json.getObject("baseJson");
                    if (baseJson == null)
                    {
                        baseJson = json;
                        newObject.@add("atlas", json.getString("atlas", ""));
                    }
                    else
                    {
                        newObject.@add("atlas", json.getString("atlas", ""));
                    }

                    newObject.addObject("baseJson", baseJson);
                }
            }

            myObjects[name] = newObject;
            setCategory(name, newObject);
        }

        /// <summary>
        /// Side registries and the duplicate set are not touched.
        /// </summary>
        public static void clearObjectsData()
		{
            myCategoriesMap.Clear();
			myObjects.Clear();
		}

        /// <summary>
        /// Unsuppressed categories are pre-created empty, so getCategories lists them even when
        /// they hold no objects. Definitions load from the locale and then from Common, are linked
        /// to their bases, and are filed into categories. Finally part items are attached.
        /// </summary>
        public static void _sys_loadObjectsData(bool engineOnly)
        {
            foreach (scg::KeyValuePair<string, bool> item in CATEGORIES)
            {
                if (!item.Value)
                {
                    myCategoriesMap[item.Key] = new List<Str>();
                }
            }

            List<JsonSerializer> objectsParts 	= new List<JsonSerializer>();
            List<JsonSerializer> objectsPostProcess 	= new List<JsonSerializer>();
            List<string> 		 nameParts 	= new List<string>();
            Str                  locale         = GameContext.locale.GetValue().BasePath();


            loadObjectsData(locale, objectsParts, nameParts, objectsPostProcess, engineOnly);
            loadObjectsData(Str.create("Common"), objectsParts, nameParts, objectsPostProcess, engineOnly);

            postProcessObjectsData(objectsPostProcess);

            setCategories();

            // A part's owner is the name up to its first capital letter. For example, an item
            // named doorHandle is stored in door's JSON under each piece recorded for it. Parts
            // whose owner is not loaded are dropped.
            for (int index = 0; index < objectsParts.Count; index++)
            {
                JsonSerializer part 		= objectsParts[index];
                string objectName 			= part.getString("name", "");
                int index1 					= StringUtils.indexOfCapitalLetter(objectName, 0);

                Str name 					= Str.create(objectName.Substring(0, index1));
                myObjects.TryGetValue(name, out var json);
                if (json != null)
                {
                    json.addObject(nameParts[index], part);
                }
            }
        }

        /// <summary>
        /// Full reload of definitions only. The side registries come from loadRegistry, which this
        /// does not call.
        /// </summary>
        public static void loadObjectsData()
		{
            clearObjectsData();
            _sys_loadObjectsData(false);
		}

        /// <summary>
        /// Normal mode requires that none of the window, multiline or FOW flags is set. An unknown
        /// name or mode gives false.
        /// </summary>
        public static bool checkAnimatorType(Str objectName, MeshAnimator.Mode targetMode)
        {
            myObjects.TryGetValue(objectName, out var data);
            if (data != null)
            {
                switch (targetMode)
                {
                    case MeshAnimator.Mode.Normal:
                        return !data.getBool("window", false) && !data.getBool("isMultiline", false) && !data.getBool("isFOW", false);
                    case MeshAnimator.Mode.Multiline:
                        return data.getBool("isMultiline", false);
                    case MeshAnimator.Mode.Window:
                        return data.getBool("window", false);
                    case MeshAnimator.Mode.FOW:
                        return data.getBool("isFOW", false);
                    default:
                        return false;
                }
            }
            return false;
        }

    }
}
