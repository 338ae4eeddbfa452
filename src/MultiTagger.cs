/*
 * Tracks a fixed set of square-barcode markers through the ARController on the same object, gives
 * each seen marker a copy of Target under OriginPoint, and keeps that copy for LingerTiming
 * seconds after its marker is lost. Scans can also be simulated without a camera: a fake marker
 * built from a marker number or an ARDIID string is created, pushed onto a shared scan history and
 * locked. A seen marker that is locked is drawn at Target's pose instead of its tracked pose. The
 * static Locks, history and linger tables are read and changed by both the static API and Update.
 * Start must run before the static calls, which go through the instance it stores.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiTagger : MonoBehaviour
{
    /// <summary>
    /// Used both as the printed pattern width given to each ARMarker and as the uniform scale of
    /// each spawned instance.
    /// </summary>
    public float MarkerScale = 0.08f;
	/// <summary>
	/// Number of barcode IDs tracked; markers 0 to Range-1 are created once in Update, and
	/// Instances has this many slots indexed by barcode ID.
	/// </summary>
	public int Range = 10;
	public GameObject SiteRoot;
	public GameObject OriginPoint;
	public GameObject Target;
	/// <summary>
	/// Seconds an instance stays after its marker is lost before it is destroyed.
	/// </summary>
	public float LingerTiming;
	public int DebuggingTag = 9;
	public ToggleSet Toggles;
	public UITransition ConnectionUI;
	public GameObject CameraLoadingUI;
	public GameObject LockButton;
	private ToggleLock TL;
	private bool m_showcameraui;
    private bool Initialised;

    private ARController AR;
	private bool Initialising;
	/// <summary>
	/// Set to this in Start, like Instance; the static scan and lock methods dereference it, so
	/// they fail before Start has run.
	/// </summary>
	private static MultiTagger MTag;

	private bool MarkerSetChanged;
	private bool VideoLive;

    private List<ARMarker> ActiveMarkers;

	/// <summary>
	/// Scan trail used by Back; each entry holds a marker number or, when that is 0, an ARDIID.
	/// </summary>
	private static List<HistoryItem> ScanHistory = new List<HistoryItem>();
	private class HistoryItem
	{
		public int ARDIID;
		public int MarkerID;
	}

	private static List<ARMarker> MarkerList = null;

	/// <summary>
	/// Returns the ARDIID held by the current fake scan, or an empty string when no fake scan
	/// exists.
	/// </summary>
	public static string GetCurrentARDIID()
	{
		string ret = string.Empty;
		if (MTag != null && MTag.FakeMarker != null && MTag.FakeMarker.GetComponent<ARTagInfo>() != null)
		{
			ret = MTag.FakeMarker.GetComponent<ARTagInfo>().ARDIID;
		}
		return ret;

	}

	/// <summary>
	/// Instances is indexed by barcode ID, so this returns the spawned object for that marker, or
	/// null when none is spawned or ID is at or beyond Range.
	/// </summary>
	public static GameObject GetInstance(int ID)
	{
		GameObject ret = null;
		if (ID < Instance.Instances.Length)
		{
			ret = Instance.Instances[ID];
		}
		return ret;
	}

	public static void SetCurrentARDIID(string ARDIID)
	{
		if (MTag != null)
		{
			MTag.FakeScanID(ARDIID);
		}
	}

	private class LockedItem
	{
		public int ARDIID;
		public int MarkerID;
		public GameObject Root;
	}

	/// <summary>
	/// Locked scans; adding a new lock through Lock erases older entries and destroys their roots.
	/// </summary>
	private static List<LockedItem> Locks = new List<LockedItem>();



    private GameObject[] Instances;
    private static string FakeMarkerID = string.Empty;
	private GameObject FakeMarker = null;

    public static MultiTagger Instance;
    /// <summary>
    /// Lost markers waiting to expire: the time each was lost and the instance it left behind, both
    /// keyed by barcode ID.
    /// </summary>
    private static Dictionary<int, float> LingerTimers = new Dictionary<int, float>();
	private static Dictionary<int, GameObject> LingerObjects = new Dictionary<int, GameObject>();
    private static List<int> BadScans = new List<int>();
	// Use this for initialization
	void Start()
	{
		MTag = this;
	
       
        AR = this.GetComponent<ARController>();
        ARController.logCallback = Log;
        Instance = this;
    }

    /// <summary>
    /// Installed as the ARController log callback in Start; any log line only raises
    /// MarkerSetChanged, which Update clears every frame.
    /// </summary>
    public void Log(
	string S)
	{
		if (!MarkerSetChanged)
		{
			MarkerSetChanged = true;
		}
	}

	public static bool IsFake(string id)
	{
		if (FakeMarkerID == id)
		{
			return true;
		}
		return false;
	}


	public static void MaintainLock(int ID, GameObject O)
	{
		foreach (LockedItem l in Locks)
		{
			Locks[0].Root = O;
		}
	}
	/// <summary>
	/// Adds, replaces or removes the lock for MarkerID. Locking a marker that is already locked
	/// just swaps in the new root object; unlocking destroys the root unless that marker is still
	/// visible to the camera.
	/// </summary>
	public static void Lock(int MarkerID,bool IsLocked, GameObject Obj = null)
	{
		string objName = (Obj != null) ? Obj.name : "null";
		if (IsLocked)
		{
			Debug.LogWarning("Locking New Marker ID# " + MarkerID + " / " + IsLocked + " / " + objName );
		}
		else
		{
			Debug.LogWarning("Unlocking New Marker ID# " + MarkerID + " / " + IsLocked + " / " + objName);
		}



		foreach (LockedItem l in Locks)
		{
			if (l.MarkerID == MarkerID && IsLocked)
			{
				l.Root = Obj;
				return;
			}
		}
		if (IsLocked)
		{
			LockedItem New = new LockedItem();
            New.Root = Obj;
            New.MarkerID = MarkerID;
    		// Walks existing locks from the end, destroying each root and dropping its entry, so
    		// the new lock displaces older ones. It stops without adding the new lock if it meets
    		// an entry with the same marker or the same root object.
    		for (int i = Locks.Count - 1; i >= 0; i--)
    		{
                try
                {
                    if (Locks[i].MarkerID == New.MarkerID)
                    {
                        return;
                    }
                    if (Locks[i].Root == New.Root)
                    {
                        return;
                    }
                }
                catch
                {
                }
    			try
    			{
    				Debug.LogError("Erasing Existing Locked Item: " + Locks[i].Root.name);
                    Destroy(Locks[i].Root);
                }
    			catch
    			{

    			}
                try
                {
                    if (LingerTimers.ContainsKey(MarkerID))
                    {
                        LingerTimers.Remove(MarkerID);
                        LingerObjects.Remove(MarkerID);
                    }
                }
                catch
                {
                }
                Locks.RemoveAt(i);
    		}
			Locks.Add(New);
		}
		else
		{
			//Check whether there is actually another copy of this visible in the scene
			bool visible = false;
			for (int i = MarkerList.Count - 1; i >= 0; i--)
			{
				ARMarker m = MarkerList[i];
				if ((m.Visible) && (m.BarcodeID == MarkerID))
				{ 
					visible = true;
                }
			}
            bool found = false;
		    for (int l = Locks.Count - 1; l >= 0; l--)
			{
				if (Locks[l].MarkerID == MarkerID)
				{
					// A marker still seen by the camera keeps its instance, which Update goes on
					// placing; only the lock entry is dropped.
					if (!visible)
					{
						try
						{
							Destroy(Locks[l].Root);
						}
						catch
						{
							Debug.LogError("Exception Erasing Item");
						}
					}
					else
					{
						Debug.LogError("Scan Unlocked: " + Locks[l].Root.name);
					}
                    found = true;
					Locks.RemoveAt(l);
					break;
				}
			} 
            // If MarkerID had no lock, the first locked root is destroyed but its entry stays;
            // Update later removes entries whose root has become null.
            if ((!found) && (Locks.Count > 0))
            {

                try
                {
                    Debug.LogError("Erasing Existing Locked Item: " + Locks[0].Root.name);
                    Destroy(Locks[0].Root);
                }
                catch
                {

                }
            }
		}
	}

	private static bool ContainsLock(int MarkerID)
	{
		foreach (LockedItem l in Locks)
		{
			if (l.MarkerID == MarkerID)
			{
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// True once the trail holds more than one scan or anything is locked, which is when Back has
	/// something to undo.
	/// </summary>
	public static bool HasHistory()
	{
		if (ScanHistory.Count>1)
		{
			return true;
		}
		if (Locks.Count > 0)
		{
			return true;
		}
		return false;
	}

	public static bool Locked(int MarkerID)
	{
		return ContainsLock(MarkerID);
	}

	private void FakeCloseMarker()
	{
		if (FakeMarker != null)
		{
			AR2DCanvas.Unregister(FakeMarker);
			Destroy(FakeMarker);
			FakeMarker = null;
			FakeMarkerID = string.Empty;
		}
	}


	/// <summary>
	/// Steps back one scan by dropping the current entry and re-scanning the one before it. The
	/// re-scan pushes that entry again, so it is removed here first: with history [A, B], B and A
	/// are removed and the fake scan adds A back, leaving [A]. When nothing is left, or there is no
	/// history but locks exist, locks and lingering objects are cleared and the fake marker closed.
	/// </summary>
	public static void Back()
	{
		if (ScanHistory.Count > 0)
		{
			ScanHistory.RemoveAt(ScanHistory.Count-1);
			if (ScanHistory.Count == 0)
			{
				Locks.Clear();
	    		LingerObjects.Clear();
	    		FalseScanClose();
				return;
			}
			HistoryItem Previous = ScanHistory[ScanHistory.Count-1];
			ScanHistory.RemoveAt(ScanHistory.Count - 1);
			if (Previous.MarkerID!=0)
			{
				MTag.FakeScanMarker(Previous.MarkerID);
			}
			else
			{
				MTag.FakeScanID(Previous.ARDIID.ToString());
			}
		}
		else if (Locks.Count>0)
		{
    		Locks.Clear();
    		LingerObjects.Clear();
    		FalseScanClose();
		}
	}
	public void ClearHistory()
	{
		ScanHistory.Clear();
	}

	/// <summary>
	/// Simulates a scan of a printed marker: closes open menus, replaces any previous fake marker
	/// with a new Target copy tagged as fake, records the scan, locks it and sets the lock button
	/// to locked for this ID.
	/// </summary>
	private void FakeScanMarker(int MarkerID)
	{
		Debug.LogError("Scanning Marker: " + MarkerID + " Trace: " + System.Environment.StackTrace);
           
        Toggles.Escape();
		if (FakeMarker != null)
		{
			AR2DCanvas.Unregister(FakeMarker);
			Destroy(FakeMarker);
			FakeMarker = null;
		}
		HistoryItem ii = new HistoryItem();
		ii.MarkerID = MarkerID;
		ScanHistory.Add(ii);

        FakeMarkerID = MarkerID.ToString();
		FakeMarker = Instantiate(Target);
		ARTagInfo Info = FakeMarker.AddComponent<ARTagInfo>();
		Info.MarkerID = MarkerID;
        Info.Fake = true;
        Lock(MarkerID, true, FakeMarker);
		FakeMarker.transform.SetParent(OriginPoint.transform);
		FakeMarker.SetActive(true);
		if (TL == null)
		{
			TL = LockButton.GetComponent<ToggleLock>();
		}
		TL.SetLocked();
		TL.LockID = MarkerID;
    }

	private void FakeScanID(string ARDIID)
	{
		// The history, the lock and the card's request take the ID as a number, so an ID that is
		// no number leaves the current scan as it is.
		int ID;
		if (!int.TryParse(ARDIID, out ID))
		{
			return;
		}
		Toggles.Escape();
		if (FakeMarker != null)
		{
			AR2DCanvas.Unregister(FakeMarker);
			Destroy(FakeMarker);
			FakeMarker = null;
		}
		try
		{
			HistoryItem h = new HistoryItem();
			h.ARDIID = int.Parse(ARDIID);
			ScanHistory.Add(h);
		}
		catch
		{
			//Not a valid int ARDIID
		}

		FakeMarkerID = ARDIID;
		FakeMarker = Instantiate(Target);
		ARTagInfo Info = FakeMarker.AddComponent<ARTagInfo>();
		Info.ARDIID = ARDIID;
		Info.Fake = true;
		Lock(int.Parse(ARDIID),true, FakeMarker);
		FakeMarker.SetActive(true);
		FakeMarkerID = ARDIID;
		FakeMarker.transform.SetParent(OriginPoint.transform);
		// A ToggleLock inside the Target copy, if it has one, is given the same ID as the main
		// lock button.
		ToggleLock L = FakeMarker.GetComponentInChildren<ToggleLock>();
		if (L != null)
		{
			try
			{
				L.LockID = int.Parse(ARDIID);
			}
			catch
			{
			}
		}
		if (TL == null)
		{
			TL = LockButton.GetComponent<ToggleLock>();
		}
		TL.SetLocked();
		TL.LockID = int.Parse(ARDIID);
	}

	/// <summary>
	/// Only the first entry with this barcode decides; MarkerList holds one marker per ID, so this
	/// reports whether that marker is tracked now.
	/// </summary>
	public bool IsMarkerVisible(int Marker)
    {
		for (int i = MarkerList.Count - 1; i >= 0; i--)
		{
			ARMarker m = MarkerList[i];
			if (m.BarcodeID==Marker)
			{
				if (m.Visible)
				{ 
					return true;
                }
				return false;
            }
		}
		return false;

	}
	/// <summary>
	/// MarkerList was filled in barcode order 0 to Range-1, so the list index is the marker ID;
	/// returns null for IDs at or beyond Range.
	/// </summary>
	public static ARMarker GetMarker(int MarkerID)
    {
		ARMarker ret = null;
		if (MarkerID<MarkerList.Count)
        {
			ret = MarkerList[MarkerID];
        }
		return ret;
    }

	public static void FalseScanMarker(int ID)
	{
		MTag.FakeScanMarker(ID);
	}
	public static void FalseScanID(string ARDIID)
	{
		MTag.FakeScanID(ARDIID);
	}

	public static void FalseScanClose()
	{
		MTag.FakeCloseMarker();
	}

	/// <summary>
	/// Marks an ID so that the next time its marker is lost, Update destroys its instance at once
	/// instead of letting it linger; the mark is then cleared.
	/// </summary>
	public static void BadScan(int id)
    {
        if (!BadScans.Contains(id))
        {
            BadScans.Add(id);
        }
    }

    /// <summary>
    /// Hands back a lingering instance and takes it out of both linger tables; returns null if the
    /// ID is not lingering.
    /// </summary>
    public static GameObject IsLingering(int id)
    {
        if (LingerTimers.ContainsKey(id))
        {
            LingerTimers.Remove(id);
			GameObject ret = LingerObjects[id];
			LingerObjects.Remove(id);
			return ret;
            
        }
        return null;
    }

    // Update is called once per frame
    void Update()
    {

        if (Input.GetKeyDown(KeyCode.Escape)) // if back button is pressed, close current menu screen, if on main menu, quit game
        {
            // Back button order: close an open menu; else destroy the fake marker; else unlock the
            // most recent lock; only when none of these applied does the application quit.
            bool found = Toggles.Escape();
            if (!found)
            {
                if (FakeMarker!=null)
                {
                    AR2DCanvas.Unregister(FakeMarker);
                    Destroy(FakeMarker);
                    FakeMarker = null;
                    found = true;
                }
                if (!found)
                {
                    if (Locks.Count>0)
                    {
						Lock(Locks[Locks.Count-1].MarkerID, false, null);
						found = true;
                    }
					if (!found)
                    {
                        Application.Quit();
                    }
                }
            }
        }

   
        // Until the camera runs, the loading screen is shown once, unless the connection screen is
        // open; when the camera starts, its animator is told the camera is ready, but only if it
        // had been shown.
        if (!VideoLive)
		{
			if (AR.IsRunning)
			{
				VideoLive = true;
				if (m_showcameraui)
				{
					CameraLoadingUI.GetComponent<Animator>().SetBool("CameraReady", true);
				}
			}
			else if (!ConnectionUI.IsOpen)
			{
				if (!m_showcameraui)
				{
					CameraLoadingUI.SetActive(true);
					m_showcameraui = true;
				}
			}
        }
		// Markers are set up on the first frame, one ARMarker per barcode ID in order, so a
		// marker's BarcodeID equals its index in MarkerList and in Instances.
		if (!Initialised)
		{
			Initialised = true;
			ActiveMarkers = new List<ARMarker>();
			MarkerList = new List<ARMarker>();
            Instances = new GameObject[Range];
            for (int i = 0; i < Range; i++)
			{
				ARMarker m = this.gameObject.AddComponent<ARMarker>();
				m.Tag = "Target " + i;
				m.MarkerType = MarkerType.SquareBarcode;
				m.BarcodeID = i;
				
				m.PatternWidth = MarkerScale;

				m.Filtered = true;
				m.FilterSampleRate = 0.2f;
				m.Load();
				MarkerList.Add(m);
			}
			Debug.Log("Now Scanning " + MarkerList.Count + " Markers!");
		}

		if (MarkerList == null)
		{
			return;
		}
        bool AnyVisible = false;
		// A seen marker gets its instance on first sight and is posed each frame; a lost one
		// lingers, is destroyed at once if marked bad, or keeps its instance while locked.
		for (int i = MarkerList.Count - 1; i >= 0; i--)
		{
			ARMarker m = MarkerList[i];
			if (m.Visible)
			{
                AnyVisible = true;
				Matrix4x4 mat = m.TransformationMatrix;

				Vector3 position = ARUtilityFunctions.PositionFromMatrix(mat);
				Quaternion rotation = ARUtilityFunctions.QuaternionFromMatrix(mat);

				GameObject O = Instances[m.BarcodeID];

					//Found Unknown Item
				if (O == null)
				{
                    Debug.Log("Found Marker " + m.BarcodeID);
                    O = Instantiate(Target);
                    O.name = "Marker " + m.BarcodeID;
                    O.transform.SetParent(OriginPoint.transform);
                    O.transform.localScale = new Vector3(MarkerScale, MarkerScale, MarkerScale);
					O.layer = 9;

                    O.SetActive(true);
					ARTagInfo Info = O.AddComponent<ARTagInfo>();
					Info.MarkerID = m.BarcodeID;
                    Instances[m.BarcodeID] = O;
					// A newly seen physical marker starts a fresh history holding only itself and
					// sets the lock button to unlocked.
					ClearHistory();
					HistoryItem ii = new HistoryItem();
					ii.MarkerID = m.BarcodeID;
                    ScanHistory.Add(ii);
                    if (TL == null)
					{
						TL = LockButton.GetComponent<ToggleLock>();
					}
					TL.SetUnlocked();
				}

                // Locked markers ignore the tracked pose and are placed at Target's pose instead.
                if (!ContainsLock(m.BarcodeID))
				{ 
					O.transform.position = position;
					O.transform.rotation = rotation;
				}
				else
				{
					O.transform.position = Target.transform.position;
					O.transform.rotation = Target.transform.rotation;
                }
				O.SetActive(true);

				// Seeing the marker again cancels its linger timer.
				if (LingerTimers.ContainsKey(m.BarcodeID))
				{
					LingerTimers.Remove(m.BarcodeID);
				}
			}
			else
			{
				int id = m.BarcodeID;
				if (Instances[id] != null)
				{
					if (!ContainsLock(m.BarcodeID))
					{ 
						float StartTime = Time.time;
						if (!LingerTimers.ContainsKey(m.BarcodeID))
						{
							try
							{
								Debug.Log("Lost Sight of Marker " + m.BarcodeID);
								bool Bad = BadScans.Contains(m.BarcodeID);
								if (!Bad)
                                { 
									LingerTimers.Add(m.BarcodeID, StartTime);
									LingerObjects.Add(m.BarcodeID, Instances[id]);
								}
								else
								{
									Destroy(Instances[id]);
									Instances[id] = null;
									BadScans.Remove(m.BarcodeID);
                                }
                            }
							catch
							{

							}
						}
						else
                        {
							StartTime = LingerTimers[m.BarcodeID];
							if ((Time.time - StartTime) > (LingerTiming+2))
							{
								LingerTimers[m.BarcodeID] = StartTime;

                            }
                        }
						// Expiry is measured from the time the marker was first lost: with
						// LingerTiming 3 and a loss at 10 s, the instance is destroyed on the
						// first frame after 13 s. On the frame of loss StartTime is the current
						// time, so the difference is 0 and nothing expires unless LingerTiming is
						// negative.
						if ((Time.time - StartTime) > LingerTiming)
						{
							Debug.Log("Linger Time Expired For " + m.BarcodeID);
							LingerTimers.Remove(m.BarcodeID);
							LingerObjects.Remove(m.BarcodeID);
							Destroy(Instances[id]);
							Instances[id] = null;
						}
                    }
                    else
                    {
                        if (LingerTimers.ContainsKey(m.BarcodeID))
                        {
                            LingerTimers.Remove(m.BarcodeID);
							LingerObjects.Remove(m.BarcodeID);
						}
                    }
				}
			}
		}

		// Drop locks whose root object has been destroyed, such as by Lock or Back.
		for (int i = Locks.Count - 1; i >= 0; i--)
		{
			if (Locks[i].Root == null)
			{
				Locks.RemoveAt(i);
			}
		}
		if (TL == null)
		{
			TL = LockButton.GetComponent<ToggleLock>();
		}
		MarkerSetChanged = false;
        // The lock button is hidden when nothing is tracked, locked or lingering; otherwise its
        // locked state follows whether any lock exists.
        if ((!AnyVisible) && (Locks.Count==0) && (LingerTimers.Count==0))
        {
            LockButton.SetActive(false);
        }
        else
        {
			if (Locks.Count > 0)
			{
				if (!TL.Locked)
				{
                    TL.SetLocked();
                }
			}
			else
            {
				if (TL.Locked)
				{
					TL.SetUnlocked();
				}
			}
        }
	}
}
