using UnityEngine;

/// <summary>
/// An extra check a click must pass before TutorialController.CallNextByExtraCondition moves the
/// tutorial on. TargetStep is the step index to go to when it passes; a negative value moves to the
/// next step.
/// </summary>
public interface ITutorialExtraProcess
{
    int TargetStep { get; set; }

    /// <summary>
    /// obj is the clicked object. Returns false to keep the tutorial where it is.
    /// </summary>
    bool CheckExtraCondition(GameObject obj);
}
