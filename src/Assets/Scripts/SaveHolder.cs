using UnityEngine;

/// <summary> Keeps the user's save and ids from the Preloader for the game scene. </summary>
public class SaveHolder : MonoBehaviour
{
    public static SaveHolder instance;

    public string startSave;
    public string save;
    public long UserDBId;
    public long UserFBId;

    public bool HasStartSave
    {
        get { return !string.IsNullOrEmpty(startSave); }
    }

    private void Awake()
    {
        instance = this;
    }
}
