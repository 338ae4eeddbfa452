/*
 * Shows the live feed of the camera at index ID in Master.Server.Cameras as the main texture of
 * this object's material. Update opens a session once that list is long enough and reopens it when
 * ID changes. It also decodes the newest frame that NewFrameAvailable stored.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Net.Sockets;

public class MilestoneCameraTexture : MonoBehaviour {

	public int ID = 3;

	public MilestoneCameras Master;

	public XProtectCamSession Session;
	public TextMesh NameText;

	public MilestoneCameraTexture() {
	}

	// Use this for initialization
	void Start () {
	}

	/// <summary>
	/// Runs on the session's reader thread and only keeps the newest bytes. Frames arriving between
	/// two Updates overwrite each other, so only the last one is decoded.
	/// </summary>
	void NewFrameAvailable(XProtectCamSession.FrameData FD) {
		IncomingImage = FD.ImageData;
		ImageChanged = true;
	}

	Byte[] IncomingImage;
	bool ImageChanged;
	int LastID;
	Texture2D MTex;

	void OnDestroy() {
		if (Session != null) {
			Session.StopLive ();
			Session.Close ();
		}
	}

	// Update is called once per frame
	void Update () {

		if (Session == null) {
			if (Master.Server.Cameras.Count > ID) {
				Session = Master.Server.Cameras [ID].StartSession ();

				if (Session != null) {
					// The 4x4 size is only a starting size, because LoadImage resizes the texture
					// to the decoded image.
					MTex = new Texture2D (4, 4);
					MeshRenderer MR = gameObject.GetComponent<MeshRenderer> ();
					MR.material.SetTexture ("_MainTex", MTex);

					// Send the camera straight to live player
					Session.SetCallback (NewFrameAvailable);
					Session.StartLive ();

					// Set the Camera's Name
					if (NameText != null)
						NameText.text = Session.Cam.Name;
				}
				// Recorded even when StartSession returned null; Session stays null, so the next
				// Update tries again.
				LastID = ID;
			}
		} else {
			if (LastID != ID && Master.Server.Cameras.Count > ID) {
				// Stop the old LivePlayer
				if (Session != null) {
					Session.StopLive ();
					Session.Close ();
					Session = null;
				}

				Session = Master.Server.Cameras [ID].StartSession ();

				if (Session != null) {
					MTex = new Texture2D (4, 4);
					MeshRenderer MR = gameObject.GetComponent<MeshRenderer> ();
					MR.material.SetTexture ("_MainTex", MTex);

					// Send the camera straight to live player
					Session.SetCallback (NewFrameAvailable);
					Session.StartLive ();

					// Set the Camera's Name
					if (NameText != null)
						NameText.text = Session.Cam.Name;
				}
				LastID = ID;
			}
			if (ImageChanged) {
				MTex.LoadImage (IncomingImage);
				ImageChanged = false;
			}
		}
	}
}
