/*
 * Counts steps from the accelerometer magnitude and, after enough steps in a short time, advances
 * a script that is waiting for movement. FixedUpdate keeps a fast and a slow moving average of the
 * magnitude; it counts a step when their difference rises above hiLim and rearms once the
 * difference drops below loLim. Update acts only every wait_time+1 frames. Each check that saw new
 * steps takes one from StepsPerThresholdTrigger, and the trigger fires when that reaches zero
 * before ThresholdTime runs out.
 */
using UnityEngine;
using UnityEngine.UI;

public class Pedometer : MonoBehaviour
{
	public Text acc;
	public int steps;
	private bool stateH = false;
	public float curAcc = 0f;
	private float avgAcc = 0f;
	public float loLim = 0.005f;
	public float hiLim = 0.1f;
	public float fHigh = 10f;
	public float fLow = 0.1f;

	public int wait_time=30;
	int counter=30;

	private int old_steps = 0;

	//some new movement suff
	public float MaxThresholdTime = 1.0f;
	public float ThresholdTime = 1.0f;
	public int StepsPerThresholdTrigger = 3;
	public int MaxStepsThreshold = 3;

	void Awake ()
	{
		avgAcc = Input.acceleration.magnitude;
		old_steps = steps;
	}

	void Update ()
	{
		if(counter > 0){
			counter--;
			return;
		}
		counter = wait_time;

		// Several steps between two checks count as one.
		if(steps != old_steps){
			Debug.Log("Stepped");
			StepsPerThresholdTrigger--;
		}

		old_steps = steps;

		if(StepsPerThresholdTrigger < MaxStepsThreshold){
			ThresholdTime -= Time.deltaTime;
			if(ThresholdTime <= 0){
				StepsPerThresholdTrigger = MaxStepsThreshold;
				ThresholdTime = MaxThresholdTime;
			}else{
				if(StepsPerThresholdTrigger <= 0){
					StepsPerThresholdTrigger = MaxStepsThreshold;
					ThresholdTime = MaxThresholdTime;
					Debug.Log("MOVE TRIGGER!");

					ScriptSystemNewUI NSS = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
					if(NSS.WaitForMovement){
						NSS.NextButtonPressed();
						NSS.WaitForMovement = false;
						this.enabled = false;
					} 

				}
			}
		}

	}

	void FixedUpdate ()
	{
		curAcc = Mathf.Lerp (curAcc, Input.acceleration.magnitude, Time.deltaTime * fHigh);
		avgAcc = Mathf.Lerp (avgAcc, Input.acceleration.magnitude, Time.deltaTime * fLow);

		float step = curAcc - avgAcc;

		if (!stateH) {
			if (step > hiLim) {
				stateH = true;
				steps += 1;
			}
		}
		else
		{
			if (step < loLim) {
				stateH = false;
			}
		}

	}


}
