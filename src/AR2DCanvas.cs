using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The screen overlay that keeps 2-D cards over the tracked objects they belong to. It sits on the canvas
/// layer that holds the overlays; every frame it places each overlay at the screen point of its tracked
/// object (while that lies in front of the camera) and drops the overlays whose object is gone.
/// </summary>
public class AR2DCanvas : MonoBehaviour
{
    static AR2DCanvas Instance;

    /// <summary>
    /// Each tracked object with the overlay kept over it.
    /// </summary>
    readonly List<KeyValuePair<GameObject, GameObject>> Overlays = new List<KeyValuePair<GameObject, GameObject>>();

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Makes an overlay under the canvas, keeps it over the tracked object and hands it to the element.
    /// </summary>
    public static void Register(GameObject Tracked, IAR2D Element)
    {
        GameObject Overlay = new GameObject("Overlay", typeof(RectTransform));
        Overlay.transform.SetParent(Instance.transform, false);
        Register(Tracked, Overlay);
        Element.SetOverlay(Overlay);
    }

    /// <summary>
    /// Keeps a canvas object over a 3-D anchor.
    /// </summary>
    public static void Register(GameObject Anchor, GameObject Follower)
    {
        Instance.Overlays.Add(new KeyValuePair<GameObject, GameObject>(Anchor, Follower));
        Follow(Anchor, Follower);
    }

    /// <summary>
    /// Stops keeping overlays over this object and the objects under it (such as a card's pointers), and
    /// removes the overlays; an object without one is ignored.
    /// </summary>
    public static void Unregister(GameObject Tracked)
    {
        if (Instance == null)
            return;
        System.Predicate<KeyValuePair<GameObject, GameObject>> Under = x => x.Key != null && x.Key.transform.IsChildOf(Tracked.transform);
        foreach (KeyValuePair<GameObject, GameObject> O in Instance.Overlays.FindAll(Under))
            Destroy(O.Value);
        Instance.Overlays.RemoveAll(Under);
    }

    /// <summary>
    /// The tracked object of the overlay that holds this card.
    /// </summary>
    public static GameObject GetParentFor(GameObject Card)
    {
        GameObject Overlay = Card.transform.parent.gameObject;
        return Instance.Overlays.Find(x => x.Value == Overlay).Key;
    }

    void LateUpdate()
    {
        foreach (KeyValuePair<GameObject, GameObject> O in Overlays.FindAll(x => x.Key == null || x.Value == null))
            Destroy(O.Value);
        Overlays.RemoveAll(x => x.Key == null || x.Value == null);
        foreach (KeyValuePair<GameObject, GameObject> O in Overlays)
            Follow(O.Key, O.Value);
    }

    static void Follow(GameObject Tracked, GameObject Overlay)
    {
        Vector3 P = Camera.main.WorldToScreenPoint(Tracked.transform.position);
        if (P.z > 0)
            Overlay.transform.position = new Vector3(P.x, P.y, 0);
    }
}
