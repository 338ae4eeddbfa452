// Stand-in for the marker tracker's maths helpers (ARUtilityFunctions of ARToolKit for Unity): a pose from a
// transformation matrix.
using UnityEngine;

public static class ARUtilityFunctions
{
    /// <summary>The translation: the matrix's last column.</summary>
    public static Vector3 PositionFromMatrix(Matrix4x4 m)
    {
        return m.GetColumn(3);
    }

    /// <summary>The rotation that turns the forward and up axes onto the matrix's third and second columns.</summary>
    public static Quaternion QuaternionFromMatrix(Matrix4x4 m)
    {
        return Quaternion.LookRotation(m.GetColumn(2), m.GetColumn(1));
    }
}
