/*
 * Applies one mip-map bias to each listed texture once, at start.
 */
using UnityEngine;

public class TextureMipMapBias : MonoBehaviour {
    public Texture[] Textures;
    public float Bias;

    void Start() {
        foreach(Texture t in Textures) {
            t.mipMapBias = Bias;
        }
    }
}
