/// <summary>
/// One camera of a CameraHost: each call opens a new feed of it.
/// </summary>
public interface NetworkCamera
{
	CameraFeed GetFeed();
}
