using UnityEngine;

/// <summary> The device's id: names the user's save on the server. </summary>
public static class DeviceIdentifier
{
    public static string DeviceId
    {
        get { return SystemInfo.deviceUniqueIdentifier; }
    }
}
