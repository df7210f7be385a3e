// Stands in for Unity's renderers (Renderer, SpriteRenderer, MeshRenderer): they hold their drawing settings; nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material _material;
        bool _hasMaterial;

        public bool enabled = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";

        // Unity always gives a renderer a material; here a blank placeholder until one is set.
        public Material material
        {
            get
            {
                if (!_hasMaterial) { _material = new Material(); _hasMaterial = true; }
                return _material;
            }
            set { _material = value; _hasMaterial = true; }
        }

        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                Bounds local = sprite.bounds;
                Vector3 scale = transform.lossyScale;
                Vector3 size = Vector3.Scale(local.size, new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
                return new Bounds(transform.TransformPoint(local.center), size);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}
