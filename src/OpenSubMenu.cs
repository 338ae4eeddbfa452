/*
 * Instantiates SubMenuPrefab under InfoParent, resets its local position, rotation and scale so it
 * sits at the parent's origin, then activates it.
 */
using UnityEngine;

public class OpenSubMenu : MonoBehaviour {
	
	public GameObject SubMenuPrefab;
	public GameObject InfoParent;
	
	
	public void OpenMenu()
	{
		Debug.Log("Attempting To Open Sub Menu!");
		
		GameObject M = GameObject.Instantiate(SubMenuPrefab);
		M.transform.SetParent(InfoParent.transform);
		M.transform.localPosition = Vector3.zero;
		M.transform.localRotation = Quaternion.identity;
		M.transform.localScale = new Vector3(1,1,1);
		
		M.SetActive(true);
	}
	
}
