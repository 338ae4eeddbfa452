using UnityEngine;

/// <summary>
/// Base of every script step. ScriptSystem2 sets Parent and State, calls Begin, then OnUpdate each
/// frame until the step is finished; Skip ends a step early and Cleanup undoes it when the script ends.
/// </summary>
public class ScriptStep
{
    public enum StepStyle { running, blocking, stopped, persistent, finished }

    public ScriptSystem2 Parent;
    public StepStyle State;

    public virtual void Begin() { }

    public virtual void OnUpdate() { }

    public virtual void Skip()
    {
        Finished();
    }

    public virtual void OnFinish() { }

    public virtual void Cleanup() { }

    protected void Finished()
    {
        State = StepStyle.finished;
    }

    public static Vector3 ParseVector3(string S)
    {
        return ScriptStepUtils.ParseVector3(S);
    }

    public static Vector2 ParseVector2(string S)
    {
        return ScriptStepUtils.ParseVector2(S);
    }

    /// <summary>
    /// Takes the same binding arguments as ScriptStepUtils.ParseColour; a bad number gives 0.
    /// </summary>
    public static float ParseFloat(string S, string BindPoint = "", MonoBehaviour MB = null, string BindField = "")
    {
        float F;
        return float.TryParse(S, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out F) ? F : 0;
    }

    /// <summary>
    /// "true", "yes", "y" and "1" in any case are true; anything else is false.
    /// </summary>
    public static bool BoolActive(string S)
    {
        switch ((S ?? string.Empty).ToLower())
        {
            case "true":
            case "yes":
            case "y":
            case "1":
                return true;
        }
        return false;
    }
}
