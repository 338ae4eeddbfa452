/// <summary>
/// The runner ends every script with one: it holds the script while any step before it is still
/// running, blocking or stopped, until Next skips it.
/// </summary>
public class block : ScriptStep
{
    public override void Begin()
    {
        State = StepStyle.blocking;
    }

    public override void OnUpdate()
    {
        for (int i = 0; i < Parent.NumSteps(); i++)
        {
            ScriptStep S = Parent.GetStep(i);
            if (S == this)
                break;
            // An if step is never begun, so its state says nothing.
            if (S is scriptif)
                continue;
            if (S.State == StepStyle.running || S.State == StepStyle.blocking || S.State == StepStyle.stopped)
                return;
        }
        Finished();
    }
}
