using UnityEngine;

/// <summary>
/// Keeps this element of a vertical list shown only while a live value is raised (not "0"): when the value
/// drops to "0" the element leaves the list, and the manager closes the gap. While the element is hidden
/// the manager runs it.
/// </summary>
public class UIVerticalPriorityResponse : MonoBehaviour
{
    public string PropertyName;
    public UIVerticalManager Manager;

    string Shown;

    public void Update()
    {
        SharedVariable V = InteractionSystem.GetChange(PropertyName, ref Shown);
        if (V == null)
            return;
        gameObject.SetActive(V.Value != "0");
        Manager.Initialise();
    }
}
