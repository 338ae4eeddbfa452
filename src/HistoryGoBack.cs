/*
 * Forwards a GoBack call to the static MultiTagger.Back.
 */
using UnityEngine;

public class HistoryGoBack : MonoBehaviour {

	public void GoBack()
	{
		MultiTagger.Back();
	}
}
