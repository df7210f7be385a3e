/*
 * Pans and zooms the main orthographic camera from touch input and keeps the view inside fixed
 * world bounds each frame. One finger drags the view once it moves more than
 * GameManager.MoveDelta. Two fingers pinch-zoom between minZoom and maxZoom while no tutorial is
 * active. The stored touch positions carry state between frames: a set _oldTouchPositionOne marks
 * the last frame as a pinch, and both are cleared when no gesture is active. A detected drag kills
 * any tweens started by ZoomAndMoveToPosition.
 */
using UnityEngine;
using DG.Tweening;
using System;

public class TouchCamera : MonoBehaviour
{
    /// <summary>
    /// World-space limits for the visible area; each X clamp applies only when one side overflows,
    /// so a view wider than the range is not pushed either way.
    /// </summary>
    private const int MIN_X = -2500;
    private const int MAX_X = 2400;
    private const int MIN_Y = -2500;
    private const int MAX_Y = 1500;
	public float scrollSpeed;
	public float minZoom;
	public float maxZoom;
	public bool cameraIsZooming;
    public float zoomTime;

	public bool IsClosestZoom
	{
		get { return Math.Abs(Camera.main.orthographicSize - minZoom) < 0.1; }
	}
	
	private Vector2? _oldTouchPositionZero;
	private Vector2? _oldTouchPositionOne;
	private Vector2 _oldTouchVector;
	private float _oldTouchDistance;

    private Tweener _sizeTween;
    private Tweener _moveTween;

    private bool _isMouseDown;
	
    private void Update()
    {
	    var moveInput = false;
	    var moveVector = Vector2.zero;
	    
	    var moveDetected = false;

        if (Input.touchCount == 1)
        {
	        moveInput = true;
	        var touch = Input.GetTouch(0);
	        moveVector = touch.position;
        }

        if (moveInput)
        {
	        if (_oldTouchPositionZero != null)
	        {
		        // Movement at or below MoveDelta between frames counts as no move, so a still
		        // finger does not pan.
		        moveDetected = Vector2.Distance(moveVector, _oldTouchPositionZero.Value) > GameManager.MoveDelta;
	        }

	        if (moveDetected && GameManager.instance.TutorialIsActive == false)
	        {
		        if (_sizeTween != null)
		        {
			        _sizeTween.Kill();
		        }

		        if (_moveTween != null)
		        {
			        _moveTween.Kill();
		        }
			}

			// A drag restarts when there is no previous point or the last frame was a pinch, so
			// lifting one finger after a zoom does not make the camera jump.
			if (!_oldTouchPositionZero.HasValue || _oldTouchPositionOne.HasValue)
			{
				_oldTouchPositionZero = moveVector;
				_oldTouchPositionOne = null;
	        }
			else
			{
		        var position = transform.position;

		        if (moveDetected)
		        {
		            // Converts pixels to world units through 2·orthographicSize/pixelHeight; with
		            // size 500 and 1000 pixels high, a 10-pixel drag moves the camera 10 units
		            // opposite to the finger.
		            position = position + transform.TransformDirection
		            (
		                (_oldTouchPositionZero.Value - moveVector) * Camera.main.orthographicSize
		                /
		                (float) Camera.main.pixelHeight * 2f
		            );
		            transform.position = position;
		        }
					
				_oldTouchPositionZero = moveVector;
			}
		}
	    
	    var isZoom = false;
		isZoom = (!GameManager.instance.TutorialIsActive && Input.touchCount == 2);
		if (isZoom)
		{
			// The first pinch frame only records the finger positions; scaling starts on the next
			// frame.
			if (_oldTouchPositionOne == null)
			{
				_oldTouchPositionZero = Input.GetTouch(0).position;
				_oldTouchPositionOne = Input.GetTouch(1).position;
				_oldTouchVector = (Vector2) (_oldTouchPositionZero - _oldTouchPositionOne);
				_oldTouchDistance = _oldTouchVector.magnitude;
			}
			else
			{
				Vector2 touchZero = Input.GetTouch(0).position;
				Vector2 touchOne = Input.GetTouch(1).position;
				var diffTouchVector = touchZero - touchOne;
				var diffTouchDistance = diffTouchVector.magnitude;

				// Size scales by the ratio of old to new finger distance: spreading from 100 to
				// 200 pixels halves the size, which zooms in, before clamping.
				var zoom = Camera.main.orthographicSize * _oldTouchDistance/diffTouchDistance;

				if (zoom < minZoom)
				{
					Camera.main.orthographicSize = minZoom;
				}
				else if (zoom > maxZoom)
				{
					Camera.main.orthographicSize = maxZoom;
				}
				else
				{
					Camera.main.orthographicSize = zoom;
				}
				_oldTouchPositionZero = touchZero;
				_oldTouchPositionOne = touchOne;
				_oldTouchVector = diffTouchVector;
				_oldTouchDistance = diffTouchDistance;
			}
		}
		
        // These are the screen corners in world space; when an edge passes a limit, the camera
        // shifts by that edge's distance from the camera so the edge sits on the limit.
        var screenPointMin = (Vector2) Camera.main.ScreenToWorldPoint(new Vector3(0, 0));
        var screenPointMax = (Vector2)Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height));
        if (screenPointMin.x < MIN_X && screenPointMax.x < MAX_X)
        {
            SetX(MIN_X + Math.Abs(transform.position.x - screenPointMin.x));
        }
        if (screenPointMax.x > MAX_X && screenPointMin.x > MIN_X)
        {
            SetX(MAX_X - Math.Abs(transform.position.x - screenPointMax.x));
        }
        if (screenPointMin.y < MIN_Y)
        {
            SetY(MIN_Y + Math.Abs(transform.position.y - screenPointMin.y));
        }
        if (screenPointMax.y > MAX_Y)
        {
            SetY(MAX_Y - Math.Abs(transform.position.y - screenPointMax.y));
        }

        // Clearing both points when no gesture is active makes the next touch start a fresh drag.
        if (!moveInput && !isZoom)
        {
            _oldTouchPositionZero = null;
            _oldTouchPositionOne = null;
        }
    }
    private void SetX(float newX)
    {
        var pos = transform.position;
        pos.x = newX;
        transform.position = pos;
    }

    private void SetY(float newY)
    {
        var pos = transform.position;
        pos.y = newY;
        transform.position = pos;
    }

    public void ZoomAndMoveToPosition(Vector2 position)
    {
        var pos = (Vector3)position;
        pos.z = transform.position.z;
        // Keeps the current z and tweens x, y and the size toward minZoom over zoomTime; both
        // tweens are stored so a drag can kill them.
        _moveTween = transform.DOLocalMove(pos, zoomTime);
        _sizeTween = DOTween.To(() => Camera.main.orthographicSize, x => Camera.main.orthographicSize = x, minZoom,
            zoomTime);
    }
}
