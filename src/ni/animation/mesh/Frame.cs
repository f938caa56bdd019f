/*
 * Holds a quad's four vertices and four UVs, together with its pivot, size, UV origin and size,
 * source size and position, and a rotation flag.
 */
namespace ni.animation.mesh {
public class Frame {
	public UnityEngine.Vector3[] vertices = new UnityEngine.Vector3[4];
	public UnityEngine.Vector2[] uv = new UnityEngine.Vector2[4];

	public UnityEngine.Vector2 myPivot;
	public UnityEngine.Vector2 mySize;
	public UnityEngine.Vector2 myUV;
	public UnityEngine.Vector2 myUVSize;
	public UnityEngine.Vector2 mySrcSize;
	public UnityEngine.Vector2 mySrcPos;
	public bool myRotated;
}
} // end of namespace
