using UnityEngine;

public class ForceDefaultRotation : MonoBehaviour {

    Vector3 Rot;

	// Update is called once per frame
	void Update ()
    {
        // Only roll is cleared each frame; yaw and pitch are kept, so the object stays upright.
        Rot = transform.rotation.eulerAngles;

        Rot.z = 0;

        transform.rotation = Quaternion.Euler(Rot);

    }
}
