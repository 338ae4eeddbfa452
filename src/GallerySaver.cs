using System.IO;
using UnityEngine;

/// <summary>
/// Writes image bytes under the app's persistent data folder, adding ".png" when the name lacks it.
/// </summary>
public static class GallerySaver
{
	
    // Call this static method to save an image to the gallery
    public static void SavePictureToGallery(byte[] bytes, string filename)
    {
		string DestPath = Path.Combine(GetPicturesFolderPath(), filename);
		// The check is case-sensitive, so "shot.PNG" becomes "shot.PNG.png".
		if (!filename.EndsWith(".png")) DestPath += ".png";
		Debug.Log("Saving to: " + DestPath);
        File.WriteAllBytes(DestPath, bytes);
    }

	public static string GetPicturesFolderPath()
	{
		return Application.persistentDataPath;
	}


}
