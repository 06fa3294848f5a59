/*
 * Runs the vehicle picker menu, a scrolling grid with one item per car model found under
 * MenuCarsRoot. Index i ties together CarPaintManagers[i], _vehicles[i] and _data.Vehicles[i].
 * Scrolling the panel calls OnMove, which finds the item nearest the panel centre, refreshes the
 * paint and upgrade helpers for that car, scales their containers and toggles model visibility.
 * When the grid settles, OnCenterVehicle selects the centred car if the player's XP unlocks it, or
 * shows the XP still needed. Sheet fade events drive the model light intensity in Update, and the
 * LCD editor saves its texts into _local.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Linq;
using System.Security.Cryptography;

public class CarSelectionSheet : MenuSheet
{
    #region vars
    public GameObject MenuCarsRoot;
    public RenderTexture[] RenderTexs;
    public int[] Layers;
    public GameObject CarItemPrefab;
    public UICenterOnChild CoC;

    public UIButton NextButton;
    public UIWidget PaintContainer, UpgradeContainer;

    public UILabel XPValue;

    public ShopSheet Shop;
    public MenuSheet Offer;
    public GameObject OfferBtn;

    public UIButton EditDisplayBtn;
    public GameObject LCDInput;
    public UIInput LongLCD, ShortLCD;

    public Texture2D _defaultPaint;

    private bool _fadein;

    private bool _fadeout;

    private UIPanel _panel;

    private Transform _transf;

    private int _activeVehicle;

    private bool _upgradeInit;

    private CarPaintManager[] _carPaintManagers;

    private List<PaintHelper> _paintUpgrades = new List<PaintHelper>();

    private List<VehicleUpgradeHelper> _vehicleUpgrades = new List<VehicleUpgradeHelper>();

    private List<Transform> _vehicles = new List<Transform>();

    /// <summary>
    /// Allowed characters for the long LCD text, checked after the input is upper-cased.
    /// </summary>
    private string _validchars = "ABCDEFGHIJKLMNOPRSTUVXYZW 1234567890()*+,.-!";

    private string _validnumbers = "1234567890";
    #endregion

    #region properties

    /// <summary>
    /// Lazily collects every CarPaintManager under MenuCarsRoot, inactive ones included, and caches
    /// the array on first use. Its order fixes which grid item and which _data.Vehicles entry each
    /// manager pairs with.
    /// </summary>
    public CarPaintManager[] CarPaintManagers
    {
        get
        {
            if (_carPaintManagers == null)
            {
                _carPaintManagers = MenuCarsRoot.GetComponentsInChildren<CarPaintManager>(true);
            }
            return _carPaintManagers;
        }
    }

    #endregion

    #region Unity Methods

    /// <summary>
    /// Builds the grid at startup. It removes items left in the grid from the editor, then adds one
    /// item per paint manager. Each item gets a select handler and a shop handler and is appended
    /// to _vehicles in manager order.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        _transf = transform;
        _panel = CoC.transform.parent.GetComponent<UIPanel>();
        
        _panel.onClipMove += OnMove;
        CoC.onFinished += OnCenterVehicle;
        UIGrid grid = CoC.GetComponent<UIGrid>();
    
        //Delete existing items from editor in play mode
        List<Transform> childs = grid.GetChildList();
        foreach(Transform child in childs)
        {
            DestroyImmediate(child.gameObject);
        }

        for(int i = 0; i < CarPaintManagers.Length; i++)
        {
            CarPaintManager camgr = CarPaintManagers[i];
            // Layers and RenderTexs are reused in a cycle of four, so both arrays need at least
            // four entries. For example, car 5 gets Layers[1] and RenderTexs[1], sharing them with
            // car 1.
            camgr.Initialize(Layers[i % 4], RenderTexs[i % 4], _defaultPaint);
            GameObject go = NGUITools.AddChild(grid.gameObject, CarItemPrefab);
            
            UIButton btn = go.GetComponent<UIButton>();
            btn.onClick.Add(new EventDelegate( new EventDelegate.Callback(OnSelectVehicle)));
            CarItem item = go.GetComponent<CarItem>();
            item.Tex.mainTexture = RenderTexs[i % 4];

            btn = item.ShopButton;
            btn.onClick.Add( new EventDelegate( new EventDelegate.Callback(OnShopButton)));
            _vehicles.Add(go.transform);
        }
        grid.Reposition();

        // Helpers are stored in child order, so _paintUpgrades[i] and _vehicleUpgrades[i] show
        // vp.Paints[i] and vp.Upgrades[i]. A container therefore needs at least as many children
        // as any vehicle has paints or upgrades.
        for (int i = 0; i < PaintContainer.transform.childCount; i++)
        {
            Transform t = PaintContainer.transform.GetChild(i);
            _paintUpgrades.Add(t.GetComponent<PaintHelper>());
        }

        for (int i = 0; i < UpgradeContainer.transform.childCount; i++)
        {
            Transform t = UpgradeContainer.transform.GetChild(i);
            _vehicleUpgrades.Add(t.GetComponent<VehicleUpgradeHelper>());
        }
    }
    /// <summary>
    /// While a fade is running, each model light moves toward its target at one intensity unit per
    /// second. Fade-in aims for 0.5 and fade-out for 0, and OnFadeInCompleted snaps the light to
    /// 0.85 when fade-in ends.
    /// </summary>
    protected override void Update()
    {
        if (_fadein)
        {
            foreach (CarPaintManager camgr in CarPaintManagers)
            {
                camgr.ItemLight.intensity = Mathf.MoveTowards(camgr.ItemLight.intensity, 0.5f, Time.deltaTime);
            }
        }

        if (_fadeout)
        {
            foreach (CarPaintManager camgr in CarPaintManagers)
            {
                camgr.ItemLight.intensity = Mathf.MoveTowards(camgr.ItemLight.intensity, 0f, Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// Turns the lights off, hides the models and ends the fade-out. It then frees unused assets
    /// and writes the local player data, if any exists, to storage.
    /// </summary>
    public override void DeactivateSheet()
    {
        base.DeactivateSheet();

        if (_manager)
        {
            _manager.Notification.CancelActiveMessage(true);
        }

        foreach (CarPaintManager camgr in CarPaintManagers)
        {
            camgr.ItemLight.intensity = 0f;
        }
        MenuCarsRoot.SetActive(false);
        _fadeout = false;

        Resources.UnloadUnusedAssets();

        if (_local != null)
        {
            _local.Save(_data);
        }
    }

    public override void ActivateSheet()
    {
        base.ActivateSheet();

        MenuCarsRoot.SetActive(true);

        RefreshData();
    }

    /// <summary>
    /// Locks each car whose UnlockCost is above the player's XP and hides every shop button. For
    /// the car the player currently has selected, it loads the paint and upgrade helpers and
    /// schedules centring on that car.
    /// </summary>
    public void RefreshData()
    {
        for (int i = 0; i < _data.Vehicles.Length; i++)
        {
            VehicleProperties prop = _data.Vehicles[i];
            CarPaintManagers[i].SetLocked(prop.UnlockCost > _local.XP);
            CarItem item = _vehicles[i].GetComponent<CarItem>();
            item.ShowShop(false, true);
            if(_local.VehicleID == prop.ID)
            {
                UpdatePaintUpgrades(prop);
                UpdateVehicleUpgrades(prop);
                StartCoroutine(InitialSelectVehicle());
            }
        }
        XPValue.text = _local.XP.ToString();
    }

    /// <summary>
    /// Waits until the end of the current frame, then centres the grid on the saved vehicle's item,
    /// found through its DataIdx.
    /// </summary>
    IEnumerator InitialSelectVehicle()
    {
        yield return new WaitForEndOfFrame();

        VehicleProperties vp = _data.GetVehicle(_local.VehicleID);
        CoC.CenterOn(_vehicles[vp.DataIdx]);
    }

    #endregion

    #region Sheet Override

    public override void OnFadeInCompleted()
    {
        base.OnFadeInCompleted();
        _fadein = false;
        foreach (CarPaintManager camgr in CarPaintManagers)
        {
            camgr.ItemLight.intensity = 0.85f;
        }
    }

    public override void OnFadeInStarted()
    {
        base.OnFadeInStarted();
        _fadein = true;
    }

    public override void OnFadeOutStarted()
    {
        base.OnFadeOutStarted();
        _fadeout = true;
    }

    #endregion

    #region Menu Interaction

    public void OnSelectVehicle()
    {

    }

    /// <summary>
    /// Applies a paint the player picked. Calls that arrive while _upgradeInit is set, during
    /// helper setup, are ignored, so rebuilding the helpers does not repaint the car or post
    /// notices. Any paint other than index 0 counts toward the new_color achievement.
    /// </summary>
    public void OnCarPaintSelected(object arg)
    {
        if (_upgradeInit)
        {
            return;
        }
        PaintHelper ph = arg as PaintHelper;
        if (ph != null)
        {
            ph.PaintProps.Vehicle.ActivePaint = ph.Index;
            CarPaintManagers[ph.PaintProps.Vehicle.DataIdx].SetPaint(ph.PaintProps);
            _manager.Notification.Add(ph.PaintProps.Name, false);

            if (ph.Index > 0)
            {
                AchievementManager.Instance.SetProgress("new_color", true);
            }
        }
    }

    public void OnEditVehicleDisplays()
    {
        LCDInput.SetActive(true);
        LongLCD.value = _local.LCDLong;
        ShortLCD.value = _local.LCDShort;
    }

    public void OnRouteNameChanged()
    {
    }

    public void OnRouteNumberChanged()
    {
    }

    /// <summary>
    /// Checks the long text character by character. The first character outside _validchars cancels
    /// the edit with a notice, and nothing is stored. The long text is stored before the short text
    /// is checked, so a short text over 3 characters is rejected while the new long text stays. On
    /// success the short text is stored, the editor closes and the data is saved. Only the centred
    /// car's LCD is updated at once; the others pick up the text when OnCenterVehicle finds them
    /// visible.
    /// </summary>
    public void OnEditDisplayCompleted()
    {
        string value = LongLCD.value.ToUpperInvariant();

        Dictionary<char, bool> vchar = new Dictionary<char, bool>();
        foreach (char c in _validchars)
        {
            vchar.Add(c, true);
        }

        foreach (char c in value)
        {
            if (!vchar.ContainsKey(c))
            {
                _manager.Notification.Add("无效的字符 '" + c + "', 请使用这些有效字符: " + _validchars, true);
                return;
            }
        }

        _local.LCDLong = value;

        value = ShortLCD.value;
        if (value.Length > 3)
        {
            _manager.Notification.Add("短显示最大长度为3个数字!", true);
            return;
        }
        vchar.Clear();

        _local.LCDShort = value;
        LCDInput.SetActive(false);
        _local.Save(_data);

        for (int i = 0; i < _vehicles.Count; i++)
        {
            Transform t = _vehicles[i];
            if (t.gameObject == CoC.centeredObject)
            {
                UpdateLCDText(CarPaintManagers[i].LCD);
                break;
            }
        }

        AchievementManager.Instance.SetProgress("lcd", true);

        _manager.Notification.Add("车辆名称已更新!", true);
    }

    public override void OnNextButton()
    {
        base.OnNextButton();
    }

    /// <summary>
    /// _upgradeInit stays set while the helpers are re-initialized. A paint is locked if its own
    /// cost is above the vehicle's XP or the vehicle itself is still locked. Only the active,
    /// unlocked paint is applied to the model.
    /// </summary>
    private void UpdatePaintUpgrades(VehicleProperties vp)
    {
        _upgradeInit = true;
        for (int i = 0; i < vp.Paints.Length; i++)
        {
            PaintProperties prop = vp.Paints[i];
            bool locked = prop.UnlockCost > prop.Vehicle.XP ||
                vp.UnlockCost > _local.XP;
            bool active = vp.ActivePaint == i;
            _paintUpgrades[i].Initialize(_manager.Notification, prop, locked, active, i, new SSTools.CallbackArg(OnCarPaintSelected));
            if (active && !locked)
            {
                CarPaintManagers[vp.DataIdx].SetPaint(prop);
            }
        }
        _upgradeInit = false;
    }

    /// <summary>
    /// Works like UpdatePaintUpgrades but for upgrades, using the same lock rule and the same
    /// _upgradeInit guard.
    /// </summary>
    private void UpdateVehicleUpgrades(VehicleProperties vp)
    {
        _upgradeInit = true;
        for (int i = 0; i < vp.Upgrades.Length; i++)
        {
            UpgradeProperties prop = vp.Upgrades[i];
            bool locked = prop.UnlockCost > prop.Vehicle.XP ||
                vp.UnlockCost > _local.XP;

            _vehicleUpgrades[i].Initialize(_manager.Notification, prop, locked, new SSTools.CallbackArg(OnVehicleUpgradeChanged));
        
        }
        _upgradeInit = false;
    }

    /// <summary>
    /// Expects an object array whose first element is the helper that changed. Turning on
    /// Upgrades[1] of the car at _activeVehicle, the index last set by scrolling, counts toward the
    /// upgrade_seatbelt achievement.
    /// </summary>
    private void OnVehicleUpgradeChanged(object arg)
    {
        if (!_sheetVisible)
        {
            return;
        }
        if (_upgradeInit)
        {
            return;
        }
        object[] o = (object[])arg;
        VehicleUpgradeHelper uh = o[0] as VehicleUpgradeHelper;

        if (uh.UpgradeProperties.Active && 
            uh.UpgradeProperties == _data.Vehicles[_activeVehicle].Upgrades[1])
        {
            AchievementManager.Instance.SetProgress("upgrade_seatbelt", true);
        }
        _manager.Notification.Add(uh.UpgradeProperties.Name, false);
    }

    /// <summary>
    /// Called when centring finishes. For the centred item, if XP covers UnlockCost, the car
    /// becomes the player's vehicle when it differs from the current one, and the Next button is
    /// enabled. The LCD edit button is enabled only for bus-mode cars. Otherwise the notice shows
    /// the XP gap, for example a cost of 500 with 320 XP shows 180, and Next, LCD edit and the shop
    /// button change to match. For every item, visibility is refreshed, and visible ones get their
    /// LCD text and active paint.
    /// </summary>
    private void OnCenterVehicle()
    {
        for (int i = 0; i < _vehicles.Count; i++)
        {
            Transform t = _vehicles[i];
            CarItem item = t.GetComponent<CarItem>();
            if (t.gameObject == CoC.centeredObject)
            {
                if (_local.XP >= _data.Vehicles[i].UnlockCost)
                {
                    if (_local.VehicleID != _data.Vehicles[i].ID)
                    {
                        _local.VehicleID = _data.Vehicles[i].ID;
                        _manager.Notification.CancelActiveMessage(true);

                        _manager.Notification.Add(_data.Vehicles[i].Name, true);
                        UpdatePaintUpgrades(_data.Vehicles[i]);
                        UpdateVehicleUpgrades(_data.Vehicles[i]);
                    }

                    EditDisplayBtn.isEnabled = _data.Vehicles[i].GetDefaultGameMode() == GameMode.eBus;
                    NextButton.isEnabled = true;
                    item.ShowShop(false, false);
                }
                else
                {
                    int val = _data.Vehicles[i].UnlockCost - _local.XP;
                    _manager.Notification.CancelActiveMessage(true);
                    _manager.Notification.Add(val.ToString() + " XP解锁", true);
                    NextButton.isEnabled = false;
                    EditDisplayBtn.isEnabled = false;
                    item.ShowShop(true, false);
                }
            }
            else
            {
                item.ShowShop(false, false);
            }

            UIWidget w = t.GetComponent<UIWidget>();

            bool visible = _panel.IsVisible(w);

            CarPaintManagers[i].SetItemVisible(_data.Vehicles[i], visible);

            if (visible)
            {
                LCDHelper lh = CarPaintManagers[i].LCD;
                if (lh != null)
                    UpdateLCDText(lh);

                CarPaintManagers[i].SetPaint(_data.Vehicles[i].GetActivePaint());
            }
        }
    }

    private void UpdateLCDText(LCDHelper lh)
    {
        if (lh != null)
        {
            if (lh.Long != null && lh.Long.Length > 0)
            {
                foreach (LCDText lt in lh.Long)
                {
                    lt.Text = _local.LCDLong;
                }
            }

            if (lh.Short != null && lh.Short.Length > 0)
            {
                foreach (LCDText lt in lh.Short)
                {
                    lt.Text = _local.LCDShort;
                }
            }
        }
    }

    /// <summary>
    /// worldCorners[0] and [2] are opposite corners, so their midpoint is the panel centre. The
    /// nearest item is found by squared distance, and halfSpacing uses the first two items, so at
    /// least two vehicles are needed. The weight is 1 minus distance over halfSpacing. For example,
    /// with spacing 200 and a distance of 25 the weight is 1 - 25/100 = 0.75, and past 100 it drops
    /// below zero.
    /// </summary>
    private void OnMove(UIPanel panel)
    {
        Vector3[] corners = _panel.worldCorners;
        Vector3 center = Vector3.Lerp(corners[0], corners[2], 0.5f);
        float halfSpacing = 0f, distance = float.MaxValue;
        int closest = -1;
        halfSpacing = (_vehicles[1].position.x - _vehicles[0].position.x) / 2f;
        for (int i = 0; i < _vehicles.Count; i++)
        {
            Transform t = _vehicles[i];
            float dist = (center-t.position).sqrMagnitude;
            if(distance > dist)
            {
                distance = dist;
                closest = i;
            }
        }

        if (closest >= 0)
        {
            distance = (center - _vehicles[closest].position).magnitude;
            OnUpdateScrollWeights(closest, 1f - distance / halfSpacing);
           
            for (int i = 0; i < _vehicles.Count; i++)
            {
                UIWidget w = _vehicles[i].GetComponent<UIWidget>();
                CarPaintManagers[i].SetItemVisible(_data.Vehicles[i], _panel.IsVisible(w));
            }
        }
    }

    /// <summary>
    /// Rebuilds the helpers only when the nearest item changes. The containers shrink as the
    /// nearest car moves off centre, and weights of zero or below leave the last scale in place.
    /// </summary>
    private void OnUpdateScrollWeights(int closest, float f)
    {
        if (closest != _activeVehicle)
        {
            _activeVehicle = closest;
            UpdatePaintUpgrades(_data.Vehicles[_activeVehicle]);
            UpdateVehicleUpgrades(_data.Vehicles[_activeVehicle]);

        }

        if (f > 0f)
        {
            PaintContainer.transform.localScale = new Vector3(f,f,1f);
            UpgradeContainer.transform.localScale = new Vector3(f, f, 1f);
        }
    }

    /// <summary>
    /// Both shop and offer sheets record this sheet as PrevSheet before they are activated.
    /// </summary>
    public void OnShopButton()
    {
        Shop.PrevSheet = this;
        _manager.ActivateSheet(Shop);
    }

    public void OnOfferButton()
    {
        Offer.PrevSheet = this;
        _manager.ActivateSheet(Offer);
    }

    #endregion
    
}
