/*
 * Runs a tutorial step that pans the map to the first building of type 11 and shows a three-line
 * dialog. Start returns false until Tutorial_28 is done, the GUI level is at least 12, no window
 * is visible and that dialog has been closed. Only then does it tidy the screen and return true.
 */
using System.Collections.Generic;
using SmartLocalization;

public class Tutorial_30 : TutorialBase
{
 	public Tutorial_30() : base()
  {
    Name = "Tutorial_30";
  }

  public override bool Start()
  {
    if (!HasCompletedTutorial("Tutorial_28"))
      return false;
    if (GetCurrentLevelOnGui() < 12)
      return false;

    // This is set before the window check, so the engine is flagged busy and scrolling and zoom
    // stay locked even while Start is waiting for windows to close.
    GameManager.instance.TutorialEngine.HasWorkingTutorials = true;

    DisableManualMapScrool();
    DisableManualZoom();
    
    if(GameManager.instance.GUI.AnyWindowIsVisible())
      return false;

    
    // Uses the first id returned for building type 11; an empty result would throw here.
    Building ticketBuilding = GameManager.instance.location.PlacedBuildings[GameManager.instance.gameState.GetBuildingsByType(11)[0]];
    GameManager.instance.background.MoveToPosition(ticketBuilding.transform.parent.TransformPoint(ticketBuilding.transform.localPosition));

    int dialogCharacterId = 1;
    int dialogCharacterEmotion = 1;
    
    int rightBottomCharacterId = -1;
    
    List<KeyValuePair<int, string>> dialogMessages = new  List<KeyValuePair<int, string>>();
    dialogMessages.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial40_dialogue1_1")));
    dialogMessages.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial40_dialogue1_2")));
    dialogMessages.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial40_dialogue1_3")));
    ShowDialog(dialogCharacterId, dialogCharacterEmotion, rightBottomCharacterId, dialogMessages);

    // Until the dialog is closed, Start stops here; afterwards it removes the arrow and hides the
    // panels and the popup.
    if (!DialogIsClosed())
      return false;

    RemoveArrow();

    GameManager.instance.GUI.HideAllPanels(true);
    GameManager.instance.GUI.HideTutorialPopup();

		return true;
  }
}
