/*
 * Confirmation popup for cancelling a craft: Init takes the UserCraft as payload and keeps the
 * callback to run on confirm. It then fills the title, icon, cancel price and up to three cards
 * for ingredients that would be lost. CancelCraft closes the window and then invokes that
 * callback.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using SmartLocalization;

public class CancelCraftWindow : Window {
	private CraftBuilding _building;
	private UserCraft _craft;
	private System.Action onCancelCraft;

	private Text _title;
	private Image _craftItem;
	private GameObject _lostItem1;
	private GameObject _lostItem2;
	private GameObject _lostItem3;
	/// <summary>
	/// Holds the three lost-item slots in order; ShowCancelCraft fills them by index.
	/// </summary>
	private List<GameObject> costCards;
	private Text _craftName;
	private Text _cancelCost;

	private void Awake() {
		costCards = new List<GameObject>();
		_title = transform.Find("Subheader/Text").GetComponent<Text>();
		_craftItem = transform.Find("CraftSlot/ItemIcon").GetComponent<Image>();
		_lostItem1 = transform.Find("ItemsBlock/ItemLost1").gameObject;
		costCards.Add(_lostItem1);
		_lostItem2 = transform.Find("ItemsBlock/ItemLost2").gameObject;
		costCards.Add(_lostItem2);
		_lostItem3 = transform.Find("ItemsBlock/ItemLost3").gameObject;
		costCards.Add(_lostItem3);
		_cancelCost = transform.Find("Buttons/GreenButton/Count").GetComponent<Text>();
	}

	public override void Init(object payload, System.Action callback) {
		base.Init(payload, callback);
		_craft = payload as UserCraft;
		onCancelCraft = callback;
		ShowCancelCraft();
	}

	private void ShowCancelCraft() {
		List<RecipeIngredientConfiguration> recipeCost = GameConfiguration.GetRecipeCost(_craft.recipe_id);
		// The crafted item's configuration is looked up with the recipe id itself.
		ItemConfiguration craftItem = GameConfiguration.GetItem(_craft.recipe_id);
		_title.text =  GameConfiguration.GetTranslation(craftItem.name);
		_cancelCost.text = GameConfiguration.CANCEL_CRAFT_COST.ToString();
		_craftItem.sprite = GameManager.instance.GetImage(craftItem.IconName);

		for (int i = 0; i < costCards.Count; i++) {
			GameObject lostItemCard = costCards[i];
			// Ingredients beyond the third are not shown, and unused slots are hidden. Example: a
			// two-ingredient recipe shows ItemLost1 and ItemLost2 and hides ItemLost3.
			if (i < recipeCost.Count) {
				lostItemCard.SetActive(true);
				RecipeIngredientConfiguration ingredient = recipeCost[i];
				ItemConfiguration item = GameConfiguration.GetItem(ingredient.item_id);
				setLostItem(lostItemCard, item.IconName, ingredient.item_count); 
			}
			else {
				lostItemCard.SetActive(false);
			}
		}
	}

	private void setLostItem(GameObject lostItem, string imageName, int itemCount) {
		// Child widgets are found on each call rather than cached.
		Image lostItemImage = lostItem.transform.Find("Image").GetComponent<Image>();
		Text lostItemCount = lostItem.transform.Find("ItemCounter/Need").GetComponent<Text>();
		lostItemImage.sprite = GameManager.instance.GetImage(imageName);
		lostItemCount.text = itemCount.ToString();
	}

	public void CancelCraft() {
		// Passing true closes the window even before the opening delay has set CanBeClosed.
		closeWindow(true);
		onCancelCraft();
	}
}
