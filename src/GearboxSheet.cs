/// <summary>
/// Gearbox choice, shown before the first level when none has been chosen.
/// </summary>
public class GearboxSheet : MenuSheet {
    public UIToggle[] Gearbox;

    public void OnGearboxChanged() {
        if (!UIToggle.current.value || !_sheetVisible) return;
        Tag tag = UIToggle.current.GetComponent<Tag>();
        _local.Gearbox = (GearboxType)tag.IntValue;
        _manager.Notification.Add(tag.StringValue);
    }

    public override void OnNextButton() {
        _local.Save(_data);
        base.OnNextButton();
    }
}
