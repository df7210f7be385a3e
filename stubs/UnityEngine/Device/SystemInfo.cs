// Stands in for Unity's UnityEngine.SystemInfo: describes this machine (a headless desktop) from .NET's environment.
using System;

namespace UnityEngine
{
    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public enum OperatingSystemFamily { Other, MacOSX, Windows, Linux }

    public static class SystemInfo
    {
        static string _deviceUniqueIdentifier;

        /// <summary>
        /// A fixed "Headless" here; Unity reports the device's model.
        /// </summary>
        public static string deviceModel { get { return "Headless"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }

        public static string deviceUniqueIdentifier
        {
            get
            {
                if (_deviceUniqueIdentifier == null)
                {
                    string id = Environment.MachineName + "/" + Environment.UserName;
                    using (var sha = System.Security.Cryptography.SHA1.Create())
                        _deviceUniqueIdentifier = BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(id))).Replace("-", "").ToLowerInvariant();
                }
                return _deviceUniqueIdentifier;
            }
        }

        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static string graphicsDeviceVendor { get { return "Unity Technologies"; } }
        public static string graphicsDeviceVersion { get { return "NULL 1.0 [1.0]"; } }
        /// <summary>
        /// Always 0 here; Unity reports the graphics memory in megabytes.
        /// </summary>
        public static int graphicsMemorySize { get { return 0; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }

        public static OperatingSystemFamily operatingSystemFamily
        {
            get
            {
                if (OperatingSystem.IsWindows()) return OperatingSystemFamily.Windows;
                if (OperatingSystem.IsLinux()) return OperatingSystemFamily.Linux;
                if (OperatingSystem.IsMacOS()) return OperatingSystemFamily.MacOSX;
                return OperatingSystemFamily.Other;
            }
        }

        public static int processorCount { get { return Environment.ProcessorCount; } }
        /// <summary>
        /// Always 0 here; Unity reports the processor frequency in MHz.
        /// </summary>
        public static int processorFrequency { get { return 0; } }
        public static string processorType { get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
    }
}
