/*
 * A room's button focuses the camera on its room when tapped, and the room controller hides that
 * button while the camera sits at its closest zoom. A press that moves too far before release
 * counts as a drag and is ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class RoomButton : UnityEngine.UI.Button  {

    private RoomFocusController _roomClickController;
    private Vector2 _pointerDownPosition;
    
    private void Awake() {
        // The button must be a direct child of the object holding RoomFocusController.
        _roomClickController = transform.parent.GetComponent<RoomFocusController>();
    }

    public override void OnPointerDown(PointerEventData eventData) {
        base.OnPointerDown(eventData);
        _pointerDownPosition = eventData.position;
    }

    public override void OnPointerUp(PointerEventData eventData) {
        base.OnPointerUp(eventData);
        // Screen-space distance from press to release must stay below GameManager.MoveDelta to
        // count as a tap.
        if(Vector2.Distance(eventData.position, _pointerDownPosition) < GameManager.MoveDelta) {
            _roomClickController.FocusOnRoom();
        }
    }
}

public class RoomFocusController : MonoBehaviour {

   
    public RoomButton roomButton;
    private TouchCamera _touchCamera;

    private void Awake() {
        _touchCamera = Camera.main.GetComponent<TouchCamera>();
    }

    private void Update() {
        // explicit check of null
        // otherwise error will appear during scene close
        if(roomButton == null) {
            return;
        }
        // SetActive is only called when the visibility actually needs to change.
        if(_touchCamera.IsClosestZoom && roomButton.gameObject.activeSelf) {
            roomButton.gameObject.SetActive(false);
        } else if(!_touchCamera.IsClosestZoom && !roomButton.gameObject.activeSelf) {
            roomButton.gameObject.SetActive(true);
        }
    }

	public void FocusOnRoom() {
        _touchCamera.ZoomAndMoveToPosition(transform.position);
    }
}
