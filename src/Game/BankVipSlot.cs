/*
 * Fills one VIP subscription slot: Awake resolves the child widgets by path, and FillSlot writes
 * the subscription's translated texts, up to two bonus features, and either the active marker or
 * the price block.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class BankVipSlot : MonoBehaviour {

  public Text title;
  public Text description;
  public Image icon;

  public GameObject feature1;
  public GameObject feature2;
  public Text feature1Text;
  public Text feature2Text;

  public Text price;
  public Text currency;
  public Text period;

  public GameObject activeMark;
  public Text activeText;

  public GameObject prices;

  void Awake() {
    title = transform.Find ("Header").GetComponent<Text> ();
    description = transform.Find ("Subheader").GetComponent<Text> ();
    icon = transform.Find ("Image").GetComponent<Image> ();

    feature1 = transform.Find ("Features/Feature1").gameObject;
    feature2 = transform.Find ("Features/Feature2").gameObject;
    feature1Text = transform.Find ("Features/Feature1/Text1").GetComponent<Text> ();
    feature2Text = transform.Find ("Features/Feature2/Text1").GetComponent<Text> ();

    prices = transform.Find ("Prices").gameObject;
    price = transform.Find ("Prices/Price/TextPrice").GetComponent <Text> ();
    currency = transform.Find ("Prices/Price/TextCurrency").GetComponent <Text> ();
    period = transform.Find("Prices/Period").GetComponent <Text> ();

    activeMark = transform.Find ("Check").gameObject;
    activeText = transform.Find ("VIP_ActiveText").GetComponent <Text> ();
  }

  public void FillSlot(SubscriptionConfiguration subscription, Product product, bool isActive) {
    title.text = GameConfiguration.GetTranslation (subscription.name);
    description.text = GameConfiguration.GetTranslation (subscription.description);

    // A positive time_coef is shown as its inverse percent, e.g. a time_coef of 2 gives 100 / 2 =
    // 50%; the check also keeps the division away from zero.
    if (subscription.time_coef > 0) {
      feature1.SetActive(true);
      var time_coef = (int) (100 * 1 / subscription.time_coef);
      feature1Text.text = SmartLocalization.LanguageManager.Instance.GetTextValue ("subscribe_bonus_time_desc") + time_coef + "%";
    } else {
      feature1.SetActive(false);
    }

    if (subscription.sc_coef > 0) {
      feature2.SetActive(true);
      // Shows the bonus above a 100% baseline, so an sc_coef of 2 gives 200 - 100 = 100%.
      var scPercent = (int) (subscription.sc_coef * 100 - 100);
      feature2Text.text = SmartLocalization.LanguageManager.Instance.GetTextValue ("subscribe_bonus_sc_desc") + scPercent + "%";
    } else {
      feature2.SetActive(false);
    }

    // An active subscription hides the prices and shows the check mark and active text instead.
    if (isActive) {
      activeMark.SetActive (true);
      prices.SetActive (false);
      activeText.gameObject.SetActive (true);
    } else {
      activeMark.SetActive (false);
      prices.SetActive (true);
      activeText.gameObject.SetActive (false);

      if (product != null) {
        price.text = product.metadata.localizedPriceString;
        currency.gameObject.SetActive (false);
      } else {
        price.text = "empty";
        currency.text = "$";
      }
      // Formats as a leading space, the duration, a space, then the localized day text, e.g. a
      // duration of 30 yields " 30 " followed by that text.
      period.text = string.Format (" {0} {1}", subscription.duration, SmartLocalization.LanguageManager.Instance.GetTextValue ("event_timer_dd"));
    }
  }
}
