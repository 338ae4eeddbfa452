/*
 * Takes screenshots in two steps and can upload them. TakeScreenShot is static and relies on
 * Instance, which Start sets. It hides UIObjects and the collaboration images, saves a no-UI
 * capture to an "ARDI AR" folder under the user's Pictures, and arms Delay. Update counts Delay
 * down; at zero it restores the UI and may take a second, with-UI capture. If Upload is set, it
 * posts the no-UI file and shares the returned address with the collaboration group.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Net;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Web;
using System.Text;
using ICSharpCode.SharpZipLib.Checksum;
using CI.WebCam;
using UnityEngine.UI;

public class SendScreen : MonoBehaviour {

	private static AndroidJavaClass m_ajc = null;
	
	private static AndroidJavaClass AJC {
		get {
			// The Java class is created on first access and reused after that.
			if (m_ajc == null) {
				m_ajc = new AndroidJavaClass("com.simsoft.sshelper.SSHelper");	
			}
			return m_ajc;
		}
	}


	public List<GameObject> UIObjects;

	/// <summary>
	/// NoUI is renamed by TakeScreenShot, and Update later reads that name to find the file to
	/// upload.
	/// </summary>
	private string WithUI = "WithUI.png";
	private string NoUI = "NoUI.png";
	private bool Alternate = false;

	public string UploadLocation = String.Empty;
	public bool Upload = false;

	/// <summary>
	/// Seconds between the no-UI capture and restoring the UI, giving the first capture time to be
	/// written before the UI reappears.
	/// </summary>
	public float MaxDelay = 0.2f;

	public bool UploadWithUI = false;

	public static SendScreen Instance;
	public float Delay;

	// Use this for initialization
	void Start ()
	{
		Instance = this;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (Delay>0)
		{
			Delay = Delay-Time.deltaTime;
			// The steps below fire only on the frame Delay crosses zero, so each TakeScreenShot
			// leads to one restore and upload.
			if (Delay<=0)
			{
				foreach (GameObject G in UIObjects)
				{
					G.SetActive(true);
				}

				Alternate = false;


				DateTime D = DateTime.Now;

				// Date fields are not zero-padded, so minute 5 appears as "5" rather than "05".
				WithUI = D.Year + "-" + D.Month + "-" + D.Day + "_" + D.Hour + "-" + D.Minute + "-" + D.Second + ".jpg";

				string UploadPath = null;



				string ScreenShotPath = Path.Combine(Application.persistentDataPath, WithUI);

				Debug.Log("Device Name: " + SystemInfo.deviceName);
				// Replaces the persistent-data path built above with the Pictures folder, joined
				// with backslashes.
				ScreenShotPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + @"\ARDI AR";

				// CreateDirectory does nothing if the folder already exists.
				Directory.CreateDirectory(ScreenShotPath);
				ScreenShotPath = ScreenShotPath + @"\" + WithUI;
					
				UploadPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + @"\ARDI AR";
				

				if (UploadWithUI) ScreenCapture.CaptureScreenshot(ScreenShotPath);
				if (Upload)
				{
					try
					{
						if (string.IsNullOrEmpty(UploadPath))
						{
							UploadPath = Application.persistentDataPath;
						}

						Dictionary<string, string> Files = new Dictionary<string, string>();
						// The uploaded file is the no-UI capture named by TakeScreenShot, in the
						// same Pictures folder.
						Files.Add("upload", UploadPath + "/" + NoUI);

						// The upload runs synchronously, so the frame waits for the server; a
						// missing file throws here and is caught below.
						string Response = UploadFilesToRemoteUrl(UploadLocation, Files, null);

						// An empty reply means the upload failed, and nothing is shared.
						if (Response != String.Empty)
						{
							Debug.Log("Sending to " + Response);
							CollabConnection.Instance.SendTextMessageToGroup("SHARE^URL^http://" + Response);
						}

					} catch (Exception ex) 
					{
						Debug.LogError("Error Sending screenshot: " + ex.Message);
					}
				}

					// Enable Shared UI after grabbing screen - for preview
					if (CollabConnection.Instance != null) {
					// Re-enables the collaboration images hidden by TakeScreenShot, so they show
					// again after the capture.
					CollabConnection.Instance.CollabButtonImage.enabled = true;
					CollabConnection.Instance.ScreenShotImage.enabled = true; 
					}
				 
						
			}
		}
		
	}

	/// <summary>
	/// Requires Instance, set in Start; a null UploadPath saves locally without uploading.
	/// </summary>
	public static void TakeScreenShot(string UploadPath = null, bool IncludeUI = false)
	{
		// Work Out No UI Screenshot Name and Session Name
		foreach (GameObject G in Instance.UIObjects)
		{
			G.SetActive(false);
		}


		// These images are hidden along with UIObjects, so they stay out of the no-UI capture.
		if (CollabConnection.Instance != null) {
		CollabConnection.Instance.CollabButtonImage.enabled = false;
		CollabConnection.Instance.ScreenShotImage.enabled = false; 
		}

		Instance.UploadWithUI = IncludeUI;


		// A null path leaves Upload and UploadLocation as set by any earlier call.
		if (UploadPath!=null)
		{
			Instance.UploadLocation = UploadPath;
			Instance.Upload = true;
		}

		DateTime D = DateTime.Now;
		Instance.NoUI = D.Year + "-" + D.Month + "-" + D.Day + "_" + D.Hour + "-" + D.Minute + "-" + D.Second + "_NoUI.jpg";

		string ScreenShotPath = Application.persistentDataPath + "/" + Instance.NoUI;
		ScreenShotPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + "/ARDI AR";
		
		Directory.CreateDirectory(ScreenShotPath);
		ScreenShotPath = ScreenShotPath + "/" + Instance.NoUI;
			
		Debug.Log("Saving files to: " + ScreenShotPath);
		
		ScreenCapture.CaptureScreenshot(ScreenShotPath);
		// Arming Delay hands the rest of the work to Update.
		Instance.Delay = Instance.MaxDelay;
	}
	
	public static string UploadFilesToRemoteUrl(string url, Dictionary<string, string> files,  Dictionary<string, string> formFields = null)
	{
		// The boundary is built from the current tick count in hex, so it is unlikely to appear
		// inside the file data.
		string formDataBoundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");
		
		// The scheme is prepended here, so url must not already include one.
		HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + url);
		
		request.ContentType = "multipart/form-data; boundary=" + formDataBoundary;
		request.Method = "POST";
		request.KeepAlive = true;
		
		Stream memStream = new System.IO.MemoryStream();
		
		// Every file part opens with a CRLF, "--" and the boundary; the end marker adds a trailing
		// "--" to close the body.
		byte[] boundarybytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + formDataBoundary + "\r\n");
		byte[] endBoundaryBytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + formDataBoundary + "--");
		
		
		string formDataTemplate = "\r\n--" + formDataBoundary +
			"\r\nContent-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}";
		
		
		if (formFields != null)
		{
			foreach (string key in formFields.Keys)
			{
				string formItem = string.Format(formDataTemplate, key, formFields[key]);
				byte[] formItemBytes = System.Text.Encoding.UTF8.GetBytes(formItem);
				memStream.Write(formItemBytes, 0, formItemBytes.Length);
			}
		}
		
		// Prepare File Headers
		
		string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n" +
			"Content-Type: image/jpeg\r\n\r\n";
		
		// Each part takes its field name from the key and reports the full local path as the
		// filename, always with an image/jpeg type.
		foreach (KeyValuePair<string, string> uploadedFile in files)
		{
			memStream.Write(boundarybytes, 0, boundarybytes.Length);
			
			
			string header = string.Format(headerTemplate, uploadedFile.Key, uploadedFile.Value);
			byte[] headerbytes = System.Text.Encoding.UTF8.GetBytes(header);
			memStream.Write(headerbytes, 0, headerbytes.Length);
			
			using (FileStream fileStream = new FileStream(uploadedFile.Value, FileMode.Open, FileAccess.Read))
			{
				byte[] buffer = new byte[1024];
				int bytesRead;
				while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
				{
					memStream.Write(buffer, 0, bytesRead);
				}
			}
		}
		
		memStream.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);
		// The whole body is built in memory first, so its length is known and set before the
		// request stream is opened.
		request.ContentLength = memStream.Length;
		
		using (Stream requestStream = request.GetRequestStream())
		{
			// Rewinds the memory stream before copying it out, since writing left the position at
			// the end.
			memStream.Position = 0;
			byte[] tempBuffer = new byte[memStream.Length];
			memStream.Read(tempBuffer, 0, tempBuffer.Length);
			memStream.Close();
			requestStream.Write(tempBuffer, 0, tempBuffer.Length);
			requestStream.Close();
		}
		
		
		
		try
		{
			using (WebResponse response = request.GetResponse())
			{
				Stream responseStream = response.GetResponseStream();
				StreamReader sr = new StreamReader(responseStream);
				
				string ARDIIP =CollabConnection.Instance.ARDIServer;
				// Keeps only the part before the first slash, so "host/share" becomes "host", and
				// the server's reply is appended to it.
				int Slash = ARDIIP.IndexOf('/');
				if (Slash > -1)
				{
					ARDIIP = ARDIIP.Substring(0, Slash);
				}
				
				string RealURL = ARDIIP + sr.ReadToEnd();
				
				Debug.Log("Response Stream: " + RealURL);
				
				return RealURL;
			}
		} 
		catch (Exception ex)
		{
			// Failures here are logged and the method returns an empty string; exceptions from
			// building the request propagate to the caller.
			Debug.LogError("Unable to upload to server: " + ex.Message + " / " + ex.StackTrace);
		}
		
		return String.Empty;
	}
}
