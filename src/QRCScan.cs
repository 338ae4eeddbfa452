/*
 * About every 0.2 seconds, tries to read a QR code from the texture of the object named "Video
 * source 0". It shows the decoded text, a no-result message or an error in QRCReadout. The object
 * lookup is cached once found. Any exception, such as a texture that is not a Texture2D, is logged
 * and shown instead of ending the frame.
 */
using UnityEngine;
using ZXing;
using ZXing.QrCode;
using UnityEngine.UI;

public class QRCScan : MonoBehaviour {

	private WebCamTexture camTexture;
	private Rect screenRect;

	public RawImage imageRaw;
	public Text QRCReadout;

	private float TimeDelay = 0f;
	private float MaxTime = 0.2f;
	private GameObject VS = null;
	
	private ZXing.Result result;

	// Use this for initialization
	void Start () {

		
	}
	
	// Update is called once per frame
	void Update () {
		// Throttles decoding: with MaxTime 0.2 at 60 frames per second, a decode runs roughly
		// every twelfth frame.
		if (TimeDelay<=0)
		{
			TimeDelay = MaxTime;
			try {
				if (VS == null)
				{
					// The search by name repeats on every attempt until the object is found, then
					// the cached reference is kept.
					VS = GameObject.Find("Video source 0");
				}


				if (VS != null)
				{
					var barcodeReader = new ZXing.BarcodeReader();
					barcodeReader.Options.PureBarcode = false;
					barcodeReader.Options.TryHarder = true;

					var texture = VS.GetComponent<Renderer>().material.mainTexture as Texture2D;

					

					result = barcodeReader.Decode(texture.GetPixels32(), texture.width, texture.height);
					
					if (result != null)
					{
						Debug.Log("DECODED TEXT FROM QR: " + result.Text);
						if (QRCReadout!=null) QRCReadout.text = result.Text;
					}
					else
					{
						if (QRCReadout!=null) QRCReadout.text = "Nothing Happened";
					}
				}

				else if (VS == null) 
				{
					Debug.Log("Video Source Not Found");
					if (QRCReadout!=null) QRCReadout.text = "Video Source Not Found";
				}
			}

			catch (System.Exception ex) {
				Debug.LogWarning(ex.Message);
				if (QRCReadout!=null) QRCReadout.text = ex.Message;
			}
		} else
		{
			TimeDelay -= Time.deltaTime;
		}
		
	}
}
