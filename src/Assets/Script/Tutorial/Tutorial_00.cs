/// <summary>
/// Marks tutorials as running, shows the first comic as step 1, and returns true only once the GUI
/// reports it closed.
/// </summary>
public class Tutorial_00 : TutorialBase
{
    public Tutorial_00()
    {
        Name = TUTORIAL_START_COMIX;
    }

    public override bool Start()
    {
        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;

        ShowComix0(1);
        if (!GameManager.instance.GUI.IsComix0Closed()) return false;

        return true;
    } 
}
