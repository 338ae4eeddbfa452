using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stacks a card's rows top to bottom in the order they were added, from where the first one stands, with
/// Gap between them; hidden rows take no room. Initialise lays them out again after rows show or hide.
/// </summary>
public class UIVerticalManager : MonoBehaviour
{
    public float Gap = 5.0f;

    List<GameObject> Elements = new List<GameObject>();
    float Top = float.NaN;

    public void AddElement(GameObject Element)
    {
        Elements.Add(Element);
    }

    // A hidden row can't run its own priority response, so the manager runs it.
    void Update()
    {
        foreach (GameObject E in Elements.ToArray())
        {
            UIVerticalPriorityResponse R = E == null || E.activeInHierarchy ? null : E.GetComponent<UIVerticalPriorityResponse>();
            if (R != null)
                R.Update();
        }
    }

    public void Initialise()
    {
        Elements.RemoveAll(E => E == null);
        if (Elements.Count == 0)
            return;
        if (float.IsNaN(Top))
            Top = ((RectTransform)Elements[0].transform).anchoredPosition.y;
        float Y = Top;
        foreach (GameObject E in Elements)
        {
            if (!E.activeSelf)
                continue;
            RectTransform R = (RectTransform)E.transform;
            R.anchoredPosition = new Vector2(R.anchoredPosition.x, Y);
            Y -= R.rect.height + Gap;
        }
    }
}
