/*
 * Creates a copy of a sprite atlas, using atlasName unchanged as both the file part of the
 * spriteatlas bundle and the SpriteAtlasCache key.
 */
using UnityEngine;
using UnityEngine.U2D;

namespace Util {
    public class SpriteAtlasCreateRequest : ExoAssetCreateRequest<SpriteAtlas> {
        public SpriteAtlasCreateRequest (string atlasName, bool isLoadFromBundle = true) {
            //For build inspector controll
            if (isLoadFromBundle) {
                ExoAssetControl.Instance.StartCoroutine (CreateAssetAsync (atlasName, "spriteatlas"));
                return;
            }
            CreatedAsset = GameObject.Instantiate (ExoAssetControl.Instance.SpriteAtlasCache[atlasName]);
        }
    }
}
