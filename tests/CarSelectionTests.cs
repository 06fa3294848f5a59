/*
 * Checks the menu's vehicle selection sheet: the vehicle carousel, the paint and upgrade pickers,
 * the bus display editor and the viewport camera. The constructor gives each test a fresh
 * TestHost, menu scene and handles on vehicles 0 (bus) and 1 (taxi). Tests tap or centre items
 * through Host and the sheet's own controls. They read the menu manager's notification or the
 * scene's Seen list. Several start a new run on the same data folder and reload it to check what
 * was saved.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CarSelectionTests {
    readonly string _dir;
    readonly MenuScene _scene;
    readonly CarSelectionSheet _cars;
    readonly LocalPlayer _local;
    readonly VehicleProperties _bus, _taxi;

    public CarSelectionTests() {
        _dir = TestHost.Start();
        _scene = new MenuScene();
        _cars = _scene.Sheet<CarSelectionSheet>();
        _local = LocalPlayer.Instance();
        _bus = Scenes.GameData.GetVehicle(0);
        _taxi = Scenes.GameData.GetVehicle(1);
    }

    Transform Item(int i) {
        // The i-th child of the carousel's grid: 0 is the bus and 1 is the taxi.
        return _cars.CoC.GetComponent<UIGrid>().GetChildList()[i];
    }

    void Reshow() {
        // Reopens the sheet from the missions sheet, so the locks are shown again after a test
        // changes XP.
        _scene.Reopen(_cars, _scene.Sheet<MissionsSheet>());
    }

    [Fact]
    public void CarouselPreviewsUnlockedVehiclesAndChoosesTheCentredOne() {
        CarPaintManager busPainter = _cars.CarPaintManagers[0], taxiPainter = _cars.CarPaintManagers[1];
        Assert.Same(_cars.RenderTexs[1], Item(1).GetComponent<CarItem>().Tex.mainTexture);
        Assert.True(taxiPainter.LockedObject.activeSelf);
        Assert.True(_cars.NextButton.isEnabled);
        Assert.True(_cars.EditDisplayBtn.isEnabled);
        Assert.True(busPainter.ItemLight.enabled);
        Assert.NotNull(busPainter.CarObject.transform.GetChild(0).GetComponent<MeshFilter>().sharedMesh);

        _cars.CoC.CenterOn(Item(1));
        // The taxi is locked at the starting XP, so centring on it shows the unlock cost, disables
        // Next and removes both previews.
        Assert.Equal("500 XP解锁", _scene.Menu.Manager.Notification.Label.text);
        Assert.False(_cars.NextButton.isEnabled);
        Assert.Null(busPainter.CarObject);
        Assert.Null(taxiPainter.CarObject);
        // After 1.1 seconds the taxi item's shop tween has reached its end, value 1.
        Host.Run(1.1f);
        Assert.Equal(1f, Item(1).GetComponent<CarItem>().TweenShop.value);
        Host.Tap(Item(1).GetComponent<CarItem>().ShopButton);
        Host.Run(0.6f);
        Assert.True(_scene.Sheet<ShopSheet>().gameObject.activeSelf);
        _scene.Sheet<ShopSheet>().OnPrevButton();
        Host.Run(0.6f);
        Host.Tap(_cars.OfferBtn.GetComponent<UIButton>());
        Host.Run(0.6f);
        Assert.True(_scene.Sheet<AdOfferSheet>().gameObject.activeSelf);

        // With 600 XP, above the 500 shown as the cost, centring on the taxi now selects it and
        // shows its name.
        _local.XP = 600;
        _scene.Show(_cars);
        _cars.CoC.CenterOn(Item(1));
        Assert.Equal(1, _local.VehicleID);
        Assert.Equal("Old Taxi", _scene.Menu.Manager.Notification.Label.text);
        Assert.False(_cars.EditDisplayBtn.isEnabled);
        Assert.NotNull(taxiPainter.CarObject);
        // Moving the view 100 units to the right of the taxi item shrinks the paint container to
        // half scale.
        _cars.CoC.transform.parent.GetComponent<UIPanel>().MoveView(Item(1).position + new Vector3(100f, 0f, 0f));
        Assert.Equal(0.5f, _cars.PaintContainer.transform.localScale.x);

        _scene.Show(_scene.Sheet<MissionsSheet>());
        // Leaving for the missions sheet saves the choice, and a reload in a new run still has
        // vehicle 1.
        TestHost.NewRun(_dir);
        LocalPlayer.Instance().Load(TestHost.GameData());
        Assert.Equal(1, LocalPlayer.Instance().VehicleID);
    }

    [Fact]
    public void PaintsAndUpgradesFollowTheirLocks() {
        // At 150 XP the bus has red unlocked and gold locked.
        _bus.XP = 150;
        Reshow();
        PaintHelper red = _cars.PaintContainer.transform.GetChild(1).GetComponent<PaintHelper>();
        PaintHelper gold = _cars.PaintContainer.transform.GetChild(2).GetComponent<PaintHelper>();
        Assert.False(red.Locked);
        Assert.True(gold.Locked);
        Host.Tap(red);
        Assert.Equal(1, _bus.ActivePaint);
        Material[] body = _cars.CarPaintManagers[0].CarObject.transform.GetChild(0).GetComponent<Renderer>().sharedMaterials;
        // All three body material slots take the red paint, and the first change of colour counts
        // once for the new_color achievement.
        Assert.Equal(new[] { red.PaintProps.Mat, red.PaintProps.Mat, red.PaintProps.Mat }, body);
        Assert.Equal(1, ((IDictionary<string, int>)AchievementManager.Instance.Serialize())["new_color"]);
        Host.Tap(gold.Face);
        _scene.StepUntil(() => true);
        Assert.Equal(new List<string> { "Red", "50 XP to unlock!" }, _scene.Seen);

        VehicleUpgradeHelper horn = _cars.UpgradeContainer.transform.GetChild(0).GetComponent<VehicleUpgradeHelper>();
        VehicleUpgradeHelper seatbelt = _cars.UpgradeContainer.transform.GetChild(1).GetComponent<VehicleUpgradeHelper>();
        Host.Tap(seatbelt);
        Assert.False(_bus.Upgrades[1].Active);
        // At 150 XP the seatbelt tap changes nothing while the horn turns on.
        Host.Tap(horn);
        Assert.True(_bus.Upgrades[0].Active);
        _bus.XP = 300;
        Reshow();
        Host.Tap(seatbelt);
        Host.Tap(horn);
        Assert.True(_bus.Upgrades[1].Active);
        // At 300 XP, after both taps, the seatbelt is on and the horn off; the seatbelt counts
        // once toward upgrade_seatbelt.
        Assert.False(_bus.Upgrades[0].Active);
        Assert.Equal(1, ((IDictionary<string, int>)AchievementManager.Instance.Serialize())["upgrade_seatbelt"]);
        _scene.StepUntil(() => true);

        _cars.CoC.CenterOn(Item(1));
        // A paint on the taxi, which is still locked, gives "Unlock vehicle first!".
        Host.Tap(_cars.PaintContainer.transform.GetChild(2).GetComponent<PaintHelper>().Face);
        _scene.StepUntil(() => true);
        Assert.Equal(new List<string> { "Seatbelt", "Horn", "500 XP解锁", "Unlock vehicle first!" }, _scene.Seen);
    }

    [Fact]
    public void BusDisplayTextIsCheckedSavedAndShown() {
        Host.Tap(_cars.EditDisplayBtn);
        Assert.True(_cars.LCDInput.activeSelf);
        Assert.Equal(_local.LCDLong, _cars.LongLCD.value);

        _cars.LongLCD.value = "route ä";
        _cars.OnEditDisplayCompleted();
        // The text is upper-cased before it is checked, so the rejected character is reported as
        // 'Ä'.
        Assert.StartsWith("无效的字符 'Ä'", _scene.Menu.Manager.Notification.Label.text);
        Host.Run(3.1f);
        _cars.LongLCD.value = "route 5";
        // Four digits exceed the short display's limit of three.
        _cars.ShortLCD.value = "1234";
        _cars.OnEditDisplayCompleted();
        Assert.Equal("短显示最大长度为3个数字!", _scene.Menu.Manager.Notification.Label.text);
        _cars.ShortLCD.value = "12";
        _cars.OnEditDisplayCompleted();

        Assert.False(_cars.LCDInput.activeSelf);
        LCDHelper lcd = _cars.CarPaintManagers[0].LCD;
        // The accepted long text is shown upper-cased on both long displays, counts toward the lcd
        // achievement and survives a reload.
        Assert.Equal(new[] { "ROUTE 5", "ROUTE 5" }, System.Array.ConvertAll(lcd.Long, t => t.Text));
        Assert.Equal("12", lcd.Short[0].Text);
        Assert.Equal(1, ((IDictionary<string, int>)AchievementManager.Instance.Serialize())["lcd"]);
        TestHost.NewRun(_dir);
        LocalPlayer.Instance().Load(TestHost.GameData());
        Assert.Equal("ROUTE 5", LocalPlayer.Instance().LCDLong);
    }

    [Fact]
    public void BusScrolledOutAndBackShowsItsDisplays() {
        _cars.CoC.CenterOn(Item(1));
        // Scrolling to the taxi and back rebuilds the bus preview, whose short display must again
        // show the player's text.
        _cars.CoC.CenterOn(Item(0));
        LCDHelper lcd = _cars.CarPaintManagers[0].LCD;
        Assert.Equal(_local.LCDShort, lcd.Short[0].Text);

        Host.Tap(_cars.EditDisplayBtn);
        _cars.LongLCD.value = "route 7";
        _cars.OnEditDisplayCompleted();
        Assert.Equal("ROUTE 7", lcd.Long[0].Text);
    }

    [Fact]
    public void ViewportCameraFollowsItsCornersAndHidesWithThem() {
        UIViewport viewport = _cars.gameObject.GetComponentsInChildren<UIViewport>(false)[0];
        Camera camera = viewport.GetComponent<Camera>();
        // At the default 1920 by 1080 screen, the corners give a rect of x 100, y 200, width 600
        // and height 500 pixels, each as a fraction of the screen. The orthographic size equals
        // that height fraction.
        Assert.Equal(new Rect(100f / 1920f, 200f / 1080f, 600f / 1920f, 500f / 1080f), camera.rect);
        Assert.Equal(500f / 1080f, camera.orthographicSize, 5);
        viewport.topLeft.gameObject.SetActive(false);
        // After one frame with a corner hidden, the viewport camera is disabled.
        Host.Step();
        Assert.False(camera.enabled);
    }
}
