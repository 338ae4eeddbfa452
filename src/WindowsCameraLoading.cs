using UnityEngine; 

public class WindowsCameraLoading : MonoBehaviour
{
	public ARController Controller;
	public string cameraid;
	public string cameraname;
	public string camerano;
	public string camerapath;
	public string camerares;

	// Start is called before the first frame update
	void Start()
	{
		Microsoft.Win32.RegistryKey Key = null;
		// Opened for reading only; the machine-wide key wins and the per-user key is used only when it
		// is absent.
		Key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Ixvolix\ARDI-AR", false);
		if (Key == null)
		{
			Key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Ixvolix\ARDI-AR", false);
		}
		if (Key != null)
		{
			cameraid = Key.GetValue("cameraid") as string;
			cameraname = Key.GetValue("cameraname") as string;
			camerano = Key.GetValue("camerano") as string;
			camerapath = Key.GetValue("camerapath") as string;
			camerares = Key.GetValue("camerares") as string;
			// Expects camerares as "width x height", e.g. "1280 x 720" gives width 1280 and height
			// 720; a missing value or fewer than three parts throws.
			string[] Split = camerares.Split(' ');
			string Width = " -width=" + Split[0];
			string Height = " -height=" + Split[2];
			// Must be set in Start, before the controller opens the Windows video source.
			Controller.videoConfigurationWindows0 = "-device=WinMF -devNum="+camerano + Width + Height;
		}
	}
}
