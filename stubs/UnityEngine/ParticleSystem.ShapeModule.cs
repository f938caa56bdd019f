// Stand-in for Unity's UnityEngine.ParticleSystem.ShapeModule (Unity can't be had here): where particles start, with
// Unity's defaults; the values are kept by the ParticleSystem.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct ShapeModule
        {
            /// <summary>
            /// Every property reads and writes this shared ParticleSystemModuleValues under its own
            /// name, so a copy of the struct changes the same values. A property that was never set
            /// returns the default passed to get. In Unity the module instead reads and writes its
            /// ParticleSystem directly.
            /// </summary>
            private readonly ParticleSystemModuleValues myValues;

            internal ShapeModule(ParticleSystemModuleValues values)
            {
                myValues = values;
            }

            public bool enabled
            {
                get { return myValues.get(true); }
                set { myValues.set(value); }
            }

            public ParticleSystemShapeType shapeType
            {
                get { return myValues.get(ParticleSystemShapeType.Cone); }
                set { myValues.set(value); }
            }

            public float randomDirectionAmount
            {
                get { return myValues.get(0f); }
                set { myValues.set(value); }
            }

            public float sphericalDirectionAmount
            {
                get { return myValues.get(0f); }
                set { myValues.set(value); }
            }

            public float randomPositionAmount
            {
                get { return myValues.get(0f); }
                set { myValues.set(value); }
            }

            public bool alignToDirection
            {
                get { return myValues.get(false); }
                set { myValues.set(value); }
            }

            public float radius
            {
                get { return myValues.get(1f); }
                set { myValues.set(value); }
            }

            public float radiusSpread
            {
                get { return myValues.get(0f); }
                set { myValues.set(value); }
            }

            public MinMaxCurve radiusSpeed
            {
                get { return myValues.get(new MinMaxCurve(0f)); }
                set { myValues.set(value); }
            }

            /// <summary>radiusSpeed's multiplier (its constant in the constant modes), as in Unity.</summary>
            public float radiusSpeedMultiplier
            {
                get { return radiusSpeed.scalar; }
                set
                {
                    MinMaxCurve curve = radiusSpeed;
                    curve.scalar = value;
                    radiusSpeed = curve;
                }
            }

            public float radiusThickness
            {
                get { return myValues.get(1f); }
                set { myValues.set(value); }
            }

            public float angle
            {
                get { return myValues.get(25f); }
                set { myValues.set(value); }
            }

            public float length
            {
                get { return myValues.get(5f); }
                set { myValues.set(value); }
            }

            public Vector3 boxThickness
            {
                get { return myValues.get(Vector3.zero); }
                set { myValues.set(value); }
            }

            public MinMaxCurve meshSpawnSpeed
            {
                get { return myValues.get(new MinMaxCurve(0f)); }
                set { myValues.set(value); }
            }

            public float normalOffset
            {
                get { return myValues.get(0f); }
                set { myValues.set(value); }
            }

            public float arc
            {
                get { return myValues.get(360f); }
                set { myValues.set(value); }
            }

            public float arcSpread
            {
                get { return myValues.get(0f); }
                set { myValues.set(value); }
            }

            public MinMaxCurve arcSpeed
            {
                get { return myValues.get(new MinMaxCurve(1f)); }
                set { myValues.set(value); }
            }

            /// <summary>arcSpeed's multiplier (its constant in the constant modes), as in Unity.</summary>
            public float arcSpeedMultiplier
            {
                get { return arcSpeed.scalar; }
                set
                {
                    MinMaxCurve curve = arcSpeed;
                    curve.scalar = value;
                    arcSpeed = curve;
                }
            }

            public float donutRadius
            {
                get { return myValues.get(0.2f); }
                set { myValues.set(value); }
            }

            public Vector3 position
            {
                get { return myValues.get(Vector3.zero); }
                set { myValues.set(value); }
            }

            public Vector3 rotation
            {
                get { return myValues.get(Vector3.zero); }
                set { myValues.set(value); }
            }

            public Vector3 scale
            {
                get { return myValues.get(Vector3.one); }
                set { myValues.set(value); }
            }
        }
    }
}
