/// <summary>
/// The buy window's window, shown and closed by PurchaseControl.
/// </summary>
public class MegaWindow : AssetsCore.AbstractWindow
{
}
