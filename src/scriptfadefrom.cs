using UnityEngine;

/// <summary>
/// Fades the screen back in from the colour a fadeto left.
/// </summary>
public class scriptfadefrom : scriptfadeto
{
    public override void Begin()
    {
        From = Parent.UI.FadeTo.color;
        To = new Color(From.r, From.g, From.b, 0);
        StartFade();
    }
}
