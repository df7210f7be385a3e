/*
 * Animates items being spent: each item with a positive count gets a "-count" icon on the GUI at
 * the initiator's position, which waits its turn, rises FLIGHT_HEIGHT over FLIGHT_TIME and is then
 * destroyed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

// The mirror of FlyingIcon: icons of the spent items ("-count") rise from what spent them and go away
public class DecreasingIcon : MonoBehaviour {
	public const float ANIMATION_DELAY = 0.3f;
	public const float FLIGHT_TIME = 1.2f;
	public const float FLIGHT_HEIGHT = 100f;

	public static void AnimateIcons<T>(List<T> items, Transform initiatorTransform) {
		// Entries are cast to ItemWithCount, and those with a count of zero or less get no icon,
		// so the stagger index counts only the rest.
		var icons = items.Select(costItem => costItem as ItemWithCount).Where(item => item.item_count > 0).ToList();
		int i = 0;

		foreach(ItemWithCount icon in icons) {
			Fly(icon.item_id, icon.item_count, Helpers.ConvertLocalGUIPointInObjectToOtherObject(initiatorTransform.parent, initiatorTransform.localPosition, GameManager.instance.GUI.gameObject), i);
			i++;
		}
	}

	private static void Fly(int itemId, int itemCount, Vector3 startPosition, int index) {
		GameObject icon = Instantiate(Resources.Load("DecreasingIcon") as GameObject);
		icon.transform.SetParent(GameManager.instance.GUI.transform, false);
		icon.transform.localPosition = startPosition;
		icon.transform.Find("Text").GetComponent<Text>().text = "-" + itemCount;
		icon.GetComponent<Image>().sprite = GameManager.instance.GetImage(GameConfiguration.GetItem(itemId).IconName);

		// Icon number n waits ANIMATION_DELAY times n: with three items, the last starts rising at
		// 0.6 s and is 100 units up at 1.8 s.
		DOTween.Sequence()
			.AppendInterval(ANIMATION_DELAY * index)
			.Append(icon.transform.DOLocalMove(startPosition + new Vector3(0, FLIGHT_HEIGHT, 0), FLIGHT_TIME))
			.OnComplete(() =>
			{
				Destroy(icon);
			});
	}

	void Update() {
		// Поверх всех
		transform.SetAsLastSibling();
	}
}
