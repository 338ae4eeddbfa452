using UnityEngine;

/// <summary>
/// Destroys its GameObject once the length set by SetTimeout has elapsed; it does nothing until
/// SetTimeout is called.
/// </summary>
public class SelfDestruct : MonoBehaviour {

	private float StartTime = -1;
	private float Length = 1;

	// Use this for initialization

	public void SetTimeout(float F)
	{
		Length = F;
		StartTime = Time.time;
	}
	// Update is called once per frame
	void Update () {
		// -1 marks "not started", since StartTime only holds a real time after SetTimeout.
		if (StartTime==-1) return;

		float Elapsed = Time.time - StartTime;
		// N is elapsed time as a fraction of Length, e.g. 1.5 s into a 3 s timeout gives 0.5.
		float N = Elapsed / Length;

		if (N>1)
		{
			Destroy(gameObject);
		}

	}
}
