/*
 * Keeps per-renderer shading state and shares materials between renderers whose state matches.
 * Each holder owns a MaterialInfo record taken from a static pool, and most setters only change
 * that record or the holder's own, parent and effect HSBA/RGBT layers. _updateShader merges the
 * layers, picks a shader and calls processMaterial. processMaterial looks the record up in a
 * static cache, reuses a matching material or builds one through setupShaderData, and counts how
 * many holders use it. freeMaterial must be called when a holder is done, so that counts drop and
 * records return to the pool. Static helpers darken all tracked materials and hand out stencil
 * mask IDs.
 */
namespace ni.animation {
public class RendererHolder {
	/// <summary>
	/// Full hue change list; only its active entries are mirrored into the MaterialInfo arrays that
	/// setupShaderData sends to the material.
	/// </summary>
	private System.Collections.Generic.List<ni.animation.HueChange> myHueChangeList;
	/// <summary>
	/// Name passed to MaterialUtils.allocMaterial when a new shared material is built; it is set by
	/// allocMaterial.
	/// </summary>
	private string myMaterialName;
	/// <summary>
	/// Supplies the entity scale that _updateShader divides by the tiling scale to get tile counts.
	/// </summary>
	private readonly Components.EntityTransform myTDC;
	private readonly UnityEngine.Renderer myRenderer;

	/// <summary>
	/// Maps a MaterialInfo to the cached copy that owns a shared material. Lookups use
	/// MaterialInfo's own Equals and hash, so a holder's record finds any cached entry equal to it.
	/// </summary>
	private static System.Collections.Generic.Dictionary<MaterialInfo, MaterialInfo> cachedMaterials = 
		new System.Collections.Generic.Dictionary<MaterialInfo, MaterialInfo>();
	private static Collections.ObjectPool<MaterialInfo> materialInfoPool = new Collections.ObjectPool<MaterialInfo>(2000);
	/// <summary>
	/// Every MaterialInfo created by allocMaterialInfo since the last clearCache, whether it is in
	/// use or pooled; darkenForAll and unDarkenForAll walk this list.
	/// </summary>
	private static System.Collections.Generic.List<MaterialInfo> allMaterialInfo = new System.Collections.Generic.List<MaterialInfo>(2000);

	/// <summary>
	/// Hands out a record in reset state. It creates a new one, also added to allMaterialInfo, when
	/// the pool reports no active elements, and otherwise takes a pooled one. The record is removed
	/// from cachedMaterials before reset, while it still holds the values it may have been stored
	/// under.
	/// </summary>
	private static MaterialInfo allocMaterialInfo() {
		MaterialInfo result;
		if(materialInfoPool.getActiveElementCount() == 0) {
			result = new MaterialInfo();
			allMaterialInfo.Add(result);
		} else {
			result = materialInfoPool.alloc();
		}
		cachedMaterials.Remove(result);
		result.reset();

		return result;
	}

	/// <summary>
	/// Same order as in allocMaterialInfo: the cache key is dropped while its values are intact,
	/// then the record is reset and returned to the pool.
	/// </summary>
	private static void freeMaterialInfo(MaterialInfo mi) {
		cachedMaterials.Remove(mi);
		mi.reset();
		materialInfoPool.free(mi);
	}

	/// <summary>
	/// Empties the pool, the tracking list, the cache and MaterialUtils' cache together. Records
	/// still held by live holders are no longer tracked, so darkenForAll and unDarkenForAll skip
	/// them afterwards.
	/// </summary>
	public static void clearCache() {
		materialInfoPool.clear();
		allMaterialInfo.Clear();
		cachedMaterials.Clear();
		ni.utils.material.MaterialUtils.clearCache();
	}

	/// <summary>
	/// Gate checked by the darken, parent and effect setters; when it returns false, those calls do
	/// nothing.
	/// </summary>
	public readonly App.Processing.ConditionCheck myNeedProcessDelegate;
	/// <summary>
	/// Neutral HSBA: merging any value with it leaves that value unchanged.
	/// </summary>
	public static readonly UnityEngine.Vector4 DefaultHSBA = new UnityEngine.Vector4(0.0f, 0.0f, 0.0f, 1.0f);
	/// <summary>
	/// Neutral RGBT: white with zero tint strength in w.
	/// </summary>
	public static readonly UnityEngine.Vector4 DefaultRGBT = new UnityEngine.Vector4(1.0f, 1.0f, 1.0f, 0.0f);
	#region temp values

