/// <summary>
/// A source of cameras that CameraSystem connects to: it says when it is ready, lists its cameras by name
/// and hands out the named one (null when unknown).
/// </summary>
public interface CameraHost
{
	bool IsConnected();
	string[] GetCameraList();
	NetworkCamera GetCamera(string name);
}
