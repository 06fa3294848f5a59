using UnityEngine;

/// <summary>
/// A scrolling table that reuses its row objects (its children) to show rows minIndex to maxIndex:
/// each shown row object is filled in through onInitializeItem(go, wrapIndex, realIndex).
/// </summary>
public class SSWrapTable : MonoBehaviour {
    public int minIndex;
    public int maxIndex;
    public UIWrapContent.OnInitializeItem onInitializeItem;

    int _top;

    /// <summary>Fills in the row objects from the top row shown; those past maxIndex are hidden.</summary>
    public void RefreshData() {
        for (int i = 0; i < transform.childCount; i++) {
            GameObject row = transform.GetChild(i).gameObject;
            int realIndex = _top + i;
            bool shown = realIndex >= minIndex && realIndex <= maxIndex;
            row.SetActive(shown);
            if (shown && onInitializeItem != null) onInitializeItem(row, i, realIndex);
        }
    }

    /// <summary>The row becomes the top one shown, as far as the rows reach.</summary>
    public void ScrollToIndex(int index) {
        _top = Mathf.Clamp(index, minIndex, System.Math.Max(minIndex, maxIndex - transform.childCount + 1));
        RefreshData();
    }

    public void Reset() {
        _top = 0;
        minIndex = 0;
        maxIndex = -1;
        RefreshData();
    }
}
