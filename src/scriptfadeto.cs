using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades the screen to Colour ("r,g,b[,a]") over a second through the script UI's FadeTo image,
/// holding the script meanwhile.
/// </summary>
public class scriptfadeto : ScriptStep
{
    public string Colour = string.Empty;
    protected Color From, To;
    Image Fade;
    float StartTime;

    public override void Begin()
    {
        To = ScriptStepUtils.ParseColour(Colour);
        From = new Color(To.r, To.g, To.b, 0);
        StartFade();
    }

    protected void StartFade()
    {
        Fade = Parent.UI.FadeTo;
        Fade.gameObject.SetActive(true);
        Fade.color = From;
        StartTime = Time.time;
        State = StepStyle.blocking;
    }

    public override void OnUpdate()
    {
        float T = Time.time - StartTime;
        Fade.color = Color.Lerp(From, To, T);
        if (T >= 1)
            Skip();
    }

    /// <summary>
    /// Ends at the final colour; a fade that ends clear hides the image.
    /// </summary>
    public override void Skip()
    {
        if (Fade != null)
        {
            Fade.color = To;
            Fade.gameObject.SetActive(To.a > 0);
        }
        Finished();
    }
}
