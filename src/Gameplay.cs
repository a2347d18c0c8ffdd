/*
 * Runs a day-by-day delivery campaign for the rover. Each day's job list is built from a JSON
 * order catalog. The player accepts an order, spawns its cargo at the origin station, carries it
 * in the rover bed and hands it in at the destination for pay, then drives home to pay the daily
 * quota. Start loads the catalog and either prepares a fresh day or restores a staged save, Update
 * runs the per-frame delivery state machine, and LateUpdate feeds the compass, timer and radiation
 * readouts. All progress lives in the CampaignDay held in _day, and _morning is the restart point;
 * saving, loading and restarts all stage a save in static fields and reload the scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using _Project.Scripts.Hologram;
using _Project.Scripts.Menu;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>
/// The DataCenter on this object is the wallet, and every balance, quota and payout check reads it.
/// With an execution order of 150, Start and Update here run after scripts with a lower order.
/// </summary>
[RequireComponent(typeof(DataCenter))]
[DefaultExecutionOrder(150)]
public sealed class Gameplay : MonoBehaviour
{
    /// <summary>
    /// JSON text parsed into CampaignOrders in Start, and the source of every order id used by jobs
    /// and saves.
    /// </summary>
    [SerializeField] private TextAsset _ordersAsset;
    [SerializeField] private ScriptableObjItemType _items;
    /// <summary>
    /// Each station is keyed by the first space-separated word of its object name, so that word
    /// must equal CampaignAddress.Key for every origin and destination in the catalog.
    /// </summary>
    [SerializeField] private Transform[] _stations;
    [SerializeField] private Transform _home;
    [SerializeField] private RoverDeliverySystem _rover;
    [SerializeField] private InputActionAsset _sharedControls;
    [SerializeField] private RoverInfoPanel _infoPanel;
    [SerializeField] private RoverCompass _compass;
    [SerializeField] private OrdersListView _ordersView;
    [SerializeField] private TMPro.TMP_FontAsset _font;
    [SerializeField] private Texture2D _controlKeycap;
    [SerializeField] private NotificationHUD _notificationHud;
    /// <summary>
    /// Used only when no save is staged, and clamped to 1..FinalDay in Start.
    /// </summary>
    [SerializeField][Range(1, 18)] private int _startingDay = 1;
    /// <summary>
    /// Horizontal radius within which the rover counts as at a station; At also requires the height
    /// difference to be under 12.
    /// </summary>
    [SerializeField][Min(1f)] private float _stationRadius = 17f;

    /// <summary>
    /// Id of the synthetic return-home card; it is not a catalog order, so it never goes through
    /// _orderById.
    /// </summary>
    private const string HomeOrderId = "home";
    /// <summary>
    /// Once the remaining delivery time falls to this many seconds or fewer, a late-pay hint is
    /// shown.
    /// </summary>
    private const float DeliveryWarningSeconds = 30f;

    // Loading can cross an immediate scene reload, so the chosen save is staged in static memory.
    private static CampaignSave _pendingLoad;
    /// <summary>
    /// True only when QueueMenuLoad staged a non-null save. Reload sets _pendingLoad without this
    /// flag, so saves that were already checked in game skip the second validation in Start.
    /// </summary>
    private static bool _loadFromMenu;
    /// <summary>
    /// Keys are the first word of each station's name, filled once in Start.
    /// </summary>
    private readonly Dictionary<string, Transform> _stationById = new();
    /// <summary>
    /// All item objects spawned for the active order, in the order given by Packages(). Saved cargo
    /// snapshots are matched to it by index.
    /// </summary>
    private readonly List<Item> _cargo = new();
    /// <summary>
    /// The subset of _cargo currently resting in the rover bed, kept between frames so that an item
    /// leaving the bed can be detected as lost.
    /// </summary>
    private readonly HashSet<Item> _loadedCargo = new();
    /// <summary>
    /// Lookup over story, regular and ending-stage orders. ToDictionary throws on a duplicate id,
    /// so ids must be unique across all three lists.
    /// </summary>
    private Dictionary<string, CampaignOrder> _orderById;
    private CampaignOrders _catalog;
    private CampaignDay _day;
    /// <summary>
    /// Deep copy of the day as it began, taken after the world was captured. It is the state
    /// RestartDay reloads, and it is written alongside the current day on save.
    /// </summary>
    private CampaignDay _morning;
    private DataCenter _wallet;
    private Rigidbody _roverBody;
    private RoverOxygen _oxygen;
    private RoverHookController _hook;
    private RoverCargoBed _cargoBed;
    private RadiationZone _radiation;
    private AudioSource _geigerAudio;
    /// <summary>
    /// The level whose Geiger loop is currently playing, so SetGeigerSound can skip repeat calls.
    /// </summary>
    private RadiationLevel _audibleRadiation;
    private InputAction _interact;
    private InputAction _restartAtHome;
    private string _interactKey;
    private string _restartKey;
    private GameplayOverlay _overlay;
    private CampaignOrder _activeOrder;
    private Mode _mode;
    /// <summary>
    /// Set when Freeze zeroes Time.timeScale and cleared on Resume, so OnDestroy can restore time
    /// if the scene unloads while frozen.
    /// </summary>
    private bool _ownsTime;
    /// <summary>
    /// Previous frame's low-oxygen state, used to play the alarm only on the transition into low
    /// oxygen.
    /// </summary>
    private bool _oxygenWasLow;
    /// <summary>
    /// The ending is played on the day after the last story day. For example, a LastStoryDay of 17
    /// makes day 18 final.
    /// </summary>
    private int FinalDay => _catalog.LastStoryDay + 1;
    /// <summary>
    /// The difficulty tier is per day, not per order. It depends on _day, so _day must be assigned
    /// before it is read.
    /// </summary>
    private OrderType Tier => _catalog.DifficultyFor(_day.day);
    private bool QuotaMet => _wallet.Balance >= _day.quota;
    /// <summary>
    /// True on the final day while any ending stage is still open; it blocks ending the shift until
    /// the relay route is done.
    /// </summary>
    private bool EndingPending => _day.day == FinalDay && _day.jobs.Any(job => job.result == JobResult.Open && _orderById[job.id].IsEndingStage);

    /// <summary>
    /// Ending the shift needs no active order, a met quota, no pending ending and not already
    /// heading home.
    /// </summary>
    private bool CanEndShift => !_day.returningHome && _activeOrder == null && QuotaMet && !EndingPending;

    /// <summary>
    /// Only meaningful while _activeOrder is set; it throws a null reference otherwise.
    /// </summary>
    private float ActiveLimit => TimeLimit(_activeOrder);

    /// <summary>
    /// SubsystemRegistration runs once as play starts, so statics staged in an earlier play session
    /// never leak into a new one.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ClearPendingLoad() => QueueMenuLoad(null);

    /// <summary>
    /// A null save clears the flag, so the scene starts a fresh campaign at _startingDay.
    /// </summary>
    internal static void QueueMenuLoad(CampaignSave save)
    {
        _pendingLoad = save;
        _loadFromMenu = save != null;
    }

    private void Awake()
    {
        // Applies saved rebinds to the shared asset early, before Start reads binding display
        // strings.
        InputRebindManager.LoadBindings(_sharedControls);
    }

    private void Start()
    {
        _wallet = GetComponent<DataCenter>();
        _roverBody = _rover.GetComponent<Rigidbody>();
        _oxygen = _rover.GetComponent<RoverOxygen>();
        _hook = _rover.GetComponent<RoverHookController>();
        // The rover's PlayerInput may own its own copy of the actions, so rebinds are loaded into
        // that copy too when it differs from the shared asset.
        var roverControls = _rover.GetComponent<PlayerInput>().actions;
        if (roverControls != _sharedControls) InputRebindManager.LoadBindings(roverControls);
        _cargoBed = _rover.GetComponent<RoverCargoBed>();
        // The second argument makes FindAction throw when the action is missing, so a misnamed map
        // fails here rather than later in Update.
        _interact = roverControls.FindAction("Rover/Interact", true);
        _restartAtHome = roverControls.FindAction("Rover/RestartDay", true);
        _interactKey = _interact.GetBindingDisplayString();
        _restartKey = _restartAtHome.GetBindingDisplayString();
        _overlay = new GameplayOverlay(transform, _font, _notificationHud, _controlKeycap, roverControls);
        _infoPanel.InitializeStatusDisplay(_font);
        // Radiation support is optional. Without a RadiationZone on this object, no dosimeter is
        // shown and no Geiger audio source is created.
        if (TryGetComponent(out _radiation))
        {
            _rover.GetComponent<RoverMovement>().Radiation = _radiation;
            _ordersView.InitializeDosimeter();
            _geigerAudio = gameObject.AddComponent<AudioSource>();
            _geigerAudio.outputAudioMixerGroup = SoundManager.EffectsGroup;
            _geigerAudio.playOnAwake = false;
            _geigerAudio.loop = true;
            // 10^-0.25 is about 0.56, an amplitude cut of 5 dB.
            _geigerAudio.volume = Mathf.Pow(10f, -0.25f);
        }

        // Dictionary.Add throws if two stations share the same first word.
        foreach (Transform station in _stations) _stationById.Add(station.name.Split(' ')[0], station);
        _catalog = JsonUtility.FromJson<CampaignOrders>(_ordersAsset.text);
        _orderById = _catalog.story.Concat(_catalog.regular).Concat(_catalog.endings.SelectMany(ending => ending.stages))
            .ToDictionary(order => order.id);

        // The statics are copied and cleared before use, so a later reload cannot see this save
        // again.
        var save = _pendingLoad;
        var fromMenu = _loadFromMenu;
        ClearPendingLoad();
        if (fromMenu)
        {
            try
            {
                // Only saves chosen from the menu are validated here. A save that fails sends the
                // player back to the menu once any running scene load has finished.
                PrepareSaveForLoad(save);
            }
            catch (InvalidDataException exception)
            {
                Debug.LogWarning(exception.Message, this);
                StartCoroutine(ReturnAfterLoad());
                return;
            }
        }
        // With no save, a new campaign starts at the clamped starting day with no story successes.
        if (save == null) PrepareDay(Mathf.Clamp(_startingDay, 1, FinalDay), new List<string>());
        else
        {
            _morning = save.morning;
            RestoreDay(save.current);
        }
        // The day card is shown without the quota-paid prefix, and the game is frozen until it
        // fades out.
        StartCoroutine(ShowDay(false));
    }

    private IEnumerator ReturnAfterLoad()
    {
        // Waits until the level loader is idle, since starting a new scene load while one is still
        // running is avoided.
        yield return new WaitUntil(() => LevelLoader.Instance == null || !LevelLoader.Instance.IsLoading);
        ReturnToMenu();
    }

    private void Update()
    {
        // Suffocation is checked before Escape, so a pause cannot be started in the frame oxygen
        // runs out.
        if (_mode == Mode.Playing && _oxygen.HasSuffocated)
        {
            StartCoroutine(FinishFromSuffocation());
            return;
        }
        if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            // Pause and Resume each switch the mode to Transition at once, so a second Escape
            // during a fade does nothing.
            if (_mode == Mode.Playing) StartCoroutine(Pause());
            else if (_mode == Mode.Paused) StartCoroutine(Resume());
        }
        if (_mode != Mode.Playing) return;

        bool oxygenLow = _oxygen.IsLow;
        if (oxygenLow && !_oxygenWasLow && SoundManager.Instance != null) SoundManager.Instance.Play("OutOfO2");
        _oxygenWasLow = oxygenLow;
        UpdateDelivery();
    }

    private void LateUpdate()
    {
        bool playing = _mode == Mode.Playing;
        if (playing)
        {
            bool flipPressed = Keyboard.current?.iKey.wasPressedThisFrame ?? false;
            _overlay.UpdateControlsHint(flipPressed);
        }
        // The compass gets a null target whenever the game is not in the Playing mode.
        _compass?.ShowHeading(_rover.transform, playing ? GetNavigationTarget() : null);
        // Ending stages have no time limit, so the timer display gets null for them and whenever
        // no regular order is active.
        _infoPanel.SetOrderTime(playing && _activeOrder != null && !_activeOrder.IsEndingStage
            ? ActiveLimit - _day.elapsed : null);
        if (_radiation != null)
        {
            var (level, power) = _radiation.GetReading(_roverBody.position);
            _ordersView.SetRadiationReading(level, power);
            // The Geiger loop is muted outside Playing, while the dosimeter reading keeps
            // updating.
            SetGeigerSound(playing ? level : RadiationLevel.Normal);
        }
    }

    private void SetGeigerSound(RadiationLevel level)
    {
        // Returns early when the requested level is already audible, so the loop is not restarted
        // every frame.
        if (_geigerAudio == null || _audibleRadiation == level) return;

        _geigerAudio.Stop();
        _geigerAudio.clip = null;
        // Resetting to Normal before looking up the clip means a missing clip or SoundManager
        // leaves nothing marked as playing, so the next call tries again.
        _audibleRadiation = RadiationLevel.Normal;
        var name = level switch
        {
            RadiationLevel.Low => "GeigerMeterLow",
            RadiationLevel.Medium => "GeigerMeterMedium",
            RadiationLevel.High => "GeigerMeterHigh",
            _ => null
        };
        if (name == null || SoundManager.Instance == null) return;

        _geigerAudio.clip = SoundManager.Instance.GetSound(name);
        if (_geigerAudio.clip != null) _geigerAudio.Play();
        _audibleRadiation = level;
    }

    private Transform GetNavigationTarget()
    {
        if (_day.returningHome) return _home;
        if (_activeOrder == null) return null;
        // The compass points to the origin until cargo has spawned, then to the destination.
        return Station(_day.spawned ? _activeOrder.destination : _activeOrder.origin);
    }

    private void PrepareDay(int day, List<string> successfulStory)
    {
        // The quota is drawn uniformly from 200 to 300 inclusive, because the integer Random.Range
        // excludes its upper bound; ValidateSave checks the same range.
        _day = new CampaignDay
        {
            day = day,
            quota = Random.Range(200, 301),
            balance = _wallet.Balance,
            successfulStory = new List<string>(successfulStory)
        };
        // On the final day, ending stages picked from the story successes replace that day's story
        // orders.
        var story = day == FinalDay ? _catalog.ChooseEndingStages(successfulStory) : _catalog.story.Where(order => order.day == day);
        var regular = _catalog.regular.Where(order => order.difficulty == Tier).ToList();
        // Draws two distinct regular orders of today's tier by removing each pick from the pool,
        // so the tier needs at least two regular orders.
        for (int i = 0; i < 2; i++)
        {
            int index = Random.Range(0, regular.Count);
            _day.jobs.Add(new CampaignJob { id = regular[index].id });
            regular.RemoveAt(index);
        }
        // Story or ending jobs are inserted ahead of the two regular jobs.
        _day.jobs.InsertRange(0, story.Select(order => new CampaignJob { id = order.id }));
        // The world is captured before _morning is copied, so a restart reloads the rover, oxygen
        // and balance exactly as the day began.
        CaptureWorld();
        _morning = _day.Copy();
        RefreshOrders();
    }

    private void RestoreDay(CampaignDay day)
    {
        _day = day;
        _wallet.RestoreBalance(day.balance);
        // The day's stored values are written back into the live objects: wallet balance, rover
        // body, hook pose and oxygen.
        day.rover.Restore(_roverBody);
        _hook.RestoreMountPose();
        _oxygen.RestoreOxygen(day.oxygen, day.suffocationElapsed);
        _activeOrder = string.IsNullOrEmpty(day.activeId) ? null : _orderById[day.activeId];
        if (day.spawned)
        {
            int i = 0;
            // Cargo snapshots are applied by index in Packages() order, which is the same order
            // SpawnCargo and CaptureWorld use.
            foreach (var type in _activeOrder.Packages())
            {
                var body = day.cargo[i++];
                body.Restore(SpawnItem(type, body.position, body.rotation).Rigidbody);
            }
        }
        // Transforms are synced so the bed check in UpdateLoadedCargo sees the restored positions
        // in this same frame.
        Physics.SyncTransforms();
        if (day.spawned) UpdateLoadedCargo();
        RefreshOrders();
    }

    private void CaptureWorld()
    {
        _day.balance = _wallet.Balance;
        _day.rover = new BodySnapshot(_roverBody);
        _day.oxygen = _oxygen.SecondsRemaining;
        _day.suffocationElapsed = _oxygen.SuffocationElapsed;
        // Cargo snapshots are stored only while cargo exists, which keeps day.cargo.Count equal to
        // the package count as ValidateSave requires.
        _day.cargo = _day.spawned
            ? _cargo.Select(item => new BodySnapshot(item.Rigidbody)).ToList()
            : new List<BodySnapshot>();
    }

    /// <summary>
    /// Runs every Playing frame. It chooses objective text for one of three states (heading home,
    /// an active order before or after pickup, or no order), handles interact and restart presses,
    /// advances the delivery timer and builds the HUD prompt.
    /// </summary>
    private void UpdateDelivery()
    {
        string heading = "Заказы", body = CanEndShift
            ? "Откройте инфопанель лунохода, чтобы завершить смену или выбрать заказ."
            : _day.jobs.Any(job => job.result == JobResult.Open)
                ? "Откройте инфопанель лунохода и выберите заказ."
                : "Заказы закончились, а квота не выполнена. Начните день заново.";
        string status = "";
        string prompt = "";

        void AddPromptLine(string line) => prompt = prompt.Length == 0 ? line : prompt + "\n" + line;

        bool lightCargo = false;
        bool lateDelivery = false;
        // Interaction requires the info panel not to hold the mouse, the hook to be idle and a
        // speed under 2 units per second, since the squared speed is compared with 4.
        bool ready = !_infoPanel.CapturesMouse && !_hook.IsBusy && _roverBody.linearVelocity.sqrMagnitude < 4f;
        bool pressed = ready && _interact.WasPressedThisFrame();
        bool returning = _day.returningHome;
        // The restart prompt is offered at home only when not already returning, because arriving
        // home while returning ends the day instead.
        bool atHome = !returning && At(_home);
        if (atHome && ready && _restartAtHome.WasPressedThisFrame())
        {
            RestartDay();
            return;
        }
        if (returning)
        {
            heading = "Вернуться домой";
            body = "Выдвигайтесь в Горизонт, 7, Жилой модуль.";
            // Reaching home while returning ends the day at once, which pays the quota or loses
            // the campaign.
            if (At(_home)) { FinishDay(); return; }
        }
        else if (_activeOrder != null)
        {
            bool endingStage = _activeOrder.IsEndingStage;
            var realOrigin = Station(_activeOrder.origin);
            var realDestination = Station(_activeOrder.destination);
            // When the origin and destination areas overlap, AtStop counts the rover only at the
            // nearer station, so pickup and drop-off cannot both trigger in one spot.
            bool atOrigin = AtStop(realOrigin, realDestination);
            bool atDestination = AtStop(realDestination, realOrigin);
            if (!_day.spawned)
            {
                heading = !endingStage ? "Заберите груз" : _activeOrder.stage == 1
                    ? "Заберите пустую коробку" : "Заберите пополненную коробку";
                body = _activeOrder.origin.Label;
                if (atOrigin)
                {
                    prompt = _overlay.KeyPrompt(_interactKey,
                        endingStage ? "Получить коробку · остановите луноход" : "Выдать груз · остановите луноход");
                    if (pressed) SpawnCargo();
                }
            }
            else
            {
                // Counted before any state change so the status, the pay check and the delivery
                // condition all use the same number of items in the bed.
                int delivered = UpdateLoadedCargo();
                status = $"В кузове {delivered}/{_cargo.Count}";
                heading = endingStage ? "Доставьте коробку" : "Груз получен";
                body = $"Выдвигайтесь к месту доставки.\n{_activeOrder.destination.Label}";
                bool onTime = true;
                if (!endingStage)
                {
                    lightCargo = delivered < _cargo.Count;
                    // Ending stages are reusable station checkpoints, so their route has no limit.
                    if (!_day.departed && !atOrigin) _day.departed = true;
                    // Time.deltaTime is scaled, so the timer stops while the game is frozen.
                    if (_day.departed) _day.elapsed += Time.deltaTime;
                    float remaining = ActiveLimit - _day.elapsed;
                    onTime = remaining >= 0f;
                    // The warning covers the last 30 seconds and stays on after the limit has
                    // passed.
                    lateDelivery = _day.departed && remaining <= DeliveryWarningSeconds;
                    if (!onTime) status += "  ·  Просрочено";
                    if (!_day.departed) prompt = "Таймер пойдёт с выездом";
                }
                // Handing in needs at least one item in the bed; with fewer than all items,
                // ResolveOrder marks the job failed and pays nothing.
                if (atDestination && delivered > 0)
                {
                    prompt = _overlay.KeyPrompt(_interactKey,
                        endingStage ? "Сдать коробку · остановите луноход" : "Сдать груз · остановите луноход");
                    if (pressed) { ResolveOrder(delivered, onTime); return; }
                }
            }
        }
        if (atHome) AddPromptLine(_overlay.KeyPrompt(_restartKey, "Начать день заново · остановите луноход"));
        // The radiation hint appears only in the High zone.
        if (_radiation != null && _radiation.GetLevel(_roverBody.position) == RadiationLevel.High)
            AddPromptLine("В зоне высокой радиации повороты влево и вправо меняются местами");
        if (lightCargo) AddPromptLine("Заказ оплачивается только при доставке всего груза");
        if (lateDelivery) AddPromptLine("Чем дольше просрочка, тем меньше оплата, вплоть до нуля");
        _notificationHud.SetObjective(heading, body);
        _overlay.ShowHud(status, prompt);
        _overlay.ShowOxygenWarning(_oxygen.SecondsRemaining <= 0f);
    }

    private bool At(Transform station)
    {
        Vector3 offset = station.position - _roverBody.position;
        // The check is a vertical cylinder: within 12 units of height and within _stationRadius
        // horizontally.
        return Mathf.Abs(offset.y) < 12f && new Vector2(offset.x, offset.z).sqrMagnitude <= _stationRadius * _stationRadius;
    }

    /// <summary>
    /// True at the station when the two stops are the same, or the rover is not also at the other
    /// stop, or this stop is the closer of the two.
    /// </summary>
    private bool AtStop(Transform station, Transform other) => At(station) &&
        (station == other || !At(other) ||
        (station.position - _roverBody.position).sqrMagnitude < (other.position - _roverBody.position).sqrMagnitude);
    /// <summary>
    /// Throws KeyNotFoundException for an address whose key matches no station name.
    /// </summary>
    private Transform Station(CampaignAddress address) => _stationById[address.Key];

    /// <summary>
    /// The limit depends on the day's tier and the straight-line distance between the two stations.
    /// </summary>
    private float TimeLimit(CampaignOrder order) => order.TimeLimit(Tier,
        Vector3.Distance(Station(order.origin).position, Station(order.destination).position));

    // A two-box regular order with only one bed space is rejected wholly, not partially removed.
    private void SpawnCargo()
    {
        // Cargo is created only when the bed has room for every package of the order.
        if (_cargoBed.HasSpace(_activeOrder.PackageCount))
        {
            bool existing = _cargo.Count > 0;
            // A reused ending-stage box is reactivated instead of spawning a new one.
            if (existing) _cargo[0].gameObject.SetActive(true);
            else foreach (var type in _activeOrder.Packages()) SpawnItem(type, _roverBody.position, Quaternion.identity);

            // If loading fails, the reused box is hidden again or the new spawns are destroyed,
            // and the no-space radio message is shown.
            if (_cargoBed.TryLoad(_cargo.Select(item => item.Rigidbody).ToArray()))
            {
                _day.spawned = true;
                UpdateLoadedCargo();
                return;
            }
            if (existing) _cargo[0].gameObject.SetActive(false);
            else ClearCargo();
        }
        SetRadio("Мало места в кузове", "Освободите места для всех упаковок заказа.", 0);
    }

    /// <summary>
    /// Spawned items are parented under this object and registered in _cargo; the price comes from
    /// the item type's config.
    /// </summary>
    private Item SpawnItem(ItemType type, Vector3 position, Quaternion rotation)
    {
        var config = _items.GetItem(type);
        var item = Instantiate(config.Prefab, position, rotation, transform);
        item.Initialize(type, config.Price);
        _cargo.Add(item);
        return item;
    }

    private int UpdateLoadedCargo()
    {
        bool lost = false;
        foreach (var item in _cargo)
        {
            // An item counts as loaded only while it exists, is active and the hook reports it
            // resting in the bed. An item dropping out of the set plays the cargo-lost sound once
            // per frame, however many fell.
            if (item != null && item.gameObject.activeInHierarchy && _hook.IsCargoInBed(item.Rigidbody)) _loadedCargo.Add(item);
            else if (_loadedCargo.Remove(item)) lost = true;
        }
        if (lost && SoundManager.Instance != null) SoundManager.Instance.Play("CargoLost");
        return _loadedCargo.Count;
    }

    private void ResolveOrder(int delivered, bool onTime)
    {
        var order = _activeOrder;
        // Full pay needs every package and an on-time arrival; a complete late delivery still pays
        // the scaled amount, and an incomplete one pays 0.
        bool complete = delivered == order.PackageCount;
        bool paid = complete && onTime;
        // List.Find returns null when no job has this id, so the active order must be one of
        // today's jobs.
        _day.jobs.Find(job => job.id == order.id).result = paid ? JobResult.Delivered : JobResult.Failed;

        // For an ending stage, the next open stage is looked up after this job was marked, so the
        // lookup skips it.
        var nextEnding = order.IsEndingStage ? NextEndingStage(_day) : null;
        // A late delivery loses pay in a straight line from full at the limit to zero at twice the
        // limit. With a limit of 120 s and 180 s elapsed, payFactor is 2 - 1.5 = 0.5, so a reward of
        // 100 pays 50.
        float payFactor = onTime ? 1f : Mathf.Clamp01(2f - _day.elapsed / ActiveLimit);
        int pay = complete ? Mathf.FloorToInt(order.reward * payFactor) : 0;
        // Intermediate ending stages are not recorded in the wallet; only the final stage, or any
        // regular or story order, records its pay and its delivered and lost counts.
        if (nextEnding == null) _wallet.RecordDelivery(pay, delivered, order.PackageCount - delivered);
        // Only orders with a positive day are added to successfulStory, which later drives ending
        // choice and the ending description.
        if (paid && order.day > 0) _day.successfulStory.Add(order.id);
        SetRadio(paid ? order.success : order.failure, paid ? order.radioSuccess : order.radioFailure, pay);

        if (nextEnding != null)
        {
            // Between ending stages the same box is hidden and kept in _cargo for SpawnCargo to
            // reuse. The route timer is left untouched because ending stages never advance it.
            _cargo[0].gameObject.SetActive(false);
            _loadedCargo.Clear();
            _day.spawned = false;
        }
        else ClearCargo();
        _activeOrder = nextEnding;
        _day.activeId = nextEnding?.id;
        RefreshOrders();
    }

    /// <summary>
    /// Returns the open ending stage with the lowest stage number, or null once all are resolved.
    /// </summary>
    private CampaignOrder NextEndingStage(CampaignDay day) => day.jobs
        .Where(job => job.result == JobResult.Open).Select(job => _orderById[job.id])
        .Where(order => order.IsEndingStage).OrderBy(order => order.stage).FirstOrDefault();

    /// <summary>
    /// Also resets the pickup, departure and timer state, so the next order starts fresh.
    /// </summary>
    private void ClearCargo()
    {
        foreach (var item in _cargo) if (item != null) Destroy(item.gameObject);
        _cargo.Clear();
        _loadedCargo.Clear();
        _day.spawned = false;
        _day.departed = false;
        _day.elapsed = 0f;
    }

    private void SetRadio(string result, string dialogue, int pay)
    {
        // Builds the text "result · +pay$", then a newline and the dialogue, which ShowRadio
        // parses back. For example, a pay of 50 gives " · +50$".
        string payment = pay > 0 ? $" · +{pay}$" : "";
        // Stored on the day so it is saved and shown again after ShowDay or a reload.
        _day.radio = string.IsNullOrEmpty(result) ? dialogue
            : string.IsNullOrEmpty(dialogue) ? result + payment : result + payment + "\n" + dialogue;
        ShowRadio();
    }

    private void ShowRadio()
    {
        if (string.IsNullOrWhiteSpace(_day.radio)) return;
        var lines = _day.radio.Trim().Split('\n', System.StringSplitOptions.RemoveEmptyEntries);
        for (int index = 0; index < lines.Length; index++)
        {
            var line = lines[index].Trim();
            if (line.Length == 0) continue;
            int paymentStart = line.LastIndexOf(" · +", System.StringComparison.Ordinal);
            // Only the first line may carry a payment. For "Done · +50$", the text after the
            // 4-character " · +" marker and before "$" is "50", so "Done" and "+50$" become two
            // notifications.
            if (index == 0 && paymentStart >= 0 && line.EndsWith('$') &&
                int.TryParse(line[(paymentStart + 4)..^1], out int amount))
            {
                _notificationHud.Push("Радиосвязь", line[..paymentStart]);
                _notificationHud.Push("Оплата", $"+{amount}$");
                continue;
            }
            // Other lines split at the first colon into a title and a body, for example "Base:
            // text". A line without a colon, or one ending in a colon, falls back to the radio
            // title.
            int separator = line.IndexOf(':');
            if (separator > 0 && separator + 1 < line.Length) _notificationHud.Push(line[..separator].Trim(), line[(separator + 1)..].Trim());
            else _notificationHud.Push("Радиосвязь", line);
        }
    }

    private void Accept(Order view)
    {
        // Accepting is ignored unless the game is playing, nothing is active, the player is not
        // heading home and the card allows it.
        if (_mode != Mode.Playing || _day.returningHome || _activeOrder != null || !view.canAccept) return;
        _activeOrder = _orderById[view.id];
        _day.activeId = view.id;
        _infoPanel.Close();
        RefreshOrders();
    }

    private void EndShift()
    {
        if (_mode != Mode.Playing || !CanEndShift) return;
        _day.returningHome = true;
        _infoPanel.Close();
        RefreshOrders();
    }

    // Synthetic relay and return-home cards reuse the selectable hologram path.
    private void RefreshOrders()
    {
        var views = new List<Order>();
        // On the final day, all ending stages collapse into one relay card whose id is the current
        // stage, so accepting it activates that stage.
        if (_day.day == FinalDay)
        {
            var finalJobs = _day.jobs.Where(job => _orderById[job.id].IsEndingStage).ToList();
            var current = _activeOrder?.IsEndingStage == true ? _activeOrder : NextEndingStage(_day);
            // Assumes at least one ending job exists on the final day.
            var first = _orderById[finalJobs[0].id];
            var last = _orderById[finalJobs[^1].id];
            int delivered = finalJobs.Count(job => job.result == JobResult.Delivered);
            string description = current == null ? "Коробка доставлена."
                : $"Без таймера\nЭтап {current.stage}/{finalJobs.Count} · {current.title}\n{current.contents}\n\n"
                + "Сдавайте коробку на каждой остановке и забирайте её с пополнением.";
            // Once every stage is done, the card shows the last stage's id and route and cannot be
            // accepted.
            var relay = new Order { id = current?.id ?? last.id, title = "Финальный маршрут", description = description,
                listTitle = "Финальный маршрут", fromCity = (current?.origin ?? first.origin).Label,
                toCity = (current?.destination ?? last.destination).Label, price = last.reward,
                status = $"{delivered}/{finalJobs.Count}", canAccept = current != null && _activeOrder == null && !_day.returningHome };
            AddCargo(relay, "Параллелепипед", 1, ItemType.ParallelogramCargo);
            views.Add(relay);
        }
        foreach (var job in _day.jobs)
        {
            var order = _orderById[job.id];
            if (order.IsEndingStage) continue;
            bool accepted = _activeOrder == order;
            bool openJob = job.result == JobResult.Open;
            string status = job.result == JobResult.Delivered ? "Сдан" : job.result == JobResult.Failed ? "Не сдан"
                : accepted ? "В пути" : null;
            string limitLine = "Лимит " + Clock(TimeLimit(order));
            string category = order.IsStory ? "Сюжет · " + order.line : "Обычный · " + order.line;
            // The difficulty label shows the day's tier for every card, not each order's own
            // difficulty field.
            string difficulty = Tier == OrderType.Easy ? "Лёгкий" : Tier == OrderType.Medium ? "Средний" : "Тяжёлый";
            var view = new Order { id = order.id, title = order.title,
                description = $"{category} · {difficulty}\n{limitLine}\n{order.sender} / {order.recipient}\n\n{order.contents}",
                fromCity = order.origin.city,
                fromHouse = $"{order.origin.building}, {order.origin.name}",
                toCity = order.destination.city,
                toHouse = $"{order.destination.building}, {order.destination.name}", price = order.reward,
                status = status, canAccept = openJob && _activeOrder == null && !_day.returningHome };
            AddCargo(view, "Кубы", order.boxes, ItemType.BoxCargo);
            AddCargo(view, "Параллелепипеды", order.blocks, ItemType.ParallelogramCargo);
            AddCargo(view, "Цилиндры", order.cylinders, ItemType.CyllinderCargo);
            views.Add(view);
        }
        // The home card is placed at the top of the list while heading home.
        if (_day.returningHome) views.Insert(0, new Order { id = HomeOrderId, title = "Вернуться домой",
            description = $"Квота дня {_day.quota}$", fromCity = "Луна", toCity = "Горизонт", toHouse = "7, Жилой модуль", status = "Домой" });
        _ordersView.SetDayStatus(_day.day, _wallet.Balance, _day.quota);
        string notice = null;
        if (QuotaMet && !_day.returningHome)
            notice = EndingPending ? "Квота выполнена. Для завершения смены пройдите финальный маршрут."
                : _activeOrder != null ? "Квота выполнена. Завершите текущий заказ."
                : views.Any(view => view.canAccept) ? "Квота выполнена. Можете продолжить выполнять заказы или завершить смену."
                : "Квота выполнена. Можете завершить смену.";
        // The end-shift action is passed only when CanEndShift holds, so a null callback hides or
        // disables that option.
        _ordersView.Populate(views, Accept, CanEndShift ? EndShift : null, notice);
    }

    private void AddCargo(Order view, string label, int count, ItemType type)
    {
        // Shown weight is the Rigidbody mass of one prefab of the type; rows with a zero count are
        // left out.
        if (count > 0) view.cargo.Add(new CargoItem { name = label, count = count,
            weightKg = _items.GetItem(type).Prefab.GetComponent<Rigidbody>().mass });
    }

    private static string Clock(float seconds)
    {
        // Rounding up means a limit of 125.2 s shows as 02:06, never less than the real time.
        int rounded = Mathf.CeilToInt(seconds);
        return $"{rounded / 60:00}:{rounded % 60:00}";
    }

    private void FinishDay()
    {
        // If the balance cannot cover the quota, the campaign ends in failure. On success the
        // final day ends the campaign, and any other day moves to the next one, carrying the story
        // successes forward.
        if (!_wallet.TryPayQuota(_day.quota)) { StartCoroutine(FinishCampaign(false)); return; }
        if (_day.day == FinalDay) { StartCoroutine(FinishCampaign(true)); return; }
        _notificationHud.ClearNotifications();
        // PrepareDay reads the wallet balance after the quota payment, so the new day starts from
        // that balance.
        PrepareDay(_day.day + 1, _day.successfulStory);
        StartCoroutine(ShowDay(true));
    }

    private IEnumerator ShowDay(bool paidQuota)
    {
        Freeze();
        _overlay.SetScreen("");
        // After a paid quota the screen fades over 0.45 s; at load the fade takes 0 s, so it is
        // black at once.
        yield return _overlay.Fade(1f, paidQuota ? 0.45f : 0f);
        string prefix = paidQuota ? "Квота выполнена\n\n" : "";
        _overlay.SetScreen(prefix + $"День {_day.day}\nТекущая квота {_day.quota}$");
        // Realtime waits are needed because Freeze has set timeScale to 0.
        yield return new WaitForSecondsRealtime(2.3f);
        yield return Resume();
        // Shows the stored radio message again once play resumes, which covers messages restored
        // from a save.
        ShowRadio();
    }

    private IEnumerator FinishCampaign(bool successful)
    {
        Freeze();
        _overlay.SetScreen("");
        yield return _overlay.Fade(1f, 0.4f);
        if (!successful) { ShowGameOver("Деньги закончились"); yield break; }
        _overlay.SetScreen("Квота выполнена");
        yield return new WaitForSecondsRealtime(1.7f);
        _mode = Mode.Finished;
        // Only jobs with a positive stage, the ending stages, are passed to DescribeEndings.
        var finalOrders = _day.jobs.Select(job => _orderById[job.id]).Where(order => order.stage > 0);
        _overlay.SetCampaignEnding(_notificationHud, _catalog.DescribeEndings(_day.successfulStory, finalOrders), ("Перезапустить", RestartCampaign), ("Выйти в главное меню", ReturnToMenu));
    }

    // A missed delivery is recoverable; oxygen reaching zero ends the run as a failure.
    private IEnumerator FinishFromSuffocation()
    {
        Freeze();
        _overlay.SetScreen("");
        yield return _overlay.Fade(1f, 0.4f);
        if (SoundManager.Instance != null) SoundManager.Instance.Play("Dead");
        ShowGameOver("Кислород кончился");
    }

    // A terminal game-over retains the same runnable day, this campaign, or the menu.
    private void ShowGameOver(string heading)
    {
        _mode = Mode.Finished;
        // Restarting the day reloads _morning, so a game over loses only the current day.
        _overlay.SetMenu(heading, ("Перезапустить текущий день", RestartDay), ("Перезапустить кампанию", RestartCampaign), ("Выйти в главное меню", ReturnToMenu));
    }

    private IEnumerator Pause()
    {
        // Freezes first so nothing moves during the 0.4 s fade; Paused is set only after the fade,
        // so Escape cannot resume mid-fade.
        Freeze();
        _overlay.SetScreen("");
        yield return _overlay.Fade(1f, 0.4f);
        _mode = Mode.Paused;
        _overlay.SetMenu("Пауза",
            ("Возобновить", () => StartCoroutine(Resume())),
            ("Пройти день заново", RestartDay),
            ("Сохранить", SaveGame),
            ("Загрузить", LoadGame),
            ("Выйти в меню", ReturnToMenu));
    }

    private IEnumerator Resume()
    {
        // Buttons are disabled and the mode stays Transition until the fade-out finishes, then
        // time is unfrozen.
        _mode = Mode.Transition;
        _overlay.DisableButtons();
        yield return _overlay.Fade(0f, 0.4f);
        _overlay.SetScreen("");
        Time.timeScale = 1f;
        _ownsTime = false;
        _mode = Mode.Playing;
    }

    private void Freeze()
    {
        _mode = Mode.Transition;
        _ownsTime = true;
        Time.timeScale = 0f;
        // The cursor is released so the overlay menus can be clicked.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        _overlay.HideHud();
    }

    private void SaveGame()
    {
        try
        {
            // The world is captured into _day first, so the save holds the live rover, oxygen,
            // balance and cargo.
            CaptureWorld();
            new CampaignSave { current = _day, morning = _morning }.Write();
            _overlay.SetNotice("Игра сохранена");
        }
        catch (System.Exception exception) when (exception is System.IO.IOException or System.UnauthorizedAccessException)
        {
            Debug.LogWarning(exception.Message, this);
            _overlay.SetNotice("Не удалось сохранить игру");
        }
    }

    /// <summary>
    /// The save is read and validated before the reload starts, so an unreadable or mismatched file
    /// leaves the current game running and shows a notice.
    /// </summary>
    private void LoadGame()
    {
        if (!CampaignSave.Exists) { _overlay.SetNotice("Сохранение ещё не создано"); return; }
        try
        {
            var save = CampaignSave.Read();
            PrepareSaveForLoad(save);
            Reload(save);
        }
        catch (System.Exception exception) when (exception is System.IO.IOException or System.IO.InvalidDataException or System.UnauthorizedAccessException or System.ArgumentException)
        {
            Debug.LogWarning(exception.Message, this);
            _overlay.SetNotice("Не удалось загрузить сохранение");
        }
    }

    /// <summary>
    /// Both days are validated before either is rewritten, and a failure throws
    /// InvalidDataException.
    /// </summary>
    private void PrepareSaveForLoad(CampaignSave save)
    {
        ValidateSave(save.current);
        ValidateSave(save.morning);
        UpdateSavedEnding(save.current, save.version);
        UpdateSavedEnding(save.morning, save.version);
    }

    /// <summary>
    /// Open ending jobs are swapped, stage by stage, for the stages ChooseEndingStages now picks
    /// from the same successes, and the active id follows the swap.
    /// </summary>
    private void UpdateSavedEnding(CampaignDay day, int saveVersion)
    {
        if (day.day != FinalDay) return;
        var replacements = _catalog.ChooseEndingStages(day.successfulStory).ToDictionary(order => order.stage);
        foreach (var job in day.jobs)
            if (job.result == JobResult.Open && replacements.TryGetValue(_orderById[job.id].stage, out var changed))
            {
                if (day.activeId == job.id) day.activeId = changed.id;
                job.id = changed.id;
            }
        // Only version 1 saves get the following migration of the active ending stage.
        if (saveVersion != 1) return;
        var next = NextEndingStage(day);
        if (string.IsNullOrEmpty(day.activeId))
        {
            // With no active order but at least one ending stage already delivered, the next stage
            // becomes active so the relay can continue.
            if (next != null && day.jobs.Any(job => job.result == JobResult.Delivered && _orderById[job.id].IsEndingStage))
            {
                day.activeId = next.id;
                return;
            }
        }
        else if (_orderById[day.activeId].IsEndingStage)
        {
            // An active ending stage is moved to the next open stage with its route timer cleared.
            var old = _orderById[day.activeId];
            day.activeId = next.id;
            day.departed = false;
            day.elapsed = 0f;
            // The saved box snapshot is dropped when the stage changed or the old stage had zero
            // reward.
            if (old.reward == 0 || old != next)
            {
                day.spawned = false;
                day.cargo.Clear();
            }
        }
    }

    private void ValidateSave(CampaignDay day)
    {
        // Checks day and quota ranges, a non-negative balance, at least two jobs that are all
        // known orders, that any active id is an open job, that spawned cargo matches the package
        // count, and that heading home implies no active order, a met quota and no open ending
        // stage.
        if (day.day < 1 || day.day > FinalDay || day.quota < 200 || day.quota > 300 || day.balance < 0 || day.jobs == null || day.jobs.Count < 2
            || day.successfulStory == null || day.cargo == null || day.jobs.Any(job => job == null || string.IsNullOrEmpty(job.id) || !_orderById.ContainsKey(job.id))
            || !string.IsNullOrEmpty(day.activeId) && !day.jobs.Any(job => job.id == day.activeId && job.result == JobResult.Open)
            || day.spawned && (string.IsNullOrEmpty(day.activeId) || day.cargo.Count != _orderById[day.activeId].PackageCount)
            || day.returningHome && (!string.IsNullOrEmpty(day.activeId)
                || day.balance < day.quota || day.day == FinalDay && day.jobs.Any(job => job.result == JobResult.Open && _orderById[job.id].IsEndingStage)))
            throw new InvalidDataException("Campaign save does not match the quest catalog.");
    }

    /// <summary>
    /// The morning copy becomes the current day, so the reloaded day repeats from its start while
    /// keeping the same morning.
    /// </summary>
    private void RestartDay() => Reload(new CampaignSave { current = _morning.Copy(), morning = _morning });

    /// <summary>
    /// Reloads with no staged save, which starts a fresh campaign at _startingDay.
    /// </summary>
    private void RestartCampaign() => Reload(null);

    private void ReturnToMenu()
    {
        OpenScene("alsavio_menu_test");
    }

    private void Reload(CampaignSave save)
    {
        _pendingLoad = save;
        // Reloads the current scene; Start picks the staged save up from the static field.
        OpenScene(gameObject.scene.name);
    }

    private void OpenScene(string sceneName)
    {
        // Entering Transition blocks Update input and Escape while the scene load is pending.
        _mode = Mode.Transition;
        _overlay.DisableButtons();
        // SceneManager is used directly when no LevelLoader instance exists.
        if (LevelLoader.Instance != null) LevelLoader.Instance.StartLoadScene(sceneName, LoadSceneMode.Single);
        else SceneManager.LoadScene(sceneName);
    }

    /// <summary>
    /// Stops any Geiger loop when the component is disabled.
    /// </summary>
    private void OnDisable() => SetGeigerSound(RadiationLevel.Normal);

    private void OnDestroy()
    {
        _overlay?.Destroy();
        // Time is restored only if this object froze it, so a scene loaded from a pause or
        // game-over menu does not start frozen.
        if (_ownsTime) Time.timeScale = 1f;
    }

    /// <summary>
    /// Only Playing accepts gameplay input; Transition covers fades and scene loads, and Finished
    /// leaves only the end menus.
    /// </summary>
    private enum Mode { Transition, Playing, Paused, Finished }
}
