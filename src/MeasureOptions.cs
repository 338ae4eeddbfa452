/*
 * Holds Property and Asset indices, both zero by default.
 */
using UnityEngine;

public class MeasureOptions : MonoBehaviour {

	public int Property = 0;
	public int Asset = 0;

	public void PinProperty()
	{

	}

	public void DisplayProperty()
	{
		
	}
}
