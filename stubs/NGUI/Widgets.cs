// Stand-in for the NGUI UI toolkit's widgets: they hold their values; nothing is drawn. A label
// prints its new text when the Host asks for it (Host.EchoLabels).
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour { }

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

public class UISprite : UIWidget { }
