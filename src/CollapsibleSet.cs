using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A section heading whose rows show only while it is open; it starts closed, and Toggle (its button)
/// opens or closes it and has the Manager lay the card out again.
/// </summary>
public class CollapsibleSet : MonoBehaviour
{
    public UIVerticalManager Manager;
    public bool Open = false;

    List<GameObject> Children = new List<GameObject>();

    public void AddChild(GameObject Child)
    {
        Children.Add(Child);
    }

    public void Toggle()
    {
        Open = !Open;
        foreach (GameObject C in Children)
            if (C != null)
                C.SetActive(Open);
        Manager.Initialise();
    }
}
