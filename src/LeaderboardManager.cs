/*
 * Holds several leaderboards in a centring scroll view; on the first frame it centres the first
 * one, and whenever centring finishes it initializes the leaderboard now centred with the stored
 * API object. Initialize must therefore run before centring first completes.
 */
using UnityEngine;

public class LeaderboardManager : MonoBehaviour {
	
	public Leaderboard[] Leaderboards;
	public UIScrollView View;
	public UICenterOnChild CoC;
    private APIManager _api;
	
	// Use this for initialization
	void Awake() {
		CoC.onFinished+=OnCenterLeaderboard;
	
	}
    void Start() {
	}
	// Update is called once per frame
	bool _init = true;
	void Update () {
		if(_init) {
			_init = false;
			if(Leaderboards.Length > 0) CoC.CenterOn(Leaderboards[0].transform);
		}
	}

    public void Initialize(APIManager api) {
        _api = api;
    }

	void OnCenterLeaderboard() {
		foreach(Leaderboard l in Leaderboards) {
			if(l.gameObject == CoC.centeredObject) {
				l.Initialize(_api);
				break;
			}
		}
	}
}
