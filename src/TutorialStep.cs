/// <summary>
/// TutorialPack pairs a chapter name with an ordered array of steps, each either a dialog message
/// or a button to click.
/// </summary>
public class TutorialPack
{
    public string TutorialName;
    public TutorialStepBase[] TutorialSteps;

    public TutorialPack(string name, TutorialStepBase[] steps)
    {
        this.TutorialName = name;
        this.TutorialSteps = steps;
    }
}

public class TutorialDialog : TutorialStepBase
{
    public string Message;

    public TutorialDialog(string msg)
    {
        this.Message = msg;
    }
}

public class TutorialButton : TutorialStepBase
{
    public UnityEngine.UI.Button Button;

    public TutorialButton(UnityEngine.UI.Button btn)
    {
        this.Button = btn;
    }
}

/// <summary>
/// Empty base class; the controller tells steps apart only by type checks.
/// </summary>
public class TutorialStepBase
{

}
