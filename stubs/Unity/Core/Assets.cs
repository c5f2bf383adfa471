// Stand-in for Unity: art assets as blank placeholders (no pixels), known by name only.
namespace UnityEngine
{
    public class Texture : Object
    {
    }

    public class RenderTexture : Texture
    {
    }

    public class Sprite : Object
    {
    }
}
