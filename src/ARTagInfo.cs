/*
 * Component holding per-marker data: an identifier string, marker number and flag.
 */
using UnityEngine;

public class ARTagInfo : MonoBehaviour {

    public string ARDIID = string.Empty;
    public int MarkerID = 0;
    public bool Fake = false;
	
}
