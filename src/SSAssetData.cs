using UnityEngine;

/// <summary>
/// A streamed asset request: its name, and the asset once loaded.
/// </summary>
public class SSAssetData {
    public string name;
    public Object asset;

    public Texture2D AsTexture2D {
        get { return asset as Texture2D; }
    }

    public Mesh AsMesh {
        get { return asset as Mesh; }
    }
}
