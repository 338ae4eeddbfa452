using System;
using UnityEngine;
using System.Collections.Generic;

public class MilestoneCameras : MonoBehaviour 
{
	public static MilestoneCameras MilestoneCore = null;

	public XProtectServer Server;
    public string ServerURL = string.Empty;
	public string Username=string.Empty;
	public string Password=string.Empty;

	public List<string> Cameras = new List<string>();

	// Use this for initialization
	void Start () 
	{
		Server = new XProtectServer ();
		// ServerURL is expected without a scheme.
		Server.ServerURL = "http://" + ServerURL;
		Server.Username = Username;
		Server.Password = Password;
		Server.GetDevices ();
		foreach (XProtectCamera Camera in Server.Cameras)
			Cameras.Add (Camera.Name);
		Cameras.Sort ();
		// This is set only after GetDevices has returned and the sorted name list is filled.
		MilestoneCore = this;
	}
}
