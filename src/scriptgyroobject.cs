using UnityEngine;
public class scriptgyroobject : ScriptStep {
	public string Name = "Name Here";
	public string Description = "Description Here";
	public string Position = "0,0,5";
	public scriptgyroobject() {
		//Add code to run on creation
	}

	public override void Begin() {
		base.Begin();
		//Check if the gyroobjects exists, and is setup
		if (GyroObjects.Instance == null) {
			// The gyro view may be hidden until now, so inactive objects are searched too.
			GyroObjects gyro = GameObject.FindObjectOfType<GyroObjects>(true);
			gyro.ParentScript = Parent;
			gyro.gameObject.SetActive(true);
			gyro.enabled = true;
		}
		GyroObjects.AddObject(Name, Description, Position);
		Finished();
	}
	public override void Cleanup() {
		base.Cleanup();
		// Objects are removed by Name, so two steps with the same Name share one entry.
		GyroObjects.RemoveObject(Name);
	}
}