	/// <summary>
	/// Own, parent and effect layers. calculateHSBA combines all three, while calculateRGBT picks
	/// just one.
	/// </summary>
	private UnityEngine.Vector4 myHSBA = DefaultHSBA;
	private UnityEngine.Vector4 myParentHSBA = DefaultHSBA;
	private UnityEngine.Vector4 myEffectHSBA = DefaultHSBA;

	private UnityEngine.Vector4 myRGBT = DefaultRGBT;
	private UnityEngine.Vector4 myParentRGBT = DefaultRGBT;
	private UnityEngine.Vector4 myEffectRGBT = DefaultRGBT;

	/// <summary>
	/// Divisors applied to the entity scale when computing tile counts; resetTiling sets them back
	/// to 1.
	/// </summary>
	private float myTilingScaleX = 1.0f;
	private float myTilingScaleY = 1.0f;

	#endregion

	/// <summary>
	/// This holder's pending shading state. processMaterial compares it against the cache, and
	/// freeMaterial returns it to the pool.
	/// </summary>
	private readonly MaterialInfo myMaterialInfo = allocMaterialInfo();

	public RendererHolder(UnityEngine.Renderer renderer, Components.EntityTransform tdc, App.Processing.ConditionCheck needProcessDelegate) {
		myRenderer = renderer;
		myTDC = tdc;
		myNeedProcessDelegate = needProcessDelegate;
	}

	public UnityEngine.Material Material {
		get {
			return myMaterialInfo.myMaterial;
		}
	}

	public bool useAlphaWithCollider {
		get;
		set;
	}

	public bool _IsBlending {
		get {
			return myMaterialInfo.myIsBlending;
		}
		set {
			myMaterialInfo.myIsBlending = value;
		}
	}

	/// <summary>
	/// Like the neighbouring properties, this reads and writes the pending record; the material
	/// itself only changes through the next _updateShader.
	/// </summary>
	public int _StencilMask {
		get {
			return myMaterialInfo._StencilMask;
		}
		set {
			myMaterialInfo._StencilMask = value;
		}
	}

	public int _StencilComp {
		get {
			return myMaterialInfo._StencilComp;
		}
		set {
			myMaterialInfo._StencilComp = value;
		}
	}

	public bool useFOW {
		get {
			return myMaterialInfo._USE_FOW;
		}
		set {
			myMaterialInfo._USE_FOW = value;
		}
	}

	public bool debugFOW {
		get {
			return myMaterialInfo._DEBUG_FOW;
		}
		set {
			myMaterialInfo._DEBUG_FOW = value;
		}
	}

	public bool _isOutline {
		get {
			return myMaterialInfo._Outline;
		}
		set {
			myMaterialInfo._Outline = value;
		}
	}

	public UnityEngine.Color _outlineColor {
		get {
			return myMaterialInfo._OutlineColor;
		}
		set {
			myMaterialInfo._OutlineColor = value;
		}
	}

	public int _SrcMode {
		get {
			return myMaterialInfo.mySrcMode;
		}
		set {
			myMaterialInfo.mySrcMode = value;
		}
	}

	public int _DstMode {
		get {
			return myMaterialInfo.myDstMode;
		}
		set {
			myMaterialInfo.myDstMode = value;
		}
	}

	public bool IsRotated {
		get {
			return myMaterialInfo.myIsRotated;
		}
		set {
			myMaterialInfo.myIsRotated = value;
		}
	}

	public float _alpha {
		get {
			return myHSBA.w;
		}
		set {
			// With the complex tint shader, alpha is stored in the colour's alpha; with other
			// shaders it goes into w of the own HSBA layer.
			if(myMaterialInfo.myShader == ni.utils.material.MaterialUtils.shaderComplexTint) {
				UnityEngine.Color clr = getColor();
				clr.a = value;
				setColor(clr);
			} else {
				myHSBA = new UnityEngine.Vector4(myHSBA.x, myHSBA.y, myHSBA.z, value);
			}
		}
	}

	public bool isAlive() {
		return true;
	}

	public bool isDarken {
		get {
			// Darkened means _Darken is at least 1; this class only ever writes 0 or 1.
			return myMaterialInfo._Darken >= 1.0f;
		}
	}

