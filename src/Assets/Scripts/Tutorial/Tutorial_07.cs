/*
 * Runs a tutorial that follows Tutorial_06: a two-line dialog, then a camera move to the first
 * desk building with a comic, then a four-line dialog. Start returns false at the first step that
 * is not finished yet and true only when the last dialog is closed, so each call checks the steps
 * again from the top. Step ids 1, 2 and 3 number the first dialog, the comic and the second dialog
 * in turn.
 */
using System.Collections.Generic;
using SmartLocalization;

public class Tutorial_07 : TutorialBase
{
    public Tutorial_07()
    {
        Name = TUTORIAL_ORDER_HOUSE;
    }

    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_06"))
        {
            return false;
        }

        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;

        int stepId = 1;
        int leftHeroId = 1;
        int rightHeroId = -1;
        List<KeyValuePair<int, string>> lines = new List<KeyValuePair<int, string>>();
        lines.Add(new KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial8_dialogue1_1")));
        lines.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial8_dialogue1_2")));
        ShowDialog(stepId, leftHeroId, rightHeroId, lines);

        if (!DialogIsClosed())
        {
            return false;
        }

        // Takes the first id that GetBuildingsByType returns for the desk type and looks it up in
        // PlacedBuildings; indexing [0] needs at least one such building.
        Building house = GameManager.instance.location.PlacedBuildings[GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_DESK)[0]];
        // TransformPoint on the parent turns the building's local position into a world position
        // for the camera move.
        GameManager.instance.background.MoveToPosition(house.transform.parent.TransformPoint(house.transform.localPosition), float.NaN);
        ShowComix2(2);
        house.UpdateState();
        GameManager.instance.Truck.UpdateState();

        if (!GameManager.instance.GUI.IsComix2Closed())
        {
            return false;
        }

        stepId = 3;
        leftHeroId = 1;
        rightHeroId = -1;
        lines = new List<KeyValuePair<int, string>>();
        lines.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial8_dialogue2_1")));
        lines.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial8_dialogue2_2")));
        lines.Add(new KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial8_dialogue2_3")));
        lines.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial8_dialogue2_4")));
        ShowDialog(stepId, leftHeroId, rightHeroId, lines);

        if (!DialogIsClosed())
        {
            return false;
        }

        return true;
    }
}
