/// <summary>
/// A wrap content that can fill in all its items again.
/// </summary>
public class SSWrapContent : UIWrapContent {
    public void RedrawAll() {
        UpdateItems();
    }
}
