/*
 * Guides the player to the fourth shop tab. Once Tutorial_25 is done, the level is at least 8 and
 * the shop window is open, Start shows a hint and points an arrow at that tab, returning false
 * until it is active. It then swaps in the second hint and returns true.
 */
namespace Tutorial
{
  using SmartLocalization;
  using UnityEngine;
  
  public class Tutorial_31 : TutorialBase
  {
    public Tutorial_31() : base()
    {
      Name = "Tutorial_31";
    }

    public override bool Start()
    {
      if (!HasCompletedTutorial("Tutorial_25"))
        return false;
      if (GetCurrentLevelOnGui() < 8)
        return false;
      if (!GameManager.instance.GUI.IsWindowVisible("ShopWindow"))
        return false;

      GameManager.instance.TutorialEngine.HasWorkingTutorials = true;

      // Any tab other than 4 keeps the first hint and the arrow in place.
      if (GameManager.instance.GUI.GetWindow("ShopWindow").GetComponent<ShopWindow>().GetActiveTabNumber() != 4)
      {
        GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial41_hint1"), new Vector2(-400.0f, 180.0f), false, true);
        PointArrowToGuiElement("ShopWindow/ShopTab4");
        return false;
      }

      RemoveArrow();
      GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial41_hint2"), new Vector2(-400.0f, 180.0f), false, true);

      return true;
    }
  }
}
