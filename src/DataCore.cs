using UnityEngine;

// The app's core object: the one GameObject that carries the core components.
public class DataCore : MonoBehaviour
{
    public static GameObject GetCore()
    {
        return FindObjectOfType<DataCore>().gameObject;
    }
}
