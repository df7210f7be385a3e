// Stands in for Unity's download handlers: DownloadHandler keeps the body a UnityWebRequest received;
// DownloadHandlerTexture turns it into a blank placeholder Texture2D (nothing is decoded or drawn).
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal volatile byte[] m_data;

        public byte[] data { get { return m_data; } }

        public string text { get { return m_data == null ? "" : Encoding.UTF8.GetString(m_data); } }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D _texture;

        public Texture2D texture
        {
            get
            {
                if (_texture == null)
                {
                    byte[] d = m_data;
                    // A PNG header gives the picture's size; anything else is a 1x1 placeholder.
                    bool png = d != null && d.Length >= 24 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G';
                    _texture = png ? new Texture2D(BigEndian(d, 16), BigEndian(d, 20)) : new Texture2D(1, 1);
                }
                return _texture;
            }
        }

        static int BigEndian(byte[] d, int at) { return (d[at] << 24) | (d[at + 1] << 16) | (d[at + 2] << 8) | d[at + 3]; }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            if (!www.isDone) throw new InvalidOperationException("Cannot get content from an unfinished UnityWebRequest object");
            var handler = www.downloadHandler as DownloadHandlerTexture;
            if (handler == null) throw new InvalidOperationException("Cannot get content from a UnityWebRequest without a DownloadHandlerTexture");
            return handler.texture;
        }
    }
}
