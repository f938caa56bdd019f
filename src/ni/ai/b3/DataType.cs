namespace ni.ai.b3
{
    /// <summary>
    /// Which value of its entity an AIVar reads or writes.
    /// </summary>
    public enum DataType
    {
        /// <summary>The entity itself.</summary>
        Provider,
        /// <summary>The blackboard value under the key given as parameter.</summary>
        BlackBoard,
        /// <summary>The position, plus the offset given as parameter.</summary>
        Pivot,
        /// <summary>The position as the transform holds it.</summary>
        LocalPosition,
        /// <summary>The height above the ground.</summary>
        Altitude,
        /// <summary>The drawing layer.</summary>
        Layer,
        /// <summary>The name of the sequence the mesh animator plays.</summary>
        SequenceName,
        /// <summary>The mesh animator's camera (view) index.</summary>
        CameraIndex,
        /// <summary>The orientation, given as a camera index of the mesh animator.</summary>
        OrientationAsCamera,
        /// <summary>The angle (radians) of the dot named by the parameter.</summary>
        OrientationAngle,
        /// <summary>The name of the entity's object (its mesh animator).</summary>
        MeshAnimatorName,
        /// <summary>The movement speed.</summary>
        CharacterSpeed,
        /// <summary>The world position of the mesh animator's slot named by the parameter.</summary>
        SlotPoint,
        /// <summary>The position of the last checkpoint of the path, plus the offset.</summary>
        LastCheckPoint,
        /// <summary>The position of the current base's parking point, plus the offset.</summary>
        CurrentBaseParkingPoint,
        /// <summary>The position of the porch dot.</summary>
        Porch,
        /// <summary>A point near the porch in the direction of the angle, plus the offset.</summary>
        NearPorch,
        /// <summary>The number of items of the blackboard array under the parameter key.</summary>
        VariantArray_GetCount,
        /// <summary>A random index into the blackboard array under the parameter key.</summary>
        VariantArray_GetRandomIndex
    }
}
