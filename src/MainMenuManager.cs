using UnityEngine;

/// <summary>
/// The menu scene's start. Once per run it loads the save, or starts a new profile when there is
/// none that loads; then it initializes every sheet and shows the first.
/// </summary>
public class MainMenuManager : MonoBehaviour {
    public MenuSheetManager Manager;
    public APIManager API;
    public GameDataProperties Data;
    public MenuSheet[] Sheets;

    LocalPlayer _local;

    void Start() {
        _local = LocalPlayer.Instance();
        if (!_local.SaveGameLoaded) {
            if (_local.Load(Data)) {
                Debug.Log("Save game loaded");
            }
            else {
                Debug.Log("New profile");
                _local.InitializeProfile(Data);
            }
            _local.SaveGameLoaded = true;
        }

        foreach (MenuSheet sheet in Sheets) {
            sheet.Initialize(Manager, API, _local, Data);
        }
        Manager.ActivateSheet(Sheets[0]);
    }
}
