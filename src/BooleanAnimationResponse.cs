using UnityEngine;

/// <summary>
/// Sets an Animator bool of this object: true while a live value is not "0", whenever the value changes.
/// </summary>
public class BooleanAnimationResponse : MonoBehaviour
{
    public string PropertyName;
    public string BooleanName;

    string Shown;

    void Update()
    {
        SharedVariable V = InteractionSystem.GetProp(PropertyName) as SharedVariable;
        if (V == null)
            return;
        if (Shown == null)
            Shown = V.Value;
        if (V.Value == Shown)
            return;
        Shown = V.Value;
        GetComponent<Animator>().SetBool(BooleanName, V.Value != "0");
    }
}
