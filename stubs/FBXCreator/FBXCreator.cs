// Stand-in for the FBX model importer plug-in: no package served for net48 reads FBX, so no model is made.
using System.IO;
using UnityEngine;

public static class FBXCreator
{
    /// <summary>Always null: the calling step logs that it could not make the mesh.</summary>
    public static GameObject CreateFromBinary(Stream Data, bool AddCollider)
    {
        return null;
    }
}