	/// <param name="forcedMode">forcedMode - darken item for a short time (0.01 seconds) for in case we need after ani update, not before this update</param>
	public void _setDarken(bool darken, bool forcedMode = false) {
		// Ignored entirely when the gate delegate returns false.
		if(!myNeedProcessDelegate())
			return;

		// Only a change of state rewrites the timing, so a repeated darken call keeps the first
		// begin time. Darkening runs 0.5 s, or 0.01 s in forced mode; for example, at
		// timeSinceLevelLoad 10 the end time is 10.5 or 10.01.
		if(darken != isDarken) {
			if(darken) {
				myMaterialInfo._Darken = 1.0f;
				myMaterialInfo._DarkenBeginTime = UnityEngine.Time.timeSinceLevelLoad;
				myMaterialInfo._DarkenEndTime = UnityEngine.Time.timeSinceLevelLoad + (forcedMode ? 0.01f : 0.5f);
			} else {
				myMaterialInfo._Darken = 0.0f;
				myMaterialInfo._DarkenBeginTime = 0.0f;
				myMaterialInfo._DarkenEndTime = 0.0f;
			}
		}
	}

	/// <summary>
	/// Unlike _setDarken, this clears unconditionally, with no gate check and no state comparison.
	/// </summary>
	public void clearDarken() {
		myMaterialInfo._Darken = 0.0f;
		myMaterialInfo._DarkenBeginTime = 0.0f;
		myMaterialInfo._DarkenEndTime = 0.0f;
	}

	/// <summary>
	/// Darkens every tracked record in use and writes the values straight into its material, so the
	/// change shows without _updateShader.
	/// </summary>
	public static void darkenForAll() {
		for(int i = allMaterialInfo.Count - 1; i >= 0; --i) {
			MaterialInfo mi = allMaterialInfo[i];
			// Records flagged isReset are skipped; processMaterial clears this flag on the records
			// it builds materials for.
			if(mi.isReset)
				continue;
			
			mi._Darken = 1.0f;
			mi._DarkenBeginTime = UnityEngine.Time.timeSinceLevelLoad;
			mi._DarkenEndTime = UnityEngine.Time.timeSinceLevelLoad + 0.5f;
			UnityEngine.Material mat = mi.myMaterial;
			mat.SetFloat(ni.utils.material.MaterialUtils._Darken, mi._Darken);
			mat.SetFloat(ni.utils.material.MaterialUtils._DarkenBeginTime, mi._DarkenBeginTime);
			mat.SetFloat(ni.utils.material.MaterialUtils._DarkenEndTime, mi._DarkenEndTime);
		}
		// Called only after every material has been darkened, so BaseObject can clear darkening
		// again where it applies.
		ni.game.based.BaseObject.clearDarkenFromNotAffected();
	}

	/// <summary>
	/// Mirror of darkenForAll: it zeroes darkening on each tracked record in use and on its
	/// material.
	/// </summary>
	public static void unDarkenForAll() {
		for(int i = allMaterialInfo.Count - 1; i >= 0; --i) {
			MaterialInfo mi = allMaterialInfo[i];
			if(mi.isReset)
				continue;

			mi._Darken = 0.0f;
			mi._DarkenBeginTime = 0.0f;
			mi._DarkenEndTime = 0.0f;
			UnityEngine.Material mat = mi.myMaterial;
			mat.SetFloat(ni.utils.material.MaterialUtils._Darken, 0);
			mat.SetFloat(ni.utils.material.MaterialUtils._DarkenBeginTime, 0);
			mat.SetFloat(ni.utils.material.MaterialUtils._DarkenEndTime, 0);
		}
	}

	/// <summary>
	/// Parent and effect layers are only stored here; they reach the material when _updateShader
	/// merges them.
	/// </summary>
	public void _setParentHSBA(UnityEngine.Vector4 hsba) {
		if(!myNeedProcessDelegate())
			return;

		myParentHSBA = hsba;
	}

	public void _setEffectHSBA(UnityEngine.Vector4 hsba) {
		if(!myNeedProcessDelegate())
			return;

		myEffectHSBA = hsba;
	}

	public UnityEngine.Vector4 _HSBA {
		get {
			return myHSBA;
		}
		set {
			myHSBA = value;
		}
	}

	public UnityEngine.Vector4 _RGBT {
		get {
			return myRGBT;
		}
		set {
			myRGBT = value;
		}
	}

