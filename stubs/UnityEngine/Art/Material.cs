// Stands in for Unity's UnityEngine.Material: a placeholder that holds its main texture and colour; nothing is drawn.
namespace UnityEngine
{
    public class Material : Object
    {
        internal Material() { }

        public Texture mainTexture { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
