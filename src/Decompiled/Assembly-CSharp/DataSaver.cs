using System;
using System.IO;
using UnityEngine;

/// <summary> Saves: JSON of the object's fields, compressed; kept in a file and sent to the server. </summary>
public static class DataSaver
{
    public const string START_LOCATION_NAME = "start_buildings.json";

    public static string SerializeData(object data)
    {
        return StringCompressor.CompressString(JsonUtility.ToJson(data));
    }

    // Throws when the string is not a save.
    public static T DeserializeData<T>(string encodedData)
    {
        T data = JsonUtility.FromJson<T>(StringCompressor.DecompressString(encodedData));
        if (data == null)
            throw new FormatException("Empty save");
        return data;
    }

    public static void Save(GameState gameState, string saveName, bool localOnly)
    {
        string encodedState = SerializeData(gameState);
        File.WriteAllText(GetPath(saveName), encodedState);

        if (!localOnly && GameManager.instance != null)
            GameManager.instance.ServerActions.SendSaveToServer(encodedState, downloadHandler => { });
    }

    public static string LoadLocalSaveString(string saveName)
    {
        string path = GetPath(saveName);
        return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
    }

    // The start map editor: records in the form of the start_buildings configuration table.
    public static void saveStartLocation(string json)
    {
        File.WriteAllText(GetPath(START_LOCATION_NAME), json);
        Debug.Log("Start location saved to " + GetPath(START_LOCATION_NAME));
    }

    private static string GetPath(string fileName)
    {
        return Path.Combine(Application.persistentDataPath, fileName);
    }
}
