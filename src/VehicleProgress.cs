/// <summary>
/// The XP bar of the menu: how far the player's XP has come toward the next vehicle to unlock.
/// </summary>
public class VehicleProgress : ProgressScroller {
    /// <summary>The bar runs to the cheapest vehicle the player cannot unlock yet, or is full.</summary>
    public void StartProgress(GameDataProperties data, LocalPlayer local, MenuSheetManager manager) {
        ProgressBegin = local.XP;
        ProgressEnd = local.XP;
        foreach (VehicleProperties v in data.Vehicles) {
            if (v.UnlockCost > local.XP && (ProgressEnd == local.XP || v.UnlockCost < ProgressEnd)) ProgressEnd = v.UnlockCost;
        }
        UpdateProgress();
    }
}
