// Stands in for Unity's UnityEngine.ColorUtility: parses HTML hex colours ("#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA").
using System.Globalization;

namespace UnityEngine
{
    public static class ColorUtility
    {
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(1f, 1f, 1f, 1f);
            // Only the '#' hex forms are read here; Unity also accepts colour names such as "red"
            // without a '#', which this stub rejects.
            if (string.IsNullOrEmpty(htmlString) || htmlString[0] != '#') return false;

            string hex = htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                string wide = "";
                foreach (char c in hex) wide += new string(c, 2);
                hex = wide;
            }
            if (hex.Length != 6 && hex.Length != 8) return false;

            uint value;
            if (!uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value)) return false;
            if (hex.Length == 6) value = (value << 8) | 0xFF;

            color = new Color(((value >> 24) & 0xFF) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
            return true;
        }
    }
}
