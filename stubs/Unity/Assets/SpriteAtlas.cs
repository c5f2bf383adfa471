// Stand-in for Unity: UnityEngine.U2D.SpriteAtlas. The atlas knows its sprites by name only (it is
// loaded from a JSON asset bundle: { "sprites": ["name", ...] }); GetSprite hands out a blank sprite.
using System;
using System.Linq;

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        string[] sprites = new string[0];

        /// <summary>A blank sprite named name if the atlas holds that sprite, else null.</summary>
        public Sprite GetSprite(string name)
        {
            if (sprites == null || !sprites.Contains(name, StringComparer.Ordinal)) return null;
            return new Sprite { name = name };
        }
    }
}
