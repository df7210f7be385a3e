// Stands in for Unity's UnityEngine.WWWForm: fields sent as an application/x-www-form-urlencoded body.
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly StringBuilder _body = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            if (_body.Length > 0) _body.Append('&');
            _body.Append(WWW.EscapeURL(fieldName)).Append('=').Append(WWW.EscapeURL(value));
        }

        public byte[] data { get { return Encoding.UTF8.GetBytes(_body.ToString()); } }
    }

    // Stands in for Unity's UnityEngine.WWW: only its URL escaping is used.
    public class WWW
    {
        // Percent-encodes as UTF-8, spaces as '+'.
        public static string EscapeURL(string s)
        {
            return System.Uri.EscapeDataString(s).Replace("%20", "+");
        }
    }
}