	public System.Collections.Generic.List<ni.animation.HueChange> _HueChangeList {
		get {
			return myHueChangeList;
		}
		set {
			myHueChangeList = value;
			// Arrays are created once per record with 14 slots, so at most 14 active entries fit.
			if(myMaterialInfo.myActiveHueRangeList == null)
				myMaterialInfo.myActiveHueRangeList = new UnityEngine.Vector4[14];
			if(myMaterialInfo.myActiveHueRangeColorsList == null)
				myMaterialInfo.myActiveHueRangeColorsList = new UnityEngine.Vector4[14];
			
			// Active entries are packed to the front in list order. For example, flags [off, on,
			// on] put entries 1 and 2 into slots 0 and 1 and set the count to 2.
			if(myHueChangeList != null) {
				int j = 0;
				for(int i = 0; i < myHueChangeList.Count; ++i) {
					if(myHueChangeList[i].myIsActive) {
						myMaterialInfo.myActiveHueRangeList[j] = myHueChangeList[i].myHueRange;
						myMaterialInfo.myActiveHueRangeColorsList[j] = myHueChangeList[i].myHueRangeColors;
						j++;
					}
				}
				myMaterialInfo.myActiveHueRangeCount = j;
			}
		}
	}

	/// <summary>
	/// Appends to the list and, when the change is active, also to the next free slot of the active
	/// arrays, so the arrays stay in step without a full rebuild.
	/// </summary>
	public void _addHueChange(ni.animation.HueChange hueChange) {
		if(myHueChangeList == null) myHueChangeList = new System.Collections.Generic.List<ni.animation.HueChange>();
		myHueChangeList.Add(hueChange);
		if(hueChange.myIsActive) {
			if(myMaterialInfo.myActiveHueRangeList == null)
				myMaterialInfo.myActiveHueRangeList = new UnityEngine.Vector4[14];
			if(myMaterialInfo.myActiveHueRangeColorsList == null)
				myMaterialInfo.myActiveHueRangeColorsList = new UnityEngine.Vector4[14];

			myMaterialInfo.myActiveHueRangeList[myMaterialInfo.myActiveHueRangeCount] = hueChange.myHueRange;
			myMaterialInfo.myActiveHueRangeColorsList[myMaterialInfo.myActiveHueRangeCount] = hueChange.myHueRangeColors;
			myMaterialInfo.myActiveHueRangeCount++;
		}
	}

	public void _setParentRGBT(UnityEngine.Vector4 rgbt) {
		if(!myNeedProcessDelegate())
			return;

		myParentRGBT = rgbt;
	}

	public void _setEffectRGBT(UnityEngine.Vector4 rgbt) {
		if(!myNeedProcessDelegate())
			return;

		myEffectRGBT = rgbt;
	}
		
	public UnityEngine.Vector4 _getEffectRGBT() {
		return myEffectRGBT;
	}
	public UnityEngine.Vector4 _getEffectHSBA() {
		return myEffectHSBA;
	}

	public bool isTiled() {
		return myMaterialInfo.myIsTiled;
	}

	/// <summary>
	/// Hue offsets add. Saturation and brightness take the stronger value when both have the same
	/// sign and add otherwise, and alpha multiplies. For example, (0.1, 0.3, -0.2, 0.5) with (0.05,
	/// 0.2, 0.1, 0.8) gives (0.15, 0.3, -0.1, 0.4).
	/// </summary>
	private static UnityEngine.Vector4 mergeHSBA(UnityEngine.Vector4 hsba, UnityEngine.Vector4 effect) {
		float h = hsba.x + effect.x;

		float s;
		if(hsba.y < 0.0f && effect.y < 0.0f) {
			s = hsba.y < effect.y ? hsba.y : effect.y;
		} else if(hsba.y > 0.0f && effect.y > 0.0f) {
			s = hsba.y > effect.y ? hsba.y : effect.y;
		} else {
			s = hsba.y + effect.y;
		}

		float b;
		if(hsba.z < 0.0f && effect.z < 0.0f) {
			b = hsba.z < effect.z ? hsba.z : effect.z;
		} else if(hsba.z > 0.0f && effect.z > 0.0f) {
			b = hsba.z > effect.z ? hsba.z : effect.z;
		} else {
			b = hsba.z + effect.z;
		}

		return new UnityEngine.Vector4(h, s, b, hsba.w * effect.w);
	}

