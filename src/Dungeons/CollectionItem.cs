/*
 * Shows how many of one configured item the player owns and makes the icon clickable only when
 * that count is above zero. Awake looks up the item's configuration from itemId, so itemId must be
 * set before the object wakes. UpdateItem must run after Awake and again whenever the count
 * changes. A click then opens the collection item window for that item.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollectionItem : MonoBehaviour {

    public int itemId;
    public Text countLabel;

    private ItemConfiguration _item;
    private Image _itemImage;
    private Button _itemButton;
    private RectTransform _rectTransform;

    private void Awake() {
        // Resolved once here, so changing itemId after Awake does not change which item is shown.
        _item = GameConfiguration.GetItem(itemId);
        _itemImage = GetComponent<Image>();
        _itemButton = GetComponent<Button>();
        _rectTransform = GetComponent<RectTransform>();
    }

    public void UpdateItem() {
        int count = GameManager.instance.gameState.getItemCount(_item.id, false);
        countLabel.text = count.ToString();
        
        bool hasItems = count > 0;
        // A count of 0 gives a half-transparent black silhouette. A count of 3 gives the untinted,
        // fully opaque icon.
        _itemImage.color = hasItems ? new Color(1, 1, 1, 1) : new Color(0, 0, 0, 0.5f);
        if(hasItems) {
            // Clearing before adding keeps exactly one OnItemClick listener, however often
            // UpdateItem runs.
            _itemButton.onClick.RemoveAllListeners();
            _itemButton.onClick.AddListener(OnItemClick);
        } else {
            _itemButton.onClick.RemoveAllListeners();
        }
    }

    private void OnItemClick() {
        GameManager.instance.GUI.ShowCollectionItemWindow(_item);
    }
}
