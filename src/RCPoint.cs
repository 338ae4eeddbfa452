using UnityEngine;

public class RCPoint : MonoBehaviour {

	public GameObject BasePoint;
	private Ray ray;
	private RaycastHit rayout;

	/// <summary>
	/// The ray is fixed at Start, so moving either object later does not re-aim it.
	/// </summary>
	void Start() {
		ray = new Ray();
		// A ray is a ray cast from a given point .. its origin would be the ipnut's position
		ray.origin = this.transform.position;
		// The rays direction would be going to the position of the other object .. We can also use ProjectOnPlane to project this if we would rather only see it only one direction
		ray.direction = BasePoint.transform.position - this.transform.position;
	}

	// Update is called once per frame
	void Update () {

		// Each frame the first collider hit with a sequence and indicator gets its light on and
		// its Delay reset to 3.
		if (Physics.Raycast (ray, out rayout)) {
			EE_Sequence SColl = rayout.collider.gameObject.GetComponent<EE_Sequence>();

			if(SColl != null && SColl.LightIndicator != null){
					SColl.Delay = 3;
					SColl.LightIndicator.SetActive(true);
			}
		}

	}
}
