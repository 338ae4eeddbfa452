using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Lock button for a 2D element. Toggle flips Locked, swaps the sprite and tints the parent's image
/// pink when locked or pale cyan when unlocked. It then tells the element to toggle its own loading
/// lock. LockedByDefault changes only the look, not Locked.
/// </summary>
public class ToggleLoadingLock : MonoBehaviour
{
	public bool Locked = false;
	public Sprite LockImage;
	public Sprite UnlockImage;
	public AR2DElement element;
	
	/// <summary>
	/// Changes only the visuals; Locked keeps its value, so the next Toggle still sets it to true.
	/// </summary>
	public void LockedByDefault() {
		Image ImageButton = gameObject.GetComponent<Image> ();
		ImageButton.sprite = LockImage;
		Image bImageButton = gameObject.transform.parent.gameObject.GetComponent<Image> ();
		bImageButton.color = new Color (1f, 0.9f, 0.9f, 0.44f);
	}
	
	public void Toggle()
	{
		Image ImageButton = gameObject.GetComponent<Image> ();
		if (!Locked) {
			Locked = true;
			ImageButton.sprite = LockImage;
			Image bImageButton = gameObject.transform.parent.gameObject.GetComponent<Image> ();
			bImageButton.color = new Color (1f, 0.9f, 0.9f, 0.44f);
		} else {
			Locked = false;
			ImageButton.sprite = UnlockImage;
			Image bImageButton = gameObject.transform.parent.gameObject.GetComponent<Image> ();
			bImageButton.color = new Color (0.9f, 1f, 1f, 0.44f);
		}
		// The element toggles its own state, so Locked and the element stay in step only as long
		// as every change goes through this method.
		element.ToggleLoadingLock ();
	}
}
