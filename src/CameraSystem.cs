/*
 * Connects to a camera host chosen by a connection string and exposes that host's camera names and
 * feeds. Start stores this component in the static instance and calls Connect with ConnectString.
 * Connect splits the string on ';', uses the first field to pick a Milestone or local service, and
 * passes the whole split array to that service. Once a host has accepted the connection, Update
 * waits for the host to report it is connected and then copies its camera list into Cameras.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CameraSystem : MonoBehaviour {
	public static CameraSystem instance=null;
	private bool m_Connected=false;
	public enum CamFeedType { texturesequence, videostream, monobehaviour }
	public string ConnectString;
	private CameraHost Host=null;
	public bool Connected {
		get {
			return m_Connected;
		}
	}
	public List<string> Cameras=new List<string>();
	private bool WaitingForConnection=false;

	public bool Connect(string ConnectionString) {
		string [] spl=ConnectionString.Split(';');
		if (spl[0]=="milestonexp") {
			MilestoneCameraService ms=new MilestoneCameraService();
			// Create a Milestone host and connect this
			if (ms.Connect(spl,this.gameObject)) {
				m_Connected=true;
				Host=ms;
				WaitingForConnection=true;
			}
		}
		if (spl[0]=="local") {
			LocalCameraService ms=new LocalCameraService();
			// Create a local host and connect this
			if (ms.Connect(spl,this.gameObject)) {
				m_Connected=true;
				Host=ms;
				WaitingForConnection=true;
			}
		}

		return false;
	}
	// Use this for initialization
	void Start () {
		instance=this;
		Connect (ConnectString);
	}
	
	// Update is called once per frame
	void Update () {
		// WaitingForConnection is only set after a host is stored, so Host is non-null here; the
		// list is copied once and the flag then stops further copies.
		if (WaitingForConnection && Host.IsConnected()) {
			Cameras.Clear();
			foreach (string s in Host.GetCameraList()) {
				Cameras.Add(s);
			}
			WaitingForConnection=false;
		}
	}

	/// <summary>
	/// Returns null when there is no host yet or the host has no camera by that name.
	/// </summary>
	public CameraFeed GetFeed(string s) {
		if (Host==null) {
			return null;
		}
		NetworkCamera Nc=Host.GetCamera(s);
		if (Nc==null) {
			return null;
		}
		return Nc.GetFeed();
	}
}
