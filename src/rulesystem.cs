using UnityEngine;

/// <summary>
/// Toggles the "Plant Rules" object; any On value other than "yes" hides it.
/// </summary>
public class rulesystem : ScriptStep {
    public string On = "yes";

    public override void Begin()
    {

        // GameObject.Find only sees active objects, so once hidden it can't be found to switch
        // back on.
        GameObject Go = GameObject.Find("Plant Rules");

        if (Go != null)
        {
            if (On == "yes")
            {
                Go.active = true;
            }
            else
            {
                Go.active = false;
            }
        }
        Finished();
    }

}
