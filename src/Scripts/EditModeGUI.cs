/*
 * Sets up the edit-mode toolbar for the current selection: which buttons are visible and what each
 * one does. SetEditButtons chooses one of three cases: nothing selected, editing while
 * editFromShop is set, or any other edit. Each case removes a button's listeners before adding new
 * ones. ShowInfoString and HideInfoString separately toggle the name label and the price row.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditModeGUI : MonoBehaviour
{
	public Button buttonSave;
	public Button buttonRotate;
	public Button buttonHide;
	public Button buttonCancel;
	public Button buttonEnd;
	public Text nameLabel;
	public Text selectBuildingText;
	public GameObject price;
	public Image priceImage;
	public Text priceLabel;

	public void SetEditButtons()
	{
		// With no selection, only the prompt text and the End button are shown, and End applies
		// with true.
		if (GameManager.instance.background.currentlySelected == null)
		{
			selectBuildingText.gameObject.SetActive(true);
			buttonEnd.gameObject.SetActive(true);
			buttonEnd.interactable = true;
			buttonCancel.interactable = true;
			buttonHide.gameObject.SetActive(false);
			buttonSave.gameObject.SetActive(false);
			buttonRotate.gameObject.SetActive(false);
			buttonCancel.gameObject.SetActive(false);
			selectBuildingText.gameObject.SetActive(true);
			nameLabel.gameObject.SetActive(false);
			price.SetActive(false);
			// Clearing first means repeated calls leave one handler; otherwise ApplyBuilding would
			// fire once for every earlier call.
			buttonEnd.onClick.RemoveAllListeners();
			buttonEnd.onClick.AddListener(delegate { GameManager.instance.GUI.ApplyBuilding(true); });
			return;
		}
		selectBuildingText.gameObject.SetActive(false);
		// Fences and roads get no rotate button in either editing case.
		var shouldHideRotationButton = BuildingConfiguration.isFence(
				GameManager.instance.background.currentlySelected.userBuilding.configuration.type)
			|| BuildingConfiguration.isRoad(
				GameManager.instance.background.currentlySelected.userBuilding.configuration.type);
		
		// Here End and Hide are hidden, and Save applies with true, the same argument End passes
		// in the other cases.
		if (GameManager.instance.GUI.editFromShop)
		{
			buttonEnd.gameObject.SetActive(false);
			buttonHide.gameObject.SetActive(false);
			buttonSave.gameObject.SetActive(true);
			buttonRotate.gameObject.SetActive(!shouldHideRotationButton);
			buttonCancel.gameObject.SetActive(true);
			buttonSave.onClick.RemoveAllListeners();
			buttonRotate.onClick.RemoveAllListeners();
			buttonCancel.onClick.RemoveAllListeners();
			
			buttonSave.onClick.AddListener(delegate { GameManager.instance.GUI.ApplyBuilding(true); });
			buttonRotate.onClick.AddListener(GameManager.instance.background.rotateCurrentBuilding);
			buttonCancel.onClick.AddListener(GameManager.instance.GUI.DiscardBuilding);
		}
		else
		{
			buttonEnd.gameObject.SetActive(true);
			// Only decoration buildings offer Hide, which sends them to storage.
			if (
				BuildingConfiguration.IsDecoration(
					GameManager.instance.background.currentlySelected.userBuilding.configuration.type))
			{
				buttonHide.gameObject.SetActive(true);
			}
			else
			{
				buttonHide.gameObject.SetActive(false);
			}

			buttonSave.gameObject.SetActive(true);
			buttonRotate.gameObject.SetActive(!shouldHideRotationButton);
			buttonCancel.gameObject.SetActive(true);

			buttonEnd.onClick.RemoveAllListeners();
			buttonSave.onClick.RemoveAllListeners();
			buttonRotate.onClick.RemoveAllListeners();
			buttonCancel.onClick.RemoveAllListeners();
			buttonHide.onClick.RemoveAllListeners();

			buttonEnd.onClick.AddListener(delegate { GameManager.instance.GUI.ApplyBuilding(true); });
			// In this case Save passes false while End passes true.
			buttonSave.onClick.AddListener(delegate { GameManager.instance.GUI.ApplyBuilding(false); });
			buttonHide.onClick.AddListener(GameManager.instance.GUI.HideToStorage);
			buttonRotate.onClick.AddListener(GameManager.instance.background.rotateCurrentBuilding);
			buttonCancel.onClick.AddListener(GameManager.instance.GUI.DiscardBuilding);
		}
	}

	public void ShowInfoString(string buldingName, BuildingCostConfiguration buildingCost = null)
	{
		nameLabel.gameObject.SetActive(true);
		nameLabel.text = buldingName;
		// The price row appears only for a cost with a positive item_count; a null cost or a count
		// of 0 hides it.
		if (buildingCost != null && buildingCost.item_count > 0)
		{
			price.SetActive(true);
			priceLabel.text = buildingCost.item_count.ToString();
			// Only gold and crystal set an icon; any other item_id leaves the sprite as it was
			// before.
			switch (buildingCost.item_id)
			{
				case (int)CurrencyType.gold:
					priceImage.sprite = GameManager.instance.GetImage("ic_gold");
					break;
				case (int)CurrencyType.crystal:
					priceImage.sprite = GameManager.instance.GetImage("ic_crystal");
					break;
			}
		}
		else
		{
			price.SetActive(false);
		}
	}

	public void HideInfoString()
	{
		nameLabel.gameObject.SetActive(false);
		price.SetActive(false);
	}
}
