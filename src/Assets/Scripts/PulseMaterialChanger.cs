/*
 * Swaps a renderer's material for the shared pulse material and back again; the original material
 * is cached on the first swap, and its texture is carried over.
 */
using UnityEngine;

public class PulseMaterialChanger : MonoBehaviour
{
    private Material _nativeMaterial;
    private bool isPulsing = false;
	public MeshRenderer changeObject;
	private bool firstUpdate = true;

	public void Update(){
		// If pulsing began before the first frame, the pulse material is applied once more on that
		// frame.
		if (firstUpdate && isPulsing) {
			firstUpdate = false;

			SetPulseMaterial ();
		}
	}

    private void SaveNativeMaterial()
    {
        // Сохраняем материал, его оттенок до того, как пульсировать.
        if (_nativeMaterial == null)
        {
            _nativeMaterial = changeObject.material;
        }
    }

    public void SetPulseMaterial()
    {
        isPulsing = true;
        SaveNativeMaterial();
        changeObject.material = GameManager.instance.moveBuildingMaterial;
        changeObject.material.mainTexture = _nativeMaterial.mainTexture;
    }
    public void SetNativeMaterial()
    {
        isPulsing = false;
        changeObject.material = _nativeMaterial;
    }
}
