/*
 * Shows a paged leaderboard in a recycling wrap table, fetching rows 24 at a time from URL as the
 * player scrolls. Rows are cached in _chunk by absolute rank, while the table works with indices
 * relative to _rowBase, so each conversion adds or subtracts _rowBase. Initialize sends the first
 * query, InitializeItem runs as rows come into view and asks for the neighbouring block when it
 * reaches an unloaded edge, and the response handlers store rows and widen the table range. The
 * active Loading object acts as a lock, so SendQuery lets only one request out at a time. The Show
 * Me toggle swaps between the top of the board and a window centred on the player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Leaderboard : MonoBehaviour {
    /// <summary>
    /// Width of the fetchable rank window: the top view spans ranks 0 to 2000, and the Show Me view
    /// spans 1000 ranks either side of the player.
    /// </summary>
    private static int MAXROWS = 2000;

    public SSWrapTable Wrap;
    public string URL;
	public GameObject Loading;
    public UILabel ShowMe;

    protected APIManager _api;
    protected bool _showMe = false;
    protected Profile _profile;

    /// <summary>
    /// _rowHigh and _rowLow bound which absolute ranks may still be fetched; _rowBase is the
    /// absolute rank shown at wrap index 0.
    /// </summary>
    protected int _rowHigh;
    protected int _rowLow;
    protected int _rowBase;

    /// <summary>
    /// Row cache keyed by absolute rank; a rank that has not been loaded reads as null.
    /// </summary>
    protected SSChunkList<IList> _chunk = new SSChunkList<IList>(5, 24);

    void Awake() {
        Wrap.maxIndex = -1;
        Wrap.onInitializeItem += InitializeItem;
    }

    public void Initialize(APIManager api) {
        // Only the first call runs; later calls, for example each time this board is centred
        // again, keep the data already loaded.
        if(_api != null) return;

        this._profile = LocalPlayer.Instance().ActiveProfile;
        _rowHigh = MAXROWS;
        ShowMe.enabled = true;

        _api = api;
		LeaderboardRequestContext cx = new LeaderboardRequestContext();
        cx.Count = 24;
        cx.Offset = 0;
        // The query path is offset-count, so the first page is URL/0-24/.
        SendQuery(URL + "/" + cx.Offset.ToString() + "-" + cx.Count.ToString() + "/", cx);
    }

    protected void SendQuery(string query, LeaderboardRequestContext context, APIManager._ResponseCallback callback = null) {
        // A pending request keeps Loading active, so this query is dropped rather than queued; the
        // next InitializeItem call at the same edge tries again.
        if(this.Loading.activeSelf) return;

        Loading.SetActive(true);
		ShowMe.gameObject.SetActive(false);
		if(callback == null) _api.SendDuxRequest(query, null, OnDataReceived, context);
		else _api.SendDuxRequest(query, null, callback, context);
    }

    void Start() {
        Loading.SetActive(false);
		ShowMe.gameObject.SetActive(false);
 	}

	void Update () {

    }

    private void InitializeItem(GameObject go, int wrapIndex, int realIndex) {
        UILabel name = go.transform.GetChild(0).GetComponent<UILabel>();
        UILabel value = go.transform.GetChild(1).GetComponent<UILabel>();
        if(_api == null) {
            name.text = string.Empty;
            value.text = string.Empty;
            return;
        }

        // Converts the table's relative index to an absolute rank, e.g. _rowBase 500 and realIndex
        // 3 give rank 503, displayed as 504 because ranks are shown one-based.
        realIndex+=this._rowBase;

        IList row = _chunk[realIndex];
        if(row != null)  {
            // Each row holds the name at [0] and the value at [1]; the player's own row is tinted
            // yellow when the profile is registered (ID above 0) and the name matches.
            if(_profile != null && _profile.ID > 0 && _profile.Name == row[0].ToString()) {
                name.text = "[ffff00]" + (realIndex+1).ToString() + ". " + row[0].ToString() + "[-]";
                value.text = FormatValue(row[1]);
            }
            else {
                name.text = (realIndex+1).ToString() + ". " + row[0].ToString();
                value.text = FormatValue(row[1]);
            }
        }
        else {
            name.text = string.Empty;
            value.text = string.Empty;
        }

        // An unloaded next rank means this is the last cached row, so the 24 rows after it are
        // fetched unless the window's upper bound is reached; e.g. rank 23 requests URL/24-24/.
        if(_chunk[realIndex + 1] == null) {  // end of chunk
            if(realIndex < this._rowHigh) {
				LeaderboardRequestContext cx = new LeaderboardRequestContext();
                cx.Count = 24;
                cx.Offset = realIndex + 1;
                SendQuery(URL + "/" + cx.Offset.ToString() + "-" + cx.Count.ToString() + "/", cx);
            }
        }
        else if(Wrap.minIndex > 0 && realIndex == Wrap.minIndex + this._rowBase && realIndex > this._rowLow) {  // beginning of chunk
			// At the first row of the table range, while still above _rowLow, the 24 rows before
			// it are fetched, clamped at rank 0; e.g. rank 510 requests URL/486-24/.
			LeaderboardRequestContext cx = new LeaderboardRequestContext();
            cx.Count = 24;
            cx.Offset = realIndex - 24;
            if(cx.Offset < 0) cx.Offset = 0;
            SendQuery(URL + "/" + cx.Offset.ToString() + "-" + cx.Count.ToString() + "/", cx);
        }
    }

    /// <summary>
    /// Turns a row's value into display text; subclasses override it to add units.
    /// </summary>
    protected virtual string FormatValue(object value) {
        return value.ToString();
    }

    private void OnDataReceived(APIResponse r) {
		if(r.IsResponseSuccess()) {
			IList scores = r.Data as IList;
            if(scores.Count > 0) {
                LeaderboardRequestContext cx = r.Context as LeaderboardRequestContext;
                // Rows are written from the offset the request was made with, which comes back in
                // the response context.
                int i = cx.Offset;
				foreach(object item in scores) {
					IList row = item as IList;
                    _chunk[i] = row;
                    i++;
				}
                // The table range becomes the cached span around this offset, shifted into
                // relative indices.
                this.Wrap.minIndex = _chunk.GetMinIndex(cx.Offset) - this._rowBase;
                this.Wrap.maxIndex = _chunk.GetMaxIndex(cx.Offset) - this._rowBase;
				Wrap.RefreshData();
			}
		}

		// Also runs when the reply failed or was empty, which releases the loading lock.
		Loading.SetActive(false);
		ShowMe.gameObject.SetActive(true);
    }

    public void OnShowMeToggle() {  // called from UI button!!!
        // Only registered profiles (ID above 0) can jump to their own rank.
        if(this._profile == null) return;
        if(_profile.ID <= 0) return;

        bool prev =  _showMe;
        _showMe = !_showMe;
        if(prev != _showMe) {
            if(_showMe) {
                ShowMe.text = "Show Top";
                // The button now offers the opposite view; the player query is URL/ID/ and its
                // reply reports its own starting rank.
                SendQuery(URL + "/" + _profile.ID + "/", new LeaderboardRequestContext(), OnDataReceivedShowMe);
            }
            else {
                ShowMe.text = "Show Me";
				LeaderboardRequestContext cx = new LeaderboardRequestContext();
                cx.Count = 24;
                cx.Offset = 0;
                SendQuery(URL + "/" + cx.Offset.ToString() + "-" + cx.Count.ToString() + "/", cx, OnDataReceivedTop);
            }
        }
    }

    private void OnDataReceivedShowMe(APIResponse r) {
		ShowMe.gameObject.SetActive(true);

       if(r.IsResponseSuccess()) {
			IList scores = r.Data as IList;
            // Rows start at the rank the server reports in offset, not at a requested one.
            int offset = SSTools.GetDictInt("offset", r.Dict);
            int showme = -1;
            int i = 0;
			foreach(object item in scores) {
				IList row = item as IList;
                if(showme < 0 )  {
                    // compare names to find ShowMe
                    if(row[0].ToString() == LocalPlayer.Instance().ActiveProfile.Name) {
                    	// Centres a 2000-rank window on the player: rank 1500 gives _rowLow 500,
                    	// _rowHigh 2500 and _rowBase 500, so the player sits at wrap index 1000;
                    	// rank 300 clamps _rowLow and _rowBase to 0.
                    	showme = offset + i;
                        _rowHigh = showme + MAXROWS/2;
                        _rowLow = showme - MAXROWS/2;
                        if(_rowLow < 0) _rowLow = 0;
                        _rowBase = _rowLow;
                    }
                }

                _chunk[offset+i] = row;
                i++;
			}

            this.Wrap.minIndex = _chunk.GetMinIndex(offset) - this._rowBase;
            this.Wrap.maxIndex = _chunk.GetMaxIndex(offset) - this._rowBase;

            this.Wrap.ScrollToIndex(showme-this._rowBase);
			Wrap.RefreshData();
		}

        Loading.SetActive(false);
    }

    private void OnDataReceivedTop(APIResponse r) {
        // Returning to the top resets the table and the window to ranks 0 through MAXROWS; cached
        // rows stay usable because they are keyed by absolute rank.
        Wrap.Reset();

        _rowLow = 0;
        _rowHigh = MAXROWS;
        _rowBase = 0;

        OnDataReceived(r);
    }

}
