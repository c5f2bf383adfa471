/// <summary>
/// A chapter's own handling of a saved step that the step list cannot rebuild, such as a running
/// upgrade waiting for its speed-up. TutorialTrigger asks the branch first; when BranchProcess
/// returns true the step list is skipped.
/// </summary>
public interface ITutorialBranch
{
    bool BranchProcess(int step);
}
