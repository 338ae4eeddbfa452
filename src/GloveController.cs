/*
 * Turns sideways device tilt, read from the gyroscope's gravity vector, into per-frame outputs:
 * ScrollAmount and the LockDown and Unlock flags. Update clears all three first, so each value
 * lasts one frame. They stay cleared when Track is off or the device has no gyroscope.
 */
using UnityEngine;
using UnityEngine.UI;

public class GloveController : MonoBehaviour
{

	public bool Track = false;
	private bool WasLockdown = false;
	
	public float Deadzone = 0.1f;
	public float Lockzone = 0.5f;
		
	public bool LockDown = false;
	public bool Unlock = false;
	public float ScrollAmount = 0;

	private Gyroscope gyro;
	public GameObject GloveModeButton;
	private Quaternion LastGyro = Quaternion.identity;
	private float RestTiming = 0;
	
	void Start()
	{
		if (!SystemInfo.supportsGyroscope)
		{
			Debug.LogError("ERROR: This device does not support a gyroscope.");
			// Without a gyroscope, the glove mode button is made non-interactive, and gyro stays
			// null, so Update produces nothing.
			if (GloveModeButton != null)
			{
				Button B = GloveModeButton.GetComponent<Button>();
				B.interactable = false;
			}
			
		} else {
			gyro = Input.gyro;
			gyro.enabled = true;
			
			Debug.LogWarning ("This device has a gyroscope - Tilt Mode is enabled");

		}
	}
	
	void Update()
	{
	
		ScrollAmount = 0;
		LockDown = false;
		Unlock = false;
	
		if (gyro!=null)
		{

			float U;
			Vector3 D;
			
			gyro.attitude.ToAngleAxis(out U, out D);
			
			if (Track)
			{
				float X = Mathf.Abs(gyro.gravity.x);
				if (X > Deadzone)
				{
					if (X>Lockzone) 
					{
						if (gyro.gravity.x>0)
						{
							Unlock = true;

						} else {
							LockDown = true;
						}
					} else 
					{
						// Scales tilt between the two zones to the range 0 to 1. With Deadzone
						// 0.1, Lockzone 0.5 and X 0.3, this gives 0.5, negated for leftward tilt.
						ScrollAmount = (X - Deadzone) / (Lockzone - Deadzone);
						if (gyro.gravity.x<0) ScrollAmount = -ScrollAmount;
					}
				}
			}
		}
	}
}
