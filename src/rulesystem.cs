using UnityEngine;

/// <summary>
/// Toggles the "Plant Rules" object; any On value other than "yes" hides it.
/// </summary>
public class rulesystem : ScriptStep {
    public string On = "yes";

    // The object as last found, since GameObject.Find does not see it while it is hidden.
    static GameObject Rules;

    public override void Begin()
    {

        // GameObject.Find only sees active objects, so a hidden one is the one found before.
        GameObject Go = GameObject.Find("Plant Rules");
        if (Go == null)
            Go = Rules;
        Rules = Go;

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
