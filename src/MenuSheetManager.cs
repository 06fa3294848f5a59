using System.Collections;
using UnityEngine;

/// <summary>
/// Switches the menu's sheets: the shown one fades out, then the new one fades in. Owns the
/// notification line.
/// </summary>
public class MenuSheetManager : MonoBehaviour {
    public SSNotification Notification;
    public float FadeTime = 0.25f;

    MenuSheet _active;
    bool _fading;

    // A request made while sheets are fading is dropped.
    public void ActivateSheet(MenuSheet sheet) {
        if (_fading || sheet == _active) return;
        _fading = true;
        StartCoroutine(Fade(_active, sheet));
        _active = sheet;
    }

    IEnumerator Fade(MenuSheet from, MenuSheet to) {
        if (from != null) {
            from.OnFadeOutStarted();
            yield return new WaitForSeconds(FadeTime);
            from.DeactivateSheet();
        }
        to.ActivateSheet();
        to.OnFadeInStarted();
        yield return new WaitForSeconds(FadeTime);
        _fading = false;
        to.OnFadeInCompleted();
    }
}
