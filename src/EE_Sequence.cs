using UnityEngine;

/// <summary>
/// Keeps its light indicator on while something (an RCPoint) renews Delay; the light goes out
/// Delay seconds after the last renewal.
/// </summary>
public class EE_Sequence : MonoBehaviour
{
    public float Delay;
    public GameObject LightIndicator;

    void Update()
    {
        if (Delay <= 0)
            return;
        Delay -= Time.deltaTime;
        if (Delay <= 0 && LightIndicator != null)
            LightIndicator.SetActive(false);
    }
}
