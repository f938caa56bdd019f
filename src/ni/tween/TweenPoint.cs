/*
 * Holds a 2D pose of position, scale and angle whose defaults are 0, 0, 1, 1 and 0. serialize
 * writes only values that differ from those defaults, and unSerialize falls back to the same
 * defaults for missing keys, so skipped fields read back unchanged. Comparisons go through
 * NIMathUtils rather than direct float equality.
 */
namespace ni.tween
{
	using ni.serialization;
	using ni.utils.math;
	public class TweenPoint
	{
		public float x;
		public float y;
		public float scaleX = 1.0f;
		public float scaleY = 1.0f;
		public float angle;
		public bool isDefault()
		{
			return NIMathUtils.zero(this.x) &&
				NIMathUtils.zero(this.y) &&
				NIMathUtils.zero(this.angle) &&
				NIMathUtils.equal(this.scaleX, 1.0f) &&
				NIMathUtils.equal(this.scaleY, 1.0f);
		}
		public void serialize(JsonSerializer serializer)
		{
			serializer.addNotZero("x", this.x);
			serializer.addNotZero("y", this.y);
			serializer.addNotZero("angle", this.angle);
			if (NIMathUtils.notEqual(this.scaleX, 1.0f))
			{
				serializer.add("scaleX", this.scaleX);
			}
			if (NIMathUtils.notEqual(this.scaleY, 1.0f))
			{
				serializer.add("scaleY", this.scaleY);
			}
		}
		public void unSerialize(JsonSerializer serializer)
		{
			this.x = serializer.getFloat("x", 0f);
			this.y = serializer.getFloat("y", 0f);
			this.angle = serializer.getFloat("angle", 0f);
			this.scaleX = serializer.getFloat("scaleX", 1f);
			this.scaleY = serializer.getFloat("scaleY", 1f);
		}
		public void setDefault()
		{
			this.x = 0;
			this.y = 0;
			this.scaleX = 1;
			this.scaleY = 1;
			this.angle = 0;
		}
		/// <summary>
		/// Copies field by field; a null other throws NullReferenceException on the first read.
		/// </summary>
		public void setAs(TweenPoint other)
		{
			this.x = other.x;
			this.y = other.y;
			this.scaleX = other.scaleX;
			this.scaleY = other.scaleY;
			this.angle = other.angle;
		}
		/// <summary>
		/// Checks x, y, angle, scaleX and scaleY in that order and returns false at the first
		/// mismatch.
		/// </summary>
		public static bool isIdenticalTweenPoints(TweenPoint pointA, TweenPoint pointB)
		{
			if (NIMathUtils.notEqual(pointA.x, pointB.x))
			{
				return false;
			}
			if (NIMathUtils.notEqual(pointA.y, pointB.y))
			{
				return false;
			}
			if (NIMathUtils.notEqual(pointA.angle, pointB.angle))
			{
				return false;
			}
			if (NIMathUtils.notEqual(pointA.scaleX, pointB.scaleX))
			{
				return false;
			}
			if (NIMathUtils.notEqual(pointA.scaleY, pointB.scaleY))
			{
				return false;
			}
			return true;
		}
	}
}
