/*
 * Holds a serializable snapshot of the screen, device, graphics, processor and memory details
 * Unity reports, filled in by setSystemInformation. Until that call, every field keeps its default
 * value. Enum and numeric values are stored as strings, except the time and the screen size.
 */
using System;
using UnityEngine;

[Serializable]
public class SystemInfoContainer
{
    public long localTime;
    public string language;
    public int screenWidth;
    public int screenHeight;
    public string deviceModel;
    public string deviceName;
    public string deviceType;
    public string deviceUniqueIdentifier;
    public string graphicsDeviceName;
    public string graphicsDeviceVendor;
    public string graphicsDeviceVersion;
    public string graphicsMemorySize;
    public string operatingSystem;
    public string operatingSystemFamily;
    public string processorCount;
    public string processorFrequency;
    public string processorType;
    public string systemMemorySize;

    public void setSystemInformation()
    {
        // ToFileTimeUtc stores a UTC Windows file time in 100-nanosecond ticks, not local
        // wall-clock time, despite the field name.
        localTime = DateTime.Now.ToFileTimeUtc();
        // Stores the enum name, such as English, rather than a locale code.
        language = Application.systemLanguage.ToString();
        screenWidth = Screen.width;
        screenHeight = Screen.height;
        deviceModel = SystemInfo.deviceModel;
        deviceName = SystemInfo.deviceName;
        deviceType = SystemInfo.deviceType.ToString();
        deviceUniqueIdentifier = SystemInfo.deviceUniqueIdentifier;
        graphicsDeviceName = SystemInfo.graphicsDeviceName;
        graphicsDeviceVendor = SystemInfo.graphicsDeviceVendor;
        graphicsDeviceVersion = SystemInfo.graphicsDeviceVersion;
        // graphicsMemorySize and systemMemorySize are megabyte counts kept as strings.
        graphicsMemorySize = SystemInfo.graphicsMemorySize.ToString();
        operatingSystem = SystemInfo.operatingSystem;
        operatingSystemFamily = SystemInfo.operatingSystemFamily.ToString();
        processorCount = SystemInfo.processorCount.ToString();
        processorFrequency = SystemInfo.processorFrequency.ToString();
        processorType = SystemInfo.processorType;
        systemMemorySize = SystemInfo.systemMemorySize.ToString();
    }
}
