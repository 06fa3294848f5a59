using UnityEngine;

/// <summary>
/// The menu scene's start. Once per run it loads the save, or starts a new profile when there is
/// none that loads; then it initializes every sheet and the leaderboards, and shows the first sheet.
/// </summary>
public class MainMenuManager : MonoBehaviour {
    public MenuSheetManager Manager;
    public APIManager API;
    public GameDataProperties Data;
    public MenuSheet[] Sheets;
    public LeaderboardManager Leaderboards;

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
        if (Leaderboards != null) Leaderboards.Initialize(API);
        Manager.ActivateSheet(Sheets[0]);
    }
}
