using UnityEngine;

public class OnlyForVersion : MonoBehaviour
{
    public string TargetVersion = "0.9.8";
    void Start()
    {
        ARDIServer Svr = DataCore.GetCore().GetComponent<ARDIServer>();
        if (Svr.Connected)
        {
            string V = Svr.GetSetting("version", "0.9.7");

            // This is an ordinal string comparison, so multi-digit parts compare wrongly; for
            // example, "0.10.0" sorts before "0.9.8". If the server is not connected, the object
            // stays visible.
            if (V.CompareTo(TargetVersion) < 0)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
