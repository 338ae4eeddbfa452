using UnityEngine;

public class StayAwake : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Keeps the display on while the AR view runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    // Update is called once per frame
    void Update()
    {
    }
}
