/// <summary>
/// The shop, opened from a locked vehicle; Back returns to the sheet that opened it.
/// </summary>
public class ShopSheet : MenuSheet {
}
