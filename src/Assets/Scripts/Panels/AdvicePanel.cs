/*
 * A panel that shows advice text pinned to a point on screen. Init stores the advice, sets the
 * text and target building, and positions the panel at once. Update repositions it every frame, so
 * it follows the building when the camera moves. Without a building, BuildBed advice is placed
 * relative to the shop button. Hide only raises the AdviceClosed event that AdviceManager uses to
 * restart its timeout, while HideByAction deactivates the GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdvicePanel : Panel
{
    public Text text;
    private Adviser.AdviceHolder _advice;

    private void Update()
    {
        SetPosition();
    }

    private void SetPosition()
    {
        if(Building != null)
        {
            Transform buildingTransform = Building.transform;
            // Raises the anchor by half of sizeY times 0.36 in world units; for example, sizeY 4
            // gives 0.72.
            Vector3 buildingHeightOffset = new Vector2(0.0f, ((float)Building.sizeY) * 0.36f / 2.0f);

            Vector2 screenCoordinates;
            // The local point goes to world space, then to screen space, then into the GUI canvas
            // rectangle, so the panel sits over the building.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(GameManager.instance.GUI.transform as RectTransform, Camera.main.WorldToScreenPoint(buildingTransform.parent.TransformPoint(buildingTransform.localPosition + buildingHeightOffset)), Camera.main, out screenCoordinates);

            transform.localPosition = screenCoordinates;
        } else
        {
            if (_advice.adviceType == Adviser.AdviceType.BuildBed)
            {
                // The offset is scaled by the orthographic size, so it covers the same share of
                // the screen at any zoom.
                gameObject.transform.position = GameManager.instance.GUI.normalMode.shopButton.transform.position - (new Vector3(0.38f, -0.43f) * Camera.main.orthographicSize);
            }
          
        }
    }

    public void Init(Adviser.AdviceHolder advice)
    {
        _advice = advice;
        text.text = advice.adviceMessage;
        Building = advice.adviceBuilding;

        // Positioning here avoids showing the panel at a stale spot until the next Update.
        SetPosition();
        Debug.Log(string.Format("TYPE: {0}, BUILDIGN: {1}", advice.adviceType, advice.adviceBuilding));
    }

    public override void Hide(bool skipCameraRestoringPositions = false)
    {
        if(IsHidden == true)
        {
            return;
        }
        // Runs only while the panel is shown, so AdviceManager receives the close time once.
        EventManager.TriggerEvent("EventManager.AdviceClosed");
    }

    public void HideByAction()
    {
        if(gameObject.activeSelf == false)
        {
            return;
        }

        gameObject.SetActive(false);
    }

}
