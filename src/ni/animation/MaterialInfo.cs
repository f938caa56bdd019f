namespace ni.animation {
/// <summary>
/// Everything a RendererHolder puts into its material: shader, texture and the shader's
/// parameters. Two infos with the same state are equal, so RendererHolder's cache can hand one
/// shared material to every holder in that state. The material itself, and the reset flag,
/// cache link and usage counter that the cache keeps, are not part of the state.
/// </summary>
public class MaterialInfo {
	public UnityEngine.Material myMaterial;
	public UnityEngine.Shader myShader;
	public UnityEngine.Texture myTexture;
	public UnityEngine.Color myColor;

	public bool myIsBlending;
	public int mySrcMode;
	public int myDstMode;
	public bool myIsRotated;

	public int _StencilMask;
	public int _StencilComp;
	public bool _USE_FOW;
	public bool _DEBUG_FOW;
	public bool _Outline;
	public UnityEngine.Color _OutlineColor;

	public float _Darken;
	public float _DarkenBeginTime;
	public float _DarkenEndTime;

	public bool myIsTiled;
	public float myTilesX;
	public float myTilesY;

	public float _UVX0;
	public float _UVY0;
	public float _UVX1;
	public float _UVY1;

	public UnityEngine.Vector4 myHSBA;
	public UnityEngine.Vector4 myRGBT;

	/// <summary>
	/// Hue ranges in use: only the first myActiveHueRangeCount entries of the two arrays count.
	/// </summary>
	public UnityEngine.Vector4[] myActiveHueRangeList;
	public UnityEngine.Vector4[] myActiveHueRangeColorsList;
	public int myActiveHueRangeCount;

	/// <summary>True from reset until a material has been made for this state.</summary>
	public bool isReset;
	/// <summary>The cache entry whose material the holder uses, for a holder's working info.</summary>
	public MaterialInfo _sys_cached;
	/// <summary>How many holders use a cache entry's material.</summary>
	public int _sys_usage_counter;

	/// <summary>
	/// Back to the defaults that RendererHolder and BaseObject assume: no material, shader or
	/// texture, blend modes 5 and 1, no stencil, no darkening, untiled, the whole texture, neutral
	/// colour adjustments and no hue ranges.
	/// </summary>
	public void reset() {
		myMaterial = null;
		myShader = null;
		myTexture = null;
		myColor = UnityEngine.Color.white;
		myIsBlending = false;
		mySrcMode = 5;
		myDstMode = 1;
		myIsRotated = false;
		_StencilMask = 0;
		_StencilComp = 0;
		_USE_FOW = false;
		_DEBUG_FOW = false;
		_Outline = false;
		_OutlineColor = default(UnityEngine.Color);
		_Darken = 0.0f;
		_DarkenBeginTime = 0.0f;
		_DarkenEndTime = 0.0f;
		myIsTiled = false;
		myTilesX = 1.0f;
		myTilesY = 1.0f;
		_UVX0 = 0.0f;
		_UVY0 = 0.0f;
		_UVX1 = 1.0f;
		_UVY1 = 1.0f;
		myHSBA = RendererHolder.DefaultHSBA;
		myRGBT = RendererHolder.DefaultRGBT;
		myActiveHueRangeList = null;
		myActiveHueRangeColorsList = null;
		myActiveHueRangeCount = 0;
		isReset = true;
		_sys_cached = null;
		_sys_usage_counter = 0;
	}

	/// <summary>
	/// Copies the state, the material and the reset flag into other; the cache link and usage
	/// counter stay each info's own. The hue range arrays are copied, not shared.
	/// </summary>
	public void copyTo(MaterialInfo other) {
		other.myMaterial = myMaterial;
		other.myShader = myShader;
		other.myTexture = myTexture;
		other.myColor = myColor;
		other.myIsBlending = myIsBlending;
		other.mySrcMode = mySrcMode;
		other.myDstMode = myDstMode;
		other.myIsRotated = myIsRotated;
		other._StencilMask = _StencilMask;
		other._StencilComp = _StencilComp;
		other._USE_FOW = _USE_FOW;
		other._DEBUG_FOW = _DEBUG_FOW;
		other._Outline = _Outline;
		other._OutlineColor = _OutlineColor;
		other._Darken = _Darken;
		other._DarkenBeginTime = _DarkenBeginTime;
		other._DarkenEndTime = _DarkenEndTime;
		other.myIsTiled = myIsTiled;
		other.myTilesX = myTilesX;
		other.myTilesY = myTilesY;
		other._UVX0 = _UVX0;
		other._UVY0 = _UVY0;
		other._UVX1 = _UVX1;
		other._UVY1 = _UVY1;
		other.myHSBA = myHSBA;
		other.myRGBT = myRGBT;
		other.myActiveHueRangeList = myActiveHueRangeList == null ? null : (UnityEngine.Vector4[])myActiveHueRangeList.Clone();
		other.myActiveHueRangeColorsList = myActiveHueRangeColorsList == null ? null : (UnityEngine.Vector4[])myActiveHueRangeColorsList.Clone();
		other.myActiveHueRangeCount = myActiveHueRangeCount;
		other.isReset = isReset;
	}

	public override bool Equals(object obj) {
		MaterialInfo other = obj as MaterialInfo;
		if(other == null)
			return false;
		if(ReferenceEquals(this, other))
			return true;

		return myShader == other.myShader &&
			myTexture == other.myTexture &&
			myColor == other.myColor &&
			myIsBlending == other.myIsBlending &&
			mySrcMode == other.mySrcMode &&
			myDstMode == other.myDstMode &&
			myIsRotated == other.myIsRotated &&
			_StencilMask == other._StencilMask &&
			_StencilComp == other._StencilComp &&
			_USE_FOW == other._USE_FOW &&
			_DEBUG_FOW == other._DEBUG_FOW &&
			_Outline == other._Outline &&
			_OutlineColor == other._OutlineColor &&
			_Darken == other._Darken &&
			_DarkenBeginTime == other._DarkenBeginTime &&
			_DarkenEndTime == other._DarkenEndTime &&
			myIsTiled == other.myIsTiled &&
			myTilesX == other.myTilesX &&
			myTilesY == other.myTilesY &&
			_UVX0 == other._UVX0 &&
			_UVY0 == other._UVY0 &&
			_UVX1 == other._UVX1 &&
			_UVY1 == other._UVY1 &&
			myHSBA == other.myHSBA &&
			myRGBT == other.myRGBT &&
			sameHueRanges(other);
	}

	private bool sameHueRanges(MaterialInfo other) {
		if(myActiveHueRangeCount != other.myActiveHueRangeCount)
			return false;
		for(int i = 0; i < myActiveHueRangeCount; i++) {
			if(myActiveHueRangeList[i] != other.myActiveHueRangeList[i] ||
				myActiveHueRangeColorsList[i] != other.myActiveHueRangeColorsList[i])
				return false;
		}
		return true;
	}

	/// <summary>
	/// Uses only the shader, texture and colour adjustments, which darkenForAll never changes on
	/// an info that is already a cache key.
	/// </summary>
	public override int GetHashCode() {
		int hash = myShader == null ? 0 : myShader.GetHashCode();
		hash = hash * 31 + (myTexture == null ? 0 : myTexture.GetHashCode());
		hash = hash * 31 + myHSBA.GetHashCode();
		hash = hash * 31 + myRGBT.GetHashCode();
		return hash;
	}
}
}
