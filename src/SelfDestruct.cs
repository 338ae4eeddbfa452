using UnityEngine;

/// <summary>
/// Destroys its GameObject once the length set by SetTimeout has elapsed; it does nothing until
/// SetTimeout is called.
/// </summary>
public class SelfDestruct : MonoBehaviour {

	private float Timeout = -1;
	private float Length = 1;

	// Use this for initialization

	public void SetTimeout(float F)
	{
		Length = F;
		Timeout = Time.time;
	}
	// Update is called once per frame
	void Update () {
		// -1 marks "not started", since Timeout only holds a real time after SetTimeout.
		if (Timeout==-1) return;

		float DURATION = Time.time - Timeout;
		// N is elapsed time as a fraction of Length, e.g. 1.5 s into a 3 s timeout gives 0.5.
		float N = DURATION / Length;

		if (N>1)
		{
			Destroy(gameObject);
		}

	}
}
