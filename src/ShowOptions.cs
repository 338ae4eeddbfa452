/*
 * Shows or hides the option list on each call, flipping its current active state.
 */
using UnityEngine;

public class ShowOptions : MonoBehaviour
{
	public GameObject OptionList;

	public void ShowOptionList()
	{
		if (OptionList.activeSelf) {
			OptionList.SetActive (false);
		} else {
			OptionList.SetActive (true);
		}
	}
}
