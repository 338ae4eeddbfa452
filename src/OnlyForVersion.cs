using UnityEngine;

public class OnlyForVersion : MonoBehaviour
{
    public string TargetVersion = "0.9.8";
    void Start()
    {
        ARDIServer Svr = DataCore.GetCore().GetComponent<ARDIServer>();
        if (Svr.Connected)
        {
            string V = Svr.GetSetting("version", ARDIServer.MinimumVersion);

            // Versions compare part by part as numbers, so "0.10.0" is newer than "0.9.8"; one that
            // does not parse, or a server that is not connected, leaves the object visible.
            System.Version Ver;
            if (System.Version.TryParse(V, out Ver) && Ver < new System.Version(TargetVersion))
            {
                gameObject.SetActive(false);
            }
        }
    }
}
