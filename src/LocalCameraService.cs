/*
 * Serves the JPEG files in a local folder as a camera feed. Connect adds a LocalImageFeed
 * component to a host object and configures it from the parameters. Each LocalFeedWrapper
 * registers with that component's static instance while it plays. LocalImageFeed reads and sorts
 * the file names in its Start, then at no more than FPS frames a second reads the next file and
 * pushes the bytes to every registered wrapper, looping back to the start of the list. These feeds
 * cannot seek in time, and FrameAt always returns false.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public class LocalCameraService : CameraHost
{
    LocalImageFeed MC;

	public LocalCameraService()
    {
    }

	/// <summary>
	/// Parameters[1] is the folder and Parameters[2] the frame rate, and index 0 is not read here.
	/// Fewer than three entries throws, and so does a rate that is not an integer.
	/// </summary>
	public bool Connect(string [] Parameters,GameObject Host)
    {
        MC = Host.AddComponent<LocalImageFeed>();
		MC.Folder = Parameters [1];
		MC.FPS = int.Parse (Parameters [2]);
		return true;
    }


    /// <summary>
    /// The name is ignored, so every camera shows the same folder.
    /// </summary>
    public NetworkCamera GetCamera(String S)
    {
        return new LocalCameraWrapper();
    }

    public string[] GetCameraList()
    {
        string[] Os = new string[1];
		Os [0] = "Couldn't Help It";
		return Os;
    }

    bool CameraHost.IsConnected()
    {
        return true;
    }
}


class LocalCameraWrapper : NetworkCamera
{

    public LocalCameraWrapper()
    {

    }

    public CameraFeed GetFeed()
    {
        return new LocalFeedWrapper();
    }
}

public class LocalFeedWrapper : CameraFeed
{
	bool Playback;
    public LocalFeedWrapper()
    {

    }

    public void Update(byte[] NextTexture)
    {
        FrameCallback(NextTexture);
    }

    public override void Close()
    {
        
    }

    public override string GetStatus()
    {
        return string.Empty;
    }

    public override bool IsPlaying()
    {
        return Playback;
    }

	public override CameraSystem.CamFeedType GetFeedType()
	{
		return CameraSystem.CamFeedType.texturesequence;
	}

    public override string GetFeedURL()
    {
        return null;
    }

	/// <summary>
	/// This needs LocalImageFeed.instance, which is assigned in that component's Start. A null Upd
	/// keeps the callback that was set earlier.
	/// </summary>
	public override bool Start (FeedUpdate Upd = null)
	{
		if (Upd != null)
			FrameCallback = Upd;
		LocalImageFeed.instance.Register (this);
		Playback = true;
		return true;
	}

	public override bool Stop ()
	{
		LocalImageFeed.instance.Unregister (this);
		Playback = false;
		return true;
	}

    public override bool FrameAt(DateTime DT, HistoryFeedUpdate Upd)
    {
        return false;
    }
}

public class LocalImageFeed : MonoBehaviour
{
	public static LocalImageFeed instance;

	public string Folder=string.Empty;

	List<string> FileList = new List<string> ();
	int FileIndex;
	public int FPS = 2;
	float LastUpdate;

	List<LocalFeedWrapper> Feeders = new List<LocalFeedWrapper> ();

	public LocalImageFeed()
	{
		Debug.Log ("CREATED LOCAL IMAGE FEED");
	}

	void Start ()
	{
		instance = this;
		string [] jpgs = Directory.GetFiles (Folder, "*.jpg");
		foreach (string s in jpgs)
		{
			FileList.Add (s);
		}
		FileList.Sort ();
	}

	public void Register(LocalFeedWrapper LFW)
	{
		Feeders.Add (LFW);
	}

	public void Unregister(LocalFeedWrapper LFW)
	{
		Feeders.Remove (LFW);
	}

	void Update ()
	{
		// The minimum interval is 1/FPS, so FPS 2 gives 0.5 s. Because the check runs once per
		// frame, the real rate can only be equal to or lower than FPS.
		if (Feeders.Count > 0 && FileList.Count > 0 && (Time.time - LastUpdate) > (1.0f / FPS))
		{
			// The index is incremented before the read, so the first file read is at index 1, or
			// at index 0 when the folder holds only one file.
			FileIndex++;
			if (FileIndex >= FileList.Count)
				FileIndex = 0;

			// The same byte array is handed to every registered feeder.
			byte [] Bytes = File.ReadAllBytes (FileList [FileIndex]);

			foreach (LocalFeedWrapper LFW in Feeders)
			{
				LFW.Update (Bytes);
			}
				
			LastUpdate = Time.time;
		}
	}
}
