namespace u
{
    /// <summary>
    /// Byte values run 0 to 2, in order.
    /// </summary>
    public enum VoxelDynamics : byte { kinematic, mixed, dynamic, static_ = kinematic } // static_: never moved by physics
}
