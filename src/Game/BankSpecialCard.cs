/*
 * Renders one special bank offer card. Awake looks up the child widgets by path once, and
 * FillOfferInfo then fills them from a pack configuration and an optional store product. A bought
 * pack shows only the done marker. An unbought pack shows up to four reward slots, two per row,
 * plus a price block.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class BankSpecialCard : MonoBehaviour {
  /// <summary>
  /// Number of slots the reward loop walks; it must match the four entries Awake adds to
  /// itemObjects, or indexing itemObjects fails.
  /// </summary>
  private const int MAX_PACK_RESULT = 4;
  public Text header;
  public Text subheader;
  public GameObject items;
  public GameObject itemsRow1;
  public GameObject itemsRow2;
  public GameObject item1;
  public GameObject item2;
  public GameObject item3;
  public GameObject item4;
  /// <summary>
  /// Holds item1 to item4 in slot order, so index i in FillOfferInfo maps to the i-th pack result.
  /// </summary>
  public List<GameObject> itemObjects = new List<GameObject> ();
  public GameObject price;
  public Text priceText;
  public Text currencyText;
  public GameObject crossing;
  public GameObject priceNew;
  public Text priceNewText;
  public Text currencyNewText;
  public GameObject done;
  /// <summary>
  /// Maps a pack's action_type to the illustration shown for it; Add throws on a repeated key, so
  /// each key used in Awake is distinct.
  /// </summary>
  public Dictionary<int, GameObject> icons = new Dictionary<int, GameObject>();


  void Awake () {
    header = transform.Find ("Header").GetComponent<Text>();
    subheader = transform.Find ("Subheader").GetComponent<Text>();

    itemsRow1 = transform.Find ("Items/IconsRow1").gameObject;
    itemsRow2 = transform.Find ("Items/IconsRow2").gameObject;
    item1 = transform.Find ("Items/IconsRow1/Item1").gameObject;
    itemObjects.Add (item1);
    item2 = transform.Find ("Items/IconsRow1/Item2").gameObject;
    itemObjects.Add (item2);
    item3 = transform.Find ("Items/IconsRow2/Item3").gameObject;
    itemObjects.Add (item3);
    item4 = transform.Find ("Items/IconsRow2/Item4").gameObject;
    itemObjects.Add (item4);

    price = transform.Find ("Price").gameObject;
    priceText = transform.Find ("Price/TextPrice").GetComponent<Text> ();
    currencyText = transform.Find ("Price/TextCurrency").GetComponent<Text> ();
    crossing = transform.Find ("Price/Crossing").gameObject;
    priceNew = transform.Find ("PriceNew").gameObject;
    priceNewText = transform.Find ("PriceNew/TextPrice").GetComponent<Text> ();
    currencyNewText = transform.Find ("PriceNew/TextCurrency").GetComponent<Text> ();

    items = transform.Find ("Items").gameObject;
    done = transform.Find ("Done").gameObject;

    var icon1 = transform.Find ("icons/s_bank_icon_vip_ill1").gameObject;
    icons.Add(7, icon1);

    var icon2 = transform.Find ("icons/s_bank_icon_vip_ill2").gameObject;
    icons.Add(5, icon2);

    var icon3 = transform.Find ("icons/s_bank_icon_vip_ill3").gameObject;
    icons.Add(6, icon3);

    var icon4 = transform.Find ("icons/s_bank_icon_vip_ill4").gameObject;
    icons.Add(9, icon4);

    var icon5 = transform.Find ("icons/s_bank_icon_vip_ill5").gameObject;
    icons.Add(8, icon5);
  }

  public void FillOfferInfo (ItemPackConfiguration packConfiguration, Product product) {
    header.text = GameConfiguration.GetTranslation(packConfiguration.name);
    subheader.text = GameConfiguration.GetTranslation(packConfiguration.desc);

    // Shows only the illustration whose key equals the pack's action_type; with no matching key
    // every illustration is hidden.
    foreach (var key in this.icons.Keys) {
      this.icons[key].SetActive(key == packConfiguration.action_type);
    }

    if (packConfiguration.IsBought) {
      items.SetActive (false);
      price.SetActive (false);
      priceNew.SetActive (false);
      done.SetActive (true);
    } else {
      items.SetActive (true);
      price.SetActive (true);
      priceNew.SetActive (true);
      done.SetActive (false);

      var packResults = GameConfiguration.GetItemPackResultConfigurations (packConfiguration.id);

      // Row 1 holds slots 0 and 1, row 2 holds slots 2 and 3; for example 3 results show both rows
      // with the fourth slot hidden, and 0 results hide both rows.
      itemsRow1.SetActive (packResults.Count > 0);
      itemsRow2.SetActive (packResults.Count > 2);

      for (int i = 0; i < MAX_PACK_RESULT; i++) {
        GameObject itemObject = itemObjects [i];
        itemObject.SetActive (i < packResults.Count);
        if (i < packResults.Count) {
          ItemPackResultConfiguration packResult = packResults [i];
          FillItem (itemObject, packResult);
        }
      }

      if (product != null) {
        currencyNewText.gameObject.SetActive (false);
        // Reads the first pack result, so a product-backed pack needs at least one result; a
        // coef_money of 1.5 shows as 150%, with the int cast dropping any fraction.
        priceText.text = "" + (int)(packResults [0].coef_money * 100) + "%";
        priceNewText.text = product.metadata.localizedPriceString;
      } else {
        currencyNewText.gameObject.SetActive (true);
        currencyText.gameObject.SetActive (true);
        // Without a store product the new price is the pack's item cost, labelled with a dollar
        // sign.
        ItemPackCostConfiguration itemPackCost = GameConfiguration.GetItemPackCostConfiguration (packConfiguration.id);
        priceNewText.text = itemPackCost.item_count.ToString ();
        currencyText.text = "$";
        currencyNewText.text = "$";
      }
    }
  }

  /// <summary>
  /// Sets the slot's Image sprite from the item's icon name via GameManager and its TextCount child
  /// to the item count.
  /// </summary>
  private void FillItem (GameObject itemObject, ItemPackResultConfiguration packResult) {
    Image icon = itemObject.GetComponent <Image>();
    Text count = itemObject.transform.Find ("TextCount").GetComponent<Text>();
    ItemConfiguration itemConfiguration = GameConfiguration.GetItem (packResult.item_id);
    icon.sprite = GameManager.instance.GetImage (itemConfiguration.IconName);
    count.text = packResult.item_count.ToString ();
  }
}
