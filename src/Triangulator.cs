using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Splits a simple polygon, convex or not, into triangles by ear clipping.
/// </summary>
public class Triangulator
{
    List<Vector2> Points;

    public Triangulator(Vector2[] Points)
    {
        this.Points = new List<Vector2>(Points);
    }

    /// <summary>
    /// Indices into the points, three a triangle, wound the same way as the polygon.
    /// </summary>
    public int[] Triangulate()
    {
        List<int> Result = new List<int>();
        List<int> Left = new List<int>();
        for (int i = 0; i < Points.Count; i++)
            Left.Add(i);
        float Winding = Mathf.Sign(Area());
        while (Left.Count > 3)
        {
            int Ear = -1;
            for (int i = 0; i < Left.Count && Ear < 0; i++)
                if (IsEar(Left, i, Winding))
                    Ear = i;
            // Only a self-crossing or degenerate polygon has no ear left.
            if (Ear < 0)
                break;
            Result.Add(Left[(Ear + Left.Count - 1) % Left.Count]);
            Result.Add(Left[Ear]);
            Result.Add(Left[(Ear + 1) % Left.Count]);
            Left.RemoveAt(Ear);
        }
        if (Left.Count == 3)
            Result.AddRange(Left);
        return Result.ToArray();
    }

    // Twice the signed area: positive when the points run anticlockwise.
    float Area()
    {
        float A = 0;
        for (int i = 0; i < Points.Count; i++)
            A += Cross(Points[i], Points[(i + 1) % Points.Count]);
        return A;
    }

    // A corner is an ear when it turns the polygon's way and no other corner lies inside it.
    bool IsEar(List<int> Left, int i, float Winding)
    {
        Vector2 A = Points[Left[(i + Left.Count - 1) % Left.Count]];
        Vector2 B = Points[Left[i]];
        Vector2 C = Points[Left[(i + 1) % Left.Count]];
        if (Cross(B - A, C - B) * Winding <= 0)
            return false;
        foreach (int j in Left)
        {
            Vector2 P = Points[j];
            if (P == A || P == B || P == C)
                continue;
            if (Cross(B - A, P - A) * Winding >= 0 && Cross(C - B, P - B) * Winding >= 0 && Cross(A - C, P - C) * Winding >= 0)
                return false;
        }
        return true;
    }

    static float Cross(Vector2 U, Vector2 V)
    {
        return U.x * V.y - U.y * V.x;
    }
}
