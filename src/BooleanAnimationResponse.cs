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
        SharedVariable V = InteractionSystem.GetChange(PropertyName, ref Shown);
        if (V == null)
            return;
        GetComponent<Animator>().SetBool(BooleanName, V.Value != "0");
    }
}
