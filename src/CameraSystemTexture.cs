/*
 * Draws a CameraFeed onto a MeshRenderer's material or, if there is none, onto a UI RawImage. The
 * first Update creates a texture, binds it to whichever component exists and starts the feed with
 * NewFrameAvailable as the callback. That callback only stores bytes and sets a flag. Update then
 * decodes the bytes and fades the material from black to full colour over one second after the
 * first frame. It also unloads unused assets from time to time. With MaintainAspectRatio on a
 * RawImage, it insets the rect to match the image's proportions inside the canvas. OnDestroy stops
 * and then closes the feed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CameraSystemTexture : MonoBehaviour
{
    public CameraFeed Feed;

    public TextMesh NameText;
	public bool MaintainAspectRatio;

	byte[] IncomingImage;
	bool ImageChanged;
	bool FeedRunning;


    int LastID;
	int FrameCount;

	Vector2 InitialAR = Vector2.zero;

	bool HistoricalFeed;
	bool WasHistoricalFeed;
	bool DataIncoming;

	MeshRenderer MR;
	UnityEngine.UI.RawImage RI;

	Texture2D MTex;

	public RectTransform Rect;
	Rect TestRect;

	/// <summary>
	/// -1 means no frame has arrived yet, a positive value is the time the fade began, and -2 means
	/// the fade is done, so the fade runs only once.
	/// </summary>
	float FadingIn = -1;

    public bool Playing { get { return DataIncoming; } }
    
	// Use this for initialization
	void Start ()
    {
		// Finds the parent Canvas's RectTransform, which the aspect-ratio code uses as its
		// reference size. A failure is logged and not rethrown, so Rect keeps whatever was
		// assigned in the inspector.
		try
		{
			Rect = GetComponentInParent<Canvas> ().GetComponent<RectTransform> ();
			TestRect = RectTransformUtility.PixelAdjustRect (GetComponent<RectTransform> (), Rect.GetComponent<Canvas> ());
		}
		catch
		{
			Debug.LogError ("CameraTextureSystem failed to adjust Canvas or RectTransform");
		}
	}

	void NewFrameAvailable(byte [] FD)
	{
		IncomingImage = FD;
		ImageChanged = true;
	}

    private void OnDestroy()
    {
		if (Feed != null)
		{
			Feed.Stop ();
			Feed.Close ();
		}
    }

    // Update is called once per frame
    void Update ()
    {
        
		if (FeedRunning)
		{
			HistoricalFeed = false;
			if (WasHistoricalFeed && !HistoricalFeed)
				Feed.Start (NewFrameAvailable);
			WasHistoricalFeed = HistoricalFeed;
		}

		if (FadingIn > 0)
		{
			// T is the number of seconds since the first frame, used as the tint. For example, 0.5
			// s after the first frame the colour is (0.5, 0.5, 0.5), so the texture shows at half
			// brightness.
			float T = Time.time - FadingIn;
			if (T > 1.0f)
			{
				T = 1.0f;
				FadingIn = -2;
			}

			if(MR!=null)
				MR.material.color = new Color (T, T, T, 1);
			else
				RI.material.color = new Color (T, T, T, 1);
		}

        if (!FeedRunning)
        {
            MTex = new Texture2D(4, 4);
            MR = gameObject.GetComponent<MeshRenderer>();
            if (MR == null)
            {
                RI = gameObject.GetComponent<UnityEngine.UI.RawImage>();
                // The RawImage path starts the feed and returns early, so it skips the black
                // starting colour and the Feed.Start call below.
                if (RI != null)
                {
                    RI.texture = MTex;
                    FeedRunning = true;
                    Debug.Log("Raw Image Size = " + RI.mainTexture.width + " x " + RI.mainTexture.height);
                    HistoricalFeed = false;
                    Feed.Start(NewFrameAvailable);
                    return;
                }
            }
            else
            {
                MR.material.SetTexture("_MainTex", MTex);
            }

            if (MR != null)
                MR.material.color = new Color(0, 0, 0, 1);
            else
                RI.material.color = new Color(0, 0, 0, 1);

            // When no feed is assigned, FeedRunning stays false, so this block runs again on every
            // frame and creates a new texture each time.
            if (Feed != null)
            {
                Feed.Start(NewFrameAvailable);
                FeedRunning = true;
            }
        }
        else
        {
            if (ImageChanged == true)
            {
                DataIncoming = true;
                MTex.LoadImage(IncomingImage);

                FrameCount++;
                // The counter must pass 30, so Resources.UnloadUnusedAssets runs once every 31
                // decoded frames, and then the counter resets.
                if (FrameCount > 30)
                {
                    Resources.UnloadUnusedAssets();
                    FrameCount = 0;
                }

                if(FadingIn==-1)
                    FadingIn = Time.time;

                ImageChanged = false;
            }
        }

		if (MaintainAspectRatio && MTex != null && RI != null)
		{
			// Lets calculate the ACTUAL aspect ratio . . .
			float ImageAspect = ((float)MTex.height) / MTex.width;
			// ChangeY is the height the image would need at the canvas width. For example, a
			// 640x480 image has an aspect of 0.75, so on a 1920-wide canvas it would need a height
			// of 1440.
			float ChangeY = ImageAspect * Rect.sizeDelta.x;

			RectTransform R = GetComponent<RectTransform> ();
			if (Rect.sizeDelta.y > ChangeY)
			{
				// If the canvas is taller than needed, the rect is shrunk vertically by half the
				// difference on each side. For example, a 1000x1000 canvas with a 640x480 image
				// gives diff -250, offsets of 125 and -125, and a height of 750.
				float diff = ChangeY - Rect.sizeDelta.y;
				R.offsetMin = new Vector2 (0, - (diff / 2.0f));
				R.offsetMax = new Vector2 (0, (diff / 2.0f));
			}
			else
			{
				// Otherwise the width is shrunk. For example, a 1920x1080 canvas with a 640x480
				// image gives 1080/0.75 - 1920 = -480, which insets each side by 240 and leaves a
				// width of 1440.
				float diff = Rect.sizeDelta.y / ImageAspect - Rect.sizeDelta.x;
				R.offsetMin = new Vector2 (- (diff / 2), 0);
				R.offsetMax = new Vector2 ((diff / 2), 0);
			}
		}
    }
}
