using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// One page of the menu. The manager shows it (ActivateSheet, then the fade-in hooks) and hides it
/// (the fade-out hook, then DeactivateSheet). It takes input only once faded in. Next goes to
/// NextSheet; a sheet with none starts the level named in PTSGlobals.NextLevelName.
/// </summary>
public class MenuSheet : MonoBehaviour {
    public MenuSheet PrevSheet;
    public MenuSheet NextSheet;

    protected MenuSheetManager _manager;
    protected APIManager _api;
    protected LocalPlayer _local;
    protected GameDataProperties _data;
    protected bool _sheetVisible;

    protected virtual void Awake() { }

    protected virtual void Start() { }

    protected virtual void Update() { }

    public virtual void Initialize(MenuSheetManager mgr, APIManager api, LocalPlayer local, GameDataProperties gd) {
        _manager = mgr;
        _api = api;
        _local = local;
        _data = gd;
        gameObject.SetActive(false);
    }

    public virtual void ActivateSheet() {
        _sheetVisible = false;
        gameObject.SetActive(true);
    }

    public virtual void DeactivateSheet() {
        _sheetVisible = false;
        gameObject.SetActive(false);
    }

    public virtual void OnFadeInStarted() { }

    public virtual void OnFadeInCompleted() {
        _sheetVisible = true;
    }

    public virtual void OnFadeOutStarted() {
        _sheetVisible = false;
    }

    public virtual void OnPrevButton() {
        if (PrevSheet != null) _manager.ActivateSheet(PrevSheet);
    }

    public virtual void OnNextButton() {
        if (NextSheet != null) {
            _manager.ActivateSheet(NextSheet);
        }
        else {
            SceneManager.LoadScene("LevelLoader");
        }
    }
}
