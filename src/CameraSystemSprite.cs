/*
 * Shows frames from a CameraFeed as the sprite of a UI Image on the same object. The feed's
 * callback only stores the latest encoded image and raises a flag. The next Update decodes that
 * image into a texture and rebuilds the sprite. The first Update that finds a feed assigned
 * creates the texture and starts the feed, and OnDestroy stops the feed.
 */
using UnityEngine;


public class CameraSystemSprite : MonoBehaviour
{
    public CameraFeed Feed;

    public TextMesh NameText;

    byte[] IncomingImage;
	bool ImageChanged;


    int LastID;

	Texture2D MTex;
	// Use this for initialization
	void Start ()
    {
	}

    void NewFrameAvailable(byte[] FD)
    {
        // Only the newest buffer is kept, so frames that arrive between two Update calls replace
        // each other.
        IncomingImage = FD;
        ImageChanged = true;
    }

    private void OnDestroy()
    {
        if (Feed != null)
            Feed.Stop();
    }

    // Update is called once per frame
    void Update ()
    {
        if (MTex == null && Feed != null)
        {
            // The 4x4 size is only a starting size, because LoadImage resizes the texture to the
            // decoded image.
            MTex = new Texture2D(4, 4);
            UnityEngine.UI.Image RI = gameObject.GetComponent<UnityEngine.UI.Image>();
            RI.sprite = Sprite.Create(MTex, new Rect(0, 0, MTex.width, MTex.height), new Vector3(0, 0));
            Feed.Start(NewFrameAvailable);
        }
        else
        {
            if (ImageChanged == true)
            {
                MTex.LoadImage(IncomingImage); 
                
                UnityEngine.UI.Image RI = gameObject.GetComponent<UnityEngine.UI.Image>();
                // A new sprite is built so its rect matches the texture's new size, and the old
                // sprite is destroyed so replaced sprites do not pile up.
                Destroy(RI.sprite);
                RI.sprite = Sprite.Create(MTex, new Rect(0, 0, MTex.width, MTex.height), new Vector3(0, 0));

                ImageChanged = false;
            }
        }
    }
}
