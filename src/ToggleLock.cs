using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lock icon that flips Locked and its sprite. Only Toggle reports the new state to
/// MultiTagger.Lock with LockID and RootGO; SetLocked and SetUnlocked change the local state and
/// the sprite without reporting it.
/// </summary>
public class ToggleLock : MonoBehaviour
{
	public bool Locked = false;
	public Sprite LockImage;
	public Sprite UnlockImage;
	public int LockID;
	public GameObject RootGO;

	/// <summary>
	/// Sets the sprite only; Locked is unchanged.
	/// </summary>
	public void LockedByDefault() {
		Image ImageButton = GetComponent<Image> ();
		ImageButton.sprite = LockImage;
	}

	public void SetLocked() {
		Locked = true;
		Image ImageButton = GetComponent<Image> ();
		ImageButton.sprite = LockImage;
	}

	public void SetUnlocked() {
		Locked = false;
		Image ImageButton = GetComponent<Image> ();
		ImageButton.sprite = UnlockImage;
	}

	public void Toggle()
	{
		Image ImageButton = GetComponent<Image> ();
		if (Locked == false) {
			Locked = true;
			ImageButton.sprite = LockImage;
		} else {
			Locked = false;
			ImageButton.sprite = UnlockImage;
		}

		MultiTagger.Lock (LockID, Locked, RootGO);
	}
}
