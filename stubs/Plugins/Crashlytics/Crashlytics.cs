// Stands in for Fabric Crashlytics (Fabric.Crashlytics), a crash-reporting service: it records the user
// identifier and the keys the game sets, and sends nothing.
using System.Collections.Generic;

namespace Fabric.Crashlytics
{
    public static class Crashlytics
    {
        public static string userIdentifier;
        public static readonly Dictionary<string, string> keyValues = new Dictionary<string, string>();

        public static void SetUserIdentifier(string identifier)
        {
            userIdentifier = identifier;
        }

        public static void SetKeyValue(string key, string value)
        {
            keyValues[key] = value;
        }
    }
}
