/*
 * Editor helper that places four corner marker objects around a Building's footprint and hides
 * them once play starts. Because the class runs in edit mode, Awake and Start also run in the
 * editor, and both fetch the Building from the same GameObject so that RepositionCorners has it
 * once either has run. RepositionCorners moves the markers only while running inside the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CornersPositioner : MonoBehaviour
{
    public GameObject leftCorner;
    public GameObject rightCorner;
	public GameObject topCorner;
	public GameObject bottomCorner;

	private Building building;

	void Awake ()
	{
		if(building == null)
		{
			building = gameObject.GetComponent<Building>();
		}
	}

	void Start ()
    {
        if(Application.isPlaying)
        {
            leftCorner.SetActive(false);
            rightCorner.SetActive(false);
			topCorner.SetActive(false);
			bottomCorner.SetActive(false);
        }

		if(building == null)
		{
			building = gameObject.GetComponent<Building>();
		}
    }

	public void RepositionCorners()
    {
        if (Application.isEditor)
        {
            // Offsets are half the footprint minus one cell, 0.72 per X cell and 0.36 per Y cell;
            // for sizeX 3 the left corner sits at -0.72 and for sizeY 3 the top corner at 0.36.
            leftCorner.transform.localPosition = new Vector2(-(building.sizeX - 1) * 0.72f / 2, 0);
            rightCorner.transform.localPosition = new Vector2((building.sizeX - 1) * 0.72f / 2, 0);
            topCorner.transform.localPosition = new Vector2(0, (building.sizeY - 1) * 0.36f / 2);
            bottomCorner.transform.localPosition = new Vector2(0, -(building.sizeY - 1)*0.36f / 2);
        }
    }
}
