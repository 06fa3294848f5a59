// Stand-in for the NGUI UI toolkit's widgets and panels: they hold their values; nothing is drawn.
// A label prints its new text when the Host asks for it (Host.EchoLabels). A panel's clip area is
// a view of clipSize centred on the panel's position plus its offset; moving it runs onClipMove.
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour {
    public class AnchorPoint {
        public int absolute;
    }

    public AnchorPoint topAnchor = new AnchorPoint();
    public AnchorPoint bottomAnchor = new AnchorPoint();

    /// <summary>The rect sits between its top and bottom anchors: its centre moves to their middle.</summary>
    public void UpdateAnchors() {
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(p.x, (topAnchor.absolute + bottomAnchor.absolute) / 2f, p.z);
    }
}

public class UIWidget : UIRect { }

public class UILabel : UIWidget {
    string _text = string.Empty;

    public string text {
        get { return _text; }
        set {
            if (Host.EchoLabels && value != _text) Console.WriteLine("[" + name + "] " + value);
            _text = value;
        }
    }
}

public class UISprite : UIWidget {
    public string spriteName { get; set; }
}

public class UITexture : UIWidget {
    public Texture mainTexture { get; set; }
}

public class UIPanel : UIRect {
    public delegate void OnClippingMoved(UIPanel panel);

    public OnClippingMoved onClipMove;
    public Vector3 clipSize = new Vector3(1000f, 600f, 0f);
    Vector3 _clipOffset;

    /// <summary>Bottom-left, top-left, top-right, bottom-right.</summary>
    public Vector3[] worldCorners {
        get {
            Vector3 c = transform.position + _clipOffset, h = clipSize * 0.5f;
            return new Vector3[] {
                new Vector3(c.x - h.x, c.y - h.y, c.z), new Vector3(c.x - h.x, c.y + h.y, c.z),
                new Vector3(c.x + h.x, c.y + h.y, c.z), new Vector3(c.x + h.x, c.y - h.y, c.z)
            };
        }
    }

    public bool IsVisible(UIWidget w) {
        Vector3[] c = worldCorners;
        Vector3 p = w.transform.position;
        return p.x >= c[0].x && p.x <= c[2].x && p.y >= c[0].y && p.y <= c[2].y;
    }

    /// <summary>Moves the view so its centre is at the world point.</summary>
    internal void MoveView(Vector3 center) {
        _clipOffset = center - transform.position;
        if (onClipMove != null) onClipMove(this);
    }
}
