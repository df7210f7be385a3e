/*
 * Keeps a tutorial arrow in the GUI canvas positioned over one bound target: a building, a GUI
 * element path, an animal or a scene object name. Each Bind method clears the other targets, sets
 * the rotation, activates the arrow, sets TutorialEngine.ArrowIsPointing and calls Update at once,
 * so the arrow is placed without waiting a frame. Update then repositions it every frame.
 * Disabling the arrow drops all bindings and clears the flag.
 */
using System;
using Tutorial;
using Random = System.Random;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TutorialArrow : MonoBehaviour
{
    /// <summary>
    /// The Bind methods leave one target set; Update checks building, GUI element, animal and scene
    /// object in that order.
    /// </summary>
    private Building _bindedBuilding;
    private Animal _bindedAnimal;
    private string _bindedGuiElement;
    private string _bindedDungeonElement;

    private void Update()
    {
        if (_bindedBuilding != null)
        {
            // The anchor is the TutorialArrowPosition child, else TopCorner, else the building's
            // own position.
            Transform visiblePart = _bindedBuilding.transform.Find("TopCorner");
            Transform arrowPositionPart = _bindedBuilding.transform.Find("TutorialArrowPosition");

            Vector2 position;
            if (arrowPositionPart != null)
            {
                // World point to screen through the main camera, then to a local point in the GUI
                // RectTransform.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(GameManager.instance.GUI.transform as RectTransform, Camera.main.WorldToScreenPoint(arrowPositionPart.parent.TransformPoint(arrowPositionPart.localPosition)), Camera.main, out position);
            }
            else if (visiblePart != null)
            {
               
                RectTransformUtility.ScreenPointToLocalPointInRectangle(GameManager.instance.GUI.transform as RectTransform, Camera.main.WorldToScreenPoint(visiblePart.parent.TransformPoint(visiblePart.localPosition)),Camera.main,  out position);
            }
            else
            {
                RectTransformUtility.ScreenPointToLocalPointInRectangle(GameManager.instance.GUI.transform as RectTransform, Camera.main.WorldToScreenPoint(_bindedBuilding.transform.parent.TransformPoint(_bindedBuilding.transform.localPosition)),Camera.main,  out position);
            }

            transform.localPosition = position;
            // Moves the arrow to the end of its siblings so it draws above them.
            transform.SetAsLastSibling();
        }
        else if (_bindedGuiElement != null)
        {
            // Path relative to the GUI root; if nothing is found, the arrow stays where it was.
            RectTransform rt = GameManager.instance.GUI.transform.Find(_bindedGuiElement) as RectTransform;
            
            if (rt != null)
            {
                Vector3[] v = new Vector3[4];
                rt.GetLocalCorners(v);
                Vector3 point;
                
                // A quaternion z near 1 means about 180 degrees around Z. The flipped arrow
                // targets the middle of the bottom edge, the unflipped one the middle of the top
                // edge. For a 100×40 centered rect this gives (0,-20) or (0,20).
                if (System.Math.Abs(transform.rotation.z - 1) < 0.1f)
                {
                    point = new Vector3((v[1].x + v[2].x)/2 , v[0].y, v[0].z);
                }
                else
                {
                    point = new Vector3((v[1].x + v[2].x) / 2, v[2].y, v[0].z);
                }
                
                // Adding rt.localPosition moves the corner point into rt.parent's space, which the
                // helper then maps into the GUI object's space.
                transform.localPosition = Helpers.ConvertLocalGUIPointInObjectToOtherObject(rt.parent, point + rt.localPosition, GameManager.instance.GUI.gameObject);
                transform.SetAsLastSibling();
            }
        }
        else if (_bindedAnimal != null)
        {
            // Unlike buildings, animals have no fallback anchor.
            Transform visiblePart = _bindedAnimal.transform.Find("TutorialArrowPosition");
        
            Vector2 position;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(GameManager.instance.GUI.transform as RectTransform, Camera.main.WorldToScreenPoint(visiblePart.parent.TransformPoint(visiblePart.localPosition)), Camera.main, out position);
            transform.localPosition = position;
            transform.SetAsLastSibling();
        }
        else if (_bindedDungeonElement != null)
        {
            // Looks the object up by name in the scene every frame.
            Transform visiblePart = GameObject.Find(_bindedDungeonElement).transform;

            Vector2 position;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(GameManager.instance.GUI.transform as RectTransform, Camera.main.WorldToScreenPoint(visiblePart.parent.TransformPoint(visiblePart.localPosition)), Camera.main, out position);

            transform.localPosition = position;
            transform.SetAsLastSibling();
        }
    }

    private void OnDisable()
    {
        Debug.Log("Arrow disabled");
        // Clearing the bindings lets a later Bind with the same target get past its equality
        // check.
        _bindedBuilding = null;
        _bindedGuiElement = null;
        _bindedDungeonElement = null;
        _bindedAnimal = null;
        GameManager.instance.TutorialEngine.ArrowIsPointing = false;
    }

    public void BindToBuilding(Building building, bool moveCamera = true)
    {
        Debug.Log("Arrow to building");
        
        // Rebinding the same building returns early, so the camera does not move again.
        if (_bindedBuilding == building)
        {
            return;
        }

        _bindedBuilding = building;
        _bindedAnimal = null;
        _bindedGuiElement = null;
        _bindedDungeonElement = null;
        transform.rotation = Quaternion.Euler(0, 0, 0);
        
        gameObject.SetActive(true);
        GameManager.instance.TutorialEngine.ArrowIsPointing = true;
        Update();
        
        if (moveCamera)
        {
            // Centers the view on the building unless moveCamera is false.
            GameManager.instance.background.MoveToPosition(building.transform.parent.TransformPoint(building.transform.localPosition));
        }
    }

    public void BindToGuiElement(string element, int rotation)
    {
        Debug.Log("Arrow to " + element);
        if (_bindedGuiElement == element)
        {
            return;
        }

        _bindedBuilding = null;
        _bindedAnimal = null;
        _bindedGuiElement = element;
        _bindedDungeonElement = null;
        // Degrees around Z; 180 makes Update aim at the element's bottom edge.
        transform.rotation = Quaternion.Euler(0, 0, rotation);
        
        gameObject.SetActive(true);
        GameManager.instance.TutorialEngine.ArrowIsPointing = true;
        Update();
    }

    public void BindToDungeonElement(string element, int rotation)
    {
        Debug.Log("Arrow to " + element);
        if (_bindedGuiElement == element)
        {
            return;
        }

        _bindedBuilding = null;
        _bindedAnimal = null;
        _bindedGuiElement = null;
        _bindedDungeonElement = element;
        transform.rotation = Quaternion.Euler(0, 0, rotation);
        
        gameObject.SetActive(true);
        GameManager.instance.TutorialEngine.ArrowIsPointing = true;
        Update();
    }

    public void BindToAnimal(Animal animal)
    {
        Debug.Log("Arrow to animal");
        
        if (_bindedAnimal == animal)
        {
            return;
        }

        _bindedBuilding = null;
        _bindedAnimal = animal;
        _bindedGuiElement = null;
        _bindedDungeonElement = null;
        transform.rotation = Quaternion.Euler(0, 0, 0);
        
        gameObject.SetActive(true);
        GameManager.instance.TutorialEngine.ArrowIsPointing = true;
        Update();
        // The camera centers on the animal's building, not on the animal.
        GameManager.instance.background.MoveToPosition(animal.building.transform.parent.TransformPoint(animal.building.transform.localPosition));
    }
}
