// Stand-in for Unity's UnityEngine.TextAsset: a text file asset (Resources.Load, or made by the host for a scene).
namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly string m_text;

        public TextAsset() : this("") { }

        public TextAsset(string text) { m_text = text ?? ""; }

        public string text { get { return m_text; } }

        public override string ToString() { return m_text; }
    }
}