	/// <summary>
	/// Calculates the final hsba.
	/// </summary>
	/// <returns>The final hsba.</returns>
	private UnityEngine.Vector4 calculateHSBA() {
		// Own layer first, then parent, then effect. Merging with DefaultHSBA returns the input
		// unchanged, so the inequality checks only save work.
		UnityEngine.Vector4 result_hsba = myHSBA;
		if(DefaultHSBA != myParentHSBA) {
			result_hsba = mergeHSBA(myHSBA, myParentHSBA);
		}
		if(myEffectHSBA != DefaultHSBA) {
			result_hsba = mergeHSBA(result_hsba, myEffectHSBA);
		}

		return result_hsba;
	}

	/// <summary>
	/// Layers are not merged. A non-default effect wins, then a parent whose tint strength is above
	/// epsilon, then the holder's own value.
	/// </summary>
	private UnityEngine.Vector4 calculateRGBT() {
		if(myEffectRGBT != DefaultRGBT)
			return myEffectRGBT;
		
		if(myParentRGBT.w > ni.utils.math.NIMathUtils.Epsilon)
			return myParentRGBT;

		return myRGBT;
	}

	/// <summary>
	/// Copies blending and the own HSBA/RGBT layers only; parent and effect layers, hue ranges,
	/// texture and tiling stay as they were. The material is rebuilt at once.
	/// </summary>
	public void copyShaderParameters(ni.animation.RendererHolder anotherRendererHolder) {
		myMaterialInfo.myIsBlending = anotherRendererHolder._IsBlending;
		myMaterialInfo.mySrcMode = anotherRendererHolder._SrcMode;
		myMaterialInfo.myDstMode = anotherRendererHolder._DstMode;
		myHSBA = anotherRendererHolder._HSBA;
		myRGBT = anotherRendererHolder._RGBT;

		_updateShader();
	}

