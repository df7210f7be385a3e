// Stands in for Smart Localization's LocalizedText component (SmartLocalization.Editor): on start it
// puts the text for its key into the Text beside it. Disabled, it leaves the Text alone.
using UnityEngine;
using UnityEngine.UI;

namespace SmartLocalization.Editor
{
    public class LocalizedText : MonoBehaviour
    {
        public string localizedKey;

        void Start()
        {
            Text text = GetComponent<Text>();
            if (text != null && LanguageManager.Instance.HasKey(localizedKey))
                text.text = LanguageManager.Instance.GetTextValue(localizedKey);
        }
    }
}
