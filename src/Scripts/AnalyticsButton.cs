/*
 * Reports each click of the attached Button to analytics under the GameObject's hierarchy path;
 * without a Button nothing is registered.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnalyticsButton : MonoBehaviour
{
    void Start()
    {
        Button button = GetComponent<Button>();
        if (button != null)
        {
            button.onClick.AddListener(TrackButtonClick);
        }
    }

    void TrackButtonClick()
    {
        AnalyticsProcessor.TrackGUIElementClick(Helpers.GetGameObjectPath(this.gameObject));
    }
}