	/// <summary>
	/// Fills a freshly allocated material from the record; processMaterial calls this only when no
	/// cached material matches.
	/// </summary>
	private void setupShaderData(UnityEngine.Material m) {
		m.shader = myMaterialInfo.myShader;

		if(myMaterialInfo.myIsTiled) {
			m.SetFloat(ni.utils.material.MaterialUtils._TilesX, myMaterialInfo.myTilesX);
			m.SetFloat(ni.utils.material.MaterialUtils._TilesY, myMaterialInfo.myTilesY);
		}

		// The UV rectangle is written only for the particle and tiling shaders.
		if(myMaterialInfo.myShader == ni.utils.material.MaterialUtils.shaderUVParticles || myMaterialInfo.myShader == ni.utils.material.MaterialUtils.shaderHSBAWithTiling) {
			m.SetFloat(ni.utils.material.MaterialUtils._UVX0, myMaterialInfo._UVX0);
			m.SetFloat(ni.utils.material.MaterialUtils._UVY0, myMaterialInfo._UVY0);
			m.SetFloat(ni.utils.material.MaterialUtils._UVX1, myMaterialInfo._UVX1);
			m.SetFloat(ni.utils.material.MaterialUtils._UVY1, myMaterialInfo._UVY1);
		}

		m.SetFloat(ni.utils.material.MaterialUtils._Darken, myMaterialInfo._Darken);
		m.SetFloat(ni.utils.material.MaterialUtils._DarkenBeginTime, myMaterialInfo._DarkenBeginTime);
		m.SetFloat(ni.utils.material.MaterialUtils._DarkenEndTime, myMaterialInfo._DarkenEndTime);
		m.SetVector(ni.utils.material.MaterialUtils._HSLAAdjust, myMaterialInfo.myHSBA);
		m.SetVector(ni.utils.material.MaterialUtils._Tint, myMaterialInfo.myRGBT);

		// With no active ranges, only a zero range length is written.
		if(myMaterialInfo.myActiveHueRangeList != null && myMaterialInfo.myActiveHueRangeCount != 0) {
			m.SetVectorArray(ni.utils.material.MaterialUtils._Ranges, myMaterialInfo.myActiveHueRangeList);
			m.SetVectorArray(ni.utils.material.MaterialUtils._RangesColors, myMaterialInfo.myActiveHueRangeColorsList);
			m.SetInt(ni.utils.material.MaterialUtils._RangesLength, myMaterialInfo.myActiveHueRangeCount);
		} else {
			m.SetInt(ni.utils.material.MaterialUtils._RangesLength, 0);
		}

		m.SetInt(ni.utils.material.MaterialUtils._StencilMask, myMaterialInfo._StencilMask);
		m.SetFloat(ni.utils.material.MaterialUtils._StencilComp, myMaterialInfo._StencilComp);

		m.SetInt(ni.utils.material.MaterialUtils._USE_FOW, myMaterialInfo._USE_FOW ? 1 : 0);
		m.SetInt(ni.utils.material.MaterialUtils._DEBUG_FOW, myMaterialInfo._DEBUG_FOW ? 1 : 0);

		m.SetInt(ni.utils.material.MaterialUtils._Outline, myMaterialInfo._Outline ? 1 : 0);
		m.SetColor(ni.utils.material.MaterialUtils._OutlineColor, myMaterialInfo._OutlineColor);

		// Without custom blending, standard alpha blending (SrcAlpha, OneMinusSrcAlpha) is
		// written.
		if(myMaterialInfo.myIsBlending) {
			m.SetInt(ni.utils.material.MaterialUtils._MySrcMode, myMaterialInfo.mySrcMode);
			m.SetInt(ni.utils.material.MaterialUtils._MyDstMode, myMaterialInfo.myDstMode);
		} else {
			m.SetInt(ni.utils.material.MaterialUtils._MySrcMode, (int) UnityEngine.Rendering.BlendMode.SrcAlpha);
			m.SetInt(ni.utils.material.MaterialUtils._MyDstMode, (int) UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
		}

		m.SetTexture(ni.utils.material.MaterialUtils._MainTex, myMaterialInfo.myTexture);
	}

	private void processMaterial() {
		MaterialInfo cache;
		cachedMaterials.TryGetValue(myMaterialInfo, out cache);

		// The same cache entry as last time means nothing changed. Otherwise the old entry loses
		// this holder's use, and that release must happen before sharedMaterial is reassigned
		// below, because _sysFreeMaterial frees whatever material the renderer holds when the
		// count reaches zero.
		if(myMaterialInfo._sys_cached != null) {
			if(myMaterialInfo._sys_cached.Equals(cache))
				return;

			_sysFreeMaterial(myMaterialInfo._sys_cached);
		}

		// No match: a material is built, and a copy of the record becomes the new cache key and
		// value, so later changes to this holder's record do not alter the key.
		if(cache == null) {
			cache = allocMaterialInfo();

			UnityEngine.Material m = ni.utils.material.MaterialUtils.allocMaterial(myMaterialName, myMaterialInfo.myShader);
			setupShaderData(m);

			myMaterialInfo.myMaterial = m;
			myMaterialInfo.isReset = false;

			myMaterialInfo.copyTo(cache);
			cachedMaterials[cache] = cache;
		} else {
			// Match: the holder takes over the cached record's values, including its material.
			cache.copyTo(myMaterialInfo);
		}

		// Each holder bound to an entry adds one here, and _sysFreeMaterial removes one.
		cache._sys_usage_counter++;
		myMaterialInfo._sys_cached = cache;
		myRenderer.sharedMaterial = myMaterialInfo.myMaterial;
	}

	public virtual void _updateShader() {
		if(myRenderer == null)
			throw new Animation2.GameLoadException("Renderer == null, please notify the render team about this exception");

		UnityEngine.Shader oldShader = myMaterialInfo.myShader;

		// Shaders outside this list bypass merging and caching; the current material simply has
		// the shader set back.
		if(oldShader != ni.utils.material.MaterialUtils.shaderHSBA &&
			oldShader != ni.utils.material.MaterialUtils.shaderHSBAWithTiling &&
			oldShader != ni.utils.material.MaterialUtils.shaderComplexTint &&
			oldShader != ni.utils.material.MaterialUtils.shaderStencilMask &&
			oldShader != ni.utils.material.MaterialUtils.shaderUVParticles &&
			oldShader != ni.utils.material.MaterialUtils.shaderAdditiveSoft) {
			myRenderer.sharedMaterial.shader = oldShader;
			return;
		}

		// Tile counts are the absolute entity scale divided by the tiling scale, swapped when
		// rotated. For example, scale (4, -3) with tiling scale (2, 1) gives (2, 3), or (3, 2)
		// when rotated.
		if(myMaterialInfo.myIsTiled) {
			// The shader is switched on the renderer's current material right away, before the
			// cache lookup.
			myRenderer.sharedMaterial.shader = ni.utils.material.MaterialUtils.shaderHSBAWithTiling;

			float tX = UnityEngine.Mathf.Abs(myTDC.GetScaleX() / myTilingScaleX);
			float tY = UnityEngine.Mathf.Abs(myTDC.GetScaleY() / myTilingScaleY);
			if(IsRotated) {
				myMaterialInfo.myTilesX = tY;
				myMaterialInfo.myTilesY = tX;
			} else {
				myMaterialInfo.myTilesX = tX;
				myMaterialInfo.myTilesY = tY;
			}
		}

		myMaterialInfo.myHSBA = calculateHSBA();

		// The tint is stored premultiplied with inverted strength as (r*w, g*w, b*w, 1-w). For
		// example, (1, 0, 0, 0.25) becomes (0.25, 0, 0, 0.75), and DefaultRGBT becomes (0, 0, 0,
		// 1).
		UnityEngine.Vector4 rgbt = calculateRGBT();
		myMaterialInfo.myRGBT = new UnityEngine.Vector4(
			rgbt.x * rgbt.w,
			rgbt.y * rgbt.w,
			rgbt.z * rgbt.w,
			1 - rgbt.w
		);

		// Complex tint and stencil mask keep their shader, and the listed particle and blend
		// shaders are left alone. The two HSBA shaders follow the tiling flag, so resetTiling
		// followed by an update goes back to shaderHSBA.
		if(oldShader == ni.utils.material.MaterialUtils.shaderComplexTint) {
			myMaterialInfo.myShader = ni.utils.material.MaterialUtils.shaderComplexTint;

		} else if(oldShader == ni.utils.material.MaterialUtils.shaderStencilMask) {
			myMaterialInfo.myShader = ni.utils.material.MaterialUtils.shaderStencilMask;
		} else if(oldShader == ni.utils.material.MaterialUtils.shaderUVParticles || oldShader == ni.utils.material.MaterialUtils.shaderAdditiveSoft ||
			oldShader == ni.utils.material.MaterialUtils.shaderAlphaBlended) {
			// dont change it
		} else {
			// process IsTiled
			if(myMaterialInfo.myIsTiled) {
				myMaterialInfo.myShader = ni.utils.material.MaterialUtils.shaderHSBAWithTiling;
			} else {
				myMaterialInfo.myShader = ni.utils.material.MaterialUtils.shaderHSBA;
			}
		}

		processMaterial();
	}

	public void tiling() {
		// Only flags the record; tile counts and the shader follow on the next _updateShader.
		myMaterialInfo.myIsTiled = true;
	}

	public void tiling(float scaleX, float scaleY) {
		myTilingScaleX = scaleX;
		myTilingScaleY = scaleY;
		tiling();
	}

	public void resetTiling() {
		myMaterialInfo.myIsTiled = false;
		myTilingScaleX = 1.0f;
		myTilingScaleY = 1.0f;
	}

	public float getTilingScaleX() {
		return myTilingScaleX;
	}

	public float getTilingScaleY() {
		return myTilingScaleY;
	}

	public bool testAlphaForHit(UnityEngine.RaycastHit hit) {
		return ni.game.based.BaseObject.staticTestAlphaForHit(hit, myRenderer);
	}

	public void _sys_setColor(int id, UnityEngine.Color color) {
		// Writes to the shared material directly, bypassing the record and the cache, so every
		// holder bound to that material sees the change.
		myRenderer.sharedMaterial.SetColor(id, color);
	}

	/// <summary>
	/// Sets the U va Vs.
	/// </summary>
	/// <param name="uv0X">Uv 0X.</param>
	/// <param name="uv0Y">Uv 0Y.</param>
	/// <param name="uv1X">Uv 1X.</param>
	/// <param name="uv1Y">Uv 1Y.</param>
	public void setUVs(float uv0X, float uv0Y, float uv1X, float uv1Y) {
		// Stored in the record; setupShaderData writes these only for the particle and tiling
		// shaders.
		myMaterialInfo._UVX0 = uv0X;
		myMaterialInfo._UVY0 = uv0Y;
		myMaterialInfo._UVX1 = uv1X;
		myMaterialInfo._UVY1 = uv1Y;
	}

	public void setTexture(UnityEngine.Texture texture) {
		myMaterialInfo.myTexture = texture;
	}

	public UnityEngine.Texture getTexture() {
		return myMaterialInfo.myTexture;
	}

	public void setColor(UnityEngine.Color color) {
		// Read back by the _alpha setter when the complex tint shader is active.
		myMaterialInfo.myColor = color;
	}

	public UnityEngine.Color getColor() {
		return myMaterialInfo.myColor;
	}

	public void allocMaterial(string materialName, UnityEngine.Shader shader) {
		// Creates no material. It records the name and starting shader, and _updateShader decides
		// from that shader whether the caching path runs.
		myMaterialName = materialName;
		myMaterialInfo.myShader = shader;
	}

	public void _sys_copyFrom(ni.animation.RendererHolder rendererHolder) {
		// Shares the other renderer's material without touching any usage counter.
		myRenderer.sharedMaterial = rendererHolder.myRenderer.sharedMaterial;
	}

	public bool Enabled {
		get {
			return myRenderer.enabled;
		}
		set {
			myRenderer.enabled = value;
		}
	}

	private void _sysFreeMaterial(MaterialInfo cache) {
		// At zero uses, the entry leaves the cache, the renderer's current material is freed and
		// the record returns to the pool.
		if(--cache._sys_usage_counter == 0) {
			cachedMaterials.Remove(cache);
			if(myRenderer.sharedMaterial != null)
				ni.utils.material.MaterialUtils.freeMaterial(myRenderer.sharedMaterial);
			freeMaterialInfo(cache);
		}
	}

	/**
	 * call it when you dont need that object
	 */
	public void freeMaterial() {
		// A holder bound to a cache entry releases one use, while one that never went through
		// processMaterial frees its renderer's material directly. Its own record is then reset and
		// pooled, so the holder must not be used afterwards.
		if(myMaterialInfo._sys_cached != null) {
			_sysFreeMaterial(myMaterialInfo._sys_cached);
		} else {
			if(myRenderer.sharedMaterial != null)
				ni.utils.material.MaterialUtils.freeMaterial(myRenderer.sharedMaterial);
		}
		myMaterialInfo.reset();
		materialInfoPool.free(myMaterialInfo);
	}

	/// <summary>
	/// Free stencil IDs: popStencilMask takes them out and pushStencilMask adds them back.
	/// </summary>
	private static Events.PooledList<int> allStencilMasks = initStencilMasks();

	private static Events.PooledList<int> initStencilMasks() {
		Events.PooledList<int> result = new Events.PooledList<int>(4, false, "");
		// Seeds 100 IDs, from 254 down to 155.
		for(int i = 254; i >= 155; --i)
			result.add(i);

		return result;
	}

	/**
	 * Returns unique stencil ID
	 */
	public static int popStencilMask() {
		// Takes the entry at the highest index; an empty list is logged and raises
		// GameLoadException.
		int size = allStencilMasks.getActiveElementCount();
		if(size > 0) {
			int result = allStencilMasks.get(size - 1);
			allStencilMasks.remove(size - 1);
			return result;
		}

		UnityEngine.Debug.LogError("Illegal");
		throw new Animation2.GameLoadException();
	}

	public static void pushStencilMask(int stencilMask) {
		// Only 0 to 255 are accepted. A false result from add is logged at debug level as a
		// duplicate and is not thrown.
		if(stencilMask < 0 || stencilMask >= 256)
			throw new System.ArgumentOutOfRangeException("stencilMask", "wrong value");

		if(!allStencilMasks.add(stencilMask)) {
			App.GameContext.GetLogger(App.LogLevel.debug)?.Log("allStencilMasks, try add duplicated mask in list:" + stencilMask.ToString());
		}
	}

	/**
	 * Make lazy destruction of objectMask. Provide stencilMask via return value, and push it back manually when finished.
	 */
	public static int initializeMask(ni.game.based.BaseObject content, ni.game.based.BaseObject sliderMask) {
		// Turns sliderMask into a stencil writer. It calls addCollider(null), becomes content's
		// event mask, gets a fresh ID with the stencil mask shader and CompareFunction.Always, and
		// is rebuilt at once. Its destroy handler pushes the ID back, and the ID is also returned
		// to the caller.
		sliderMask.addCollider(null);
		content.setEventMask(sliderMask);

		int stencilMask = ni.animation.RendererHolder.popStencilMask();
		sliderMask.rendererHolder.allocMaterial("mask", ni.utils.material.MaterialUtils.shaderStencilMask);
		sliderMask.stencilComp = (int) UnityEngine.Rendering.CompareFunction.Always;
		sliderMask.stencilMask = stencilMask;
		sliderMask.updateShader();
		sliderMask.addDestroyHandler(new ni.events.HookHandler(delegate() {
			RendererHolder.pushStencilMask(stencilMask);
		}), null);

		return stencilMask;
	}
}
}
