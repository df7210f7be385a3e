/*
 * A special-offer popup that lists up to four items of a pack, a countdown to the next offer, and
 * a buy button. Awake collects the four item cards in order. Init fills them and the price from
 * the pack id passed as payload. Update refreshes the timer. OnBuyPack starts the store purchase.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using SmartLocalization;

public class SpecialOfferPopup : Window {
	public GameObject item1;
	public GameObject item2;
	public GameObject item3;
	public GameObject item4;
	public List<GameObject> items;
	public GameObject plus1;
	public GameObject plus2;
	public GameObject plus3;
	public Text description;
	public Text timerLabel;
	public Text price;

	public ItemPackConfiguration pack;

	private int _previousOfferTime;

	private void Awake() {
		item1 = transform.Find("ItemsContainer/Item1").gameObject;
		// Cards are added Item1 to Item4; Init reads items[0..3] and relies on this order.
		items.Add(item1);
		item2 = transform.Find("ItemsContainer/Item2").gameObject;
		items.Add(item2);
		item3 = transform.Find("ItemsContainer/Item3").gameObject;
		items.Add(item3);
		item4 = transform.Find("ItemsContainer/Item4").gameObject;
		items.Add(item4);
		plus1 = transform.Find("ItemsContainer/Plus1").gameObject;
		plus2 = transform.Find("ItemsContainer/Plus2").gameObject;
		plus3 = transform.Find("ItemsContainer/Plus3").gameObject;
		description = transform.Find("Text2").GetComponent<Text>();
		timerLabel = transform.Find("Timer/TextTimer").GetComponent<Text>();
		price = transform.Find("GreenButtonBig/Text").GetComponent<Text>();
	}

	private void Update() {
		// Remaining seconds are the next offer time minus the current time. For example, 1000
		// minus 940 gives 60, which is passed to SecondsToHHMMSS.
		int currentSpecialOfferTime = GameManager.instance.NextSpecialOffersTime - Helpers.GetCurrentTime();
		// The label is rewritten only when the second count changes, not every frame.
		if (currentSpecialOfferTime != _previousOfferTime) {
			_previousOfferTime = currentSpecialOfferTime;
			timerLabel.text = Helpers.SecondsToHHMMSS(GameManager.instance.NextSpecialOffersTime - Helpers.GetCurrentTime());
		}
	}

	public override void Init(object payload, System.Action callback) {
		base.Init(payload, callback);
		int product_id = (int)payload;
		GameManager.instance.gameState.specialOfferShown = true;
		pack = null;
		// Resetting to 0 makes the first Update redraw the timer, unless exactly 0 seconds remain.
		_previousOfferTime = 0;

		// If the id is missing, pack stays null and the next line throws on pack.id.
		GameConfiguration.itemPackConfiguration.dict.TryGetValue(product_id, out pack);
		List<ItemPackResultConfiguration> results = GameConfiguration.GetItemPackResultConfigurations(pack.id);
		description.text = GameConfiguration.GetTranslation(pack.name) + ":";

		// Each plus sign sits between two cards. With 3 results, plus1 and plus2 show and plus3
		// hides.
		plus1.SetActive(results.Count > 1);
		plus2.SetActive(results.Count > 2);
		plus3.SetActive(results.Count > 3);

		for (int i = 0; i < 4; i++) {
			GameObject itemCard = items[i];
			// Cards past the result count are hidden; results beyond four are not shown.
			if (i < results.Count) {
				ItemPackResultConfiguration result = results[i];
				itemCard.SetActive(true);
				SetItem(itemCard, result);
			}
			else {
				itemCard.SetActive(false);
			}
		}

		UnityEngine.Purchasing.Product product = GameManager.instance.GetPurchaseProduct(pack.id.ToString());
		// The store's localized price is preferred. Without a store product, the configured cost's
		// item_count is shown with a "$" sign.
		if (product != null) {
			price.text = LanguageManager.Instance.GetTextValue("general_buy_for") + " " + product.metadata.localizedPriceString;
		}
		else {
			ItemPackCostConfiguration cost = GameConfiguration.GetItemPackCostConfiguration(pack.id);
			price.text = LanguageManager.Instance.GetTextValue("general_buy_for") + " " + cost.item_count + "$";
		}
	}

	private void SetItem(GameObject itemCard, ItemPackResultConfiguration result) {
		// The card's own Image shows the icon, and its child "Text" shows the count.
		Image itemIcon = itemCard.GetComponent<Image>();
		Text itemCount= itemCard.transform.Find("Text").GetComponent<Text>();
		ItemConfiguration item = GameConfiguration.GetItem(result.item_id);
		itemIcon.sprite = GameManager.instance.GetImage(item.IconName);
		itemCount.text = result.item_count.ToString();
	}

	public void OnBuyPack() {
		// The popup closes before the purchase starts.
		closeWindow(false);
		List<ItemPackResultConfiguration> results = GameConfiguration.GetItemPackResultConfigurations(pack.id);

		// The purchase is started only when a store controller exists. The fanfare plays in either
		// case.
		if (GameManager.instance.StoreController != null) {
			GameManager.instance.StoreController.InitiatePurchase(pack.id.ToString());
		}
		SoundPlayer.instance.PlayFanfar();
	}
}
