/*
 * Script step that sets the shared world scale from its Scale text, then finishes whether or not
 * the text parsed.
 */
using UnityEngine;
using System.Globalization;

public class scriptsetworldscale : ScriptStep
{
    public string Scale = "34";
    public string Orientation = "0";
    public string Units = " m";

    public override void Begin()
    {
        base.Begin();
        try
        {
            float NewScale = float.Parse(Scale, CultureInfo.InvariantCulture);
            // The reciprocal is stored, e.g. "34" gives 1/34, about 0.0294.
            ScriptAddonAttach.WorldScale = 1f/NewScale ;
        } catch
        {
            UnityEngine.Debug.LogError("Error: Desired World Scale is not a valid float value");
        }

        Finished();
    }

}
