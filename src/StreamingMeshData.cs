using System;

/// <summary>
/// A body mesh streamed in for the menu preview, and the child it goes on (empty: the child named
/// as the asset).
/// </summary>
[Serializable]
public class StreamingMeshData {
    public string BodyAsset;
    public string BodyMeshObject;
}
