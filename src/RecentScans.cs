using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The assets scanned recently, newest first. The asset cards register each scan and mark the assets that
/// have a location on a map; the floor plan and the web map highlight the last other mapped scan.
/// </summary>
public class RecentScans : MonoBehaviour
{
    public class Scan
    {
        public string Name;
        public int AssetID;
        public bool HasMap;
    }

    public static List<Scan> Scans = new List<Scan>();

    /// <summary>
    /// Puts the asset first. An asset scanned before moves to the front and keeps its HasMap.
    /// </summary>
    public static void RegisterScan(string name, int id)
    {
        Scan S = Scans.Find(x => x.AssetID == id) ?? new Scan { AssetID = id };
        Scans.Remove(S);
        S.Name = name;
        Scans.Insert(0, S);
    }

    public static void AssetHasMap(int id)
    {
        Scan S = Scans.Find(x => x.AssetID == id);
        if (S != null)
        {
            S.HasMap = true;
        }
    }

    /// <summary>
    /// The newest scanned asset other than id that has a map, or 0.
    /// </summary>
    public int GetLastMappedNot(int id)
    {
        Scan S = Scans.Find(x => x.AssetID != id && x.HasMap);
        return S == null ? 0 : S.AssetID;
    }
}
