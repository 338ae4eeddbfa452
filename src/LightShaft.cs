using UnityEngine;

/// <summary>
/// A light beacon that stays at its target; setting destroyThis takes it down.
/// </summary>
public class LightShaft : MonoBehaviour
{
    public GameObject TargetObject;
    public bool destroyThis;

    void Update()
    {
        if (destroyThis)
        {
            Destroy(gameObject);
            return;
        }
        if (TargetObject != null)
            transform.position = TargetObject.transform.position;
    }
}
