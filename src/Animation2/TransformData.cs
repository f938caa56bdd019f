/*
 * Holds one frame's default scales and angles, starting at the identity values of 1 and 0, which
 * ResetToDefaults restores.
 */
using ni.utils.math;

namespace Animation2
{
	/**
	 * Значения трансформа по умолчанию для data объекта 
	 */
	public class TransformData
	{
		public float ScaleX = 1F;
		public float ScaleY = 1F; 
		public float ViewScaleX = 1F;
		public float ViewScaleY = 1F; 
		public float XYAngle = 0F;
		public float ViewAngle = 0F;
		
		public bool IsIdentity()
		{
			// Compares with tolerance; EntityTransform.SaveTransformRegistry skips entries for
			// which this is true.
			return NIMathUtils.equal(ScaleX, 1F) && NIMathUtils.equal(ScaleY, 1F) 
				&& NIMathUtils.zero(XYAngle) && NIMathUtils.zero(ViewAngle)
				&& NIMathUtils.equal(ViewScaleX, 1F) && NIMathUtils.equal(ViewScaleY, 1F);
		}
		
		public void ResetToDefaults()
		{
			ScaleX = 1F;
			ScaleY = 1F; 
			ViewScaleX = 1F;
			ViewScaleY = 1F; 
			XYAngle = 0F;
			ViewAngle = 0F;
		}
	}
}
