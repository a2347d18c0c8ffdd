/*
 * Moves a world-space info panel between its resting pose under its parent and a pose framed in
 * front of the main camera, using a four-state machine. A left click on the closed panel starts an
 * eased flight. LateUpdate re-aims that flight every frame at the camera-fitted pose. A click on
 * the exit box, Close, a lost camera or disabling the component flies or snaps the panel back.
 * SetState is the one place that toggles the panel collider, exit collider, canvas and raycaster.
 * A separate status canvas, built by InitializeStatusDisplay, shows a countdown or a title while
 * the panel is closed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

// Keeps the side panel framed in the camera view and lets it zoom into place.
[DisallowMultipleComponent]
[RequireComponent(typeof(BoxCollider))]
[DefaultExecutionOrder(250)]
public sealed class RoverInfoPanel : MonoBehaviour
{
    /// <summary>
    /// Opening and Closing are flights in progress. Only Open enables the panel canvas and exit
    /// collider, and only Closed enables the panel collider and status canvas.
    /// </summary>
    private enum PanelState { Closed, Opening, Open, Closing }

    [SerializeField]
    private Canvas _canvas;

    [SerializeField]
    [Range(0.1f, 1f)]
    private float _viewportFill = 0.95f;

    [SerializeField]
    [Min(0.01f)]
    private float _flightDuration = 0.45f;

    [SerializeField]
    private Sprite _timerFrame;

    /// <summary>
    /// Tested by IsPointerOverExit with its own ray-box check in the collider's local space, not by
    /// a physics raycast.
    /// </summary>
    [SerializeField]
    private BoxCollider _exitCollider;

    private static readonly Color32 StatusOrange = new Color32(255, 122, 26, 255);

    private PanelState _state;
    private BoxCollider _panelCollider;
    private GraphicRaycaster _raycaster;
    private Camera _camera;
    private Vector3 _homePosition;
    private Quaternion _homeRotation;
    /// <summary>
    /// Chosen so that camera rotation times this offset, applied to the root, turns the canvas
    /// itself to exactly the camera's rotation.
    /// </summary>
    private Quaternion _canvasRotationOffset;
    /// <summary>
    /// Axis-aligned box around the collider as seen in camera space once framed, relative to the
    /// root's position. It is computed once in Awake, so later scale changes are not reflected.
    /// </summary>
    private Bounds _viewBounds;
    private Vector3 _flightStartPosition;
    private Quaternion _flightStartRotation;
    private float _flightElapsed;
    private Canvas _statusCanvas;
    private TMP_Text _statusLabel;
    /// <summary>
    /// -1 means no order. Otherwise it holds the whole seconds shown, cached so the label is
    /// rebuilt only when that second changes.
    /// </summary>
    private int _timerSeconds = -1;

    /// <summary>
    /// True while open and during both flights, so callers can tell the panel is handling mouse
    /// clicks.
    /// </summary>
    internal bool CapturesMouse => _state != PanelState.Closed;

    /// <summary>
    /// Builds a sibling canvas with the panel canvas's local pose, scale and size, so it draws
    /// where the panel sits while closed. It must run before SetOrderTime passes a value, because
    /// UpdateStatusLabel writes to the label it creates.
    /// </summary>
    internal void InitializeStatusDisplay(TMP_FontAsset font)
    {
        var panel = (RectTransform)_canvas.transform;
        _statusCanvas = new GameObject("Info Panel Status", typeof(RectTransform), typeof(Canvas))
            .GetComponent<Canvas>();
        _statusCanvas.gameObject.layer = _canvas.gameObject.layer;
        _statusCanvas.renderMode = RenderMode.WorldSpace;
        // SetState only toggles this canvas once it exists, so its first visibility is set here
        // from the current state.
        _statusCanvas.enabled = _state == PanelState.Closed;

        var status = (RectTransform)_statusCanvas.transform;
        status.SetParent(panel.parent, false);
        status.SetLocalPositionAndRotation(panel.localPosition, panel.localRotation);
        status.localScale = panel.localScale;
        status.sizeDelta = panel.rect.size;

        var background = CreateStatusGraphic<Image>("Background", status, new Vector2(1380f, 540f));
        background.color = new Color32(32, 17, 7, 230);

        // Uses the background's size and is sliced with an unfilled centre, so only the sprite's
        // border is drawn over the background.
        var frame = CreateStatusGraphic<Image>("Frame", background.rectTransform, background.rectTransform.sizeDelta);
        frame.sprite = _timerFrame;
        frame.type = Image.Type.Sliced;
        frame.fillCenter = false;
        frame.color = StatusOrange;

        _statusLabel = CreateStatusGraphic<TextMeshProUGUI>("Status",
            background.rectTransform, new Vector2(1280f, 470f));
        _statusLabel.font = font;
        _statusLabel.alignment = TextAlignmentOptions.Center;
        UpdateStatusLabel();
    }

    internal void SetOrderTime(float? remaining)
    {
        // Rounds up so that 0.2 s left still shows 00:01. Negative time clamps to 0, and null maps
        // to -1. For example, 125.3 becomes 126, which displays as "02:06".
        var seconds = remaining.HasValue
            ? Mathf.Max(0, Mathf.CeilToInt(remaining.Value)) : -1;
        if (seconds == _timerSeconds)
            return;

        _timerSeconds = seconds;
        UpdateStatusLabel();
    }

    private void UpdateStatusLabel()
    {
        var hasOrder = _timerSeconds >= 0;
        // Minutes are only zero-padded, not capped, so 6000 s shows as "100:00". With no order,
        // the fixed title text is shown.
        _statusLabel.text = hasOrder
            ? $"{_timerSeconds / 60:00}:{_timerSeconds % 60:00}"
            : "ИнфоПанель";
        _statusLabel.fontSize = hasOrder ? 330f : 176f;
        _statusLabel.fontStyle = hasOrder ? FontStyles.Normal : FontStyles.Bold;
        _statusLabel.color = hasOrder ? Color.white : StatusOrange;
    }

    private static T CreateStatusGraphic<T>(string name, RectTransform parent, Vector2 size)
        where T : Graphic
    {
        var graphic = new GameObject(name, typeof(RectTransform), typeof(T)).GetComponent<T>();
        graphic.gameObject.layer = parent.gameObject.layer;
        graphic.rectTransform.SetParent(parent, false);
        graphic.rectTransform.sizeDelta = size;
        // Status graphics never take raycasts, so they cannot block pointer hits.
        graphic.raycastTarget = false;
        return graphic;
    }

    // Starts the panel's flight back to the position that the rover defines.
    public void Close()
    {
        // Closing from Opening starts from the current mid-flight pose, because BeginFlight
        // records the present transform.
        if (_state == PanelState.Open || _state == PanelState.Opening)
            BeginFlight(PanelState.Closing);
    }

    private void Awake()
    {
        _panelCollider = GetComponent<BoxCollider>();
        _raycaster = _canvas.GetComponent<GraphicRaycaster>();
        _homePosition = transform.localPosition;
        _homeRotation = transform.localRotation;
        _canvasRotationOffset = Quaternion.Inverse(_canvas.transform.rotation) * transform.rotation;
        // Must follow the offset above, because GetViewBounds rotates by it.
        _viewBounds = GetViewBounds();
        SetState(PanelState.Closed);
    }

    private void Update()
    {
        var mouse = Mouse.current;
        // Ignores input while paused, with no mouse, with no press this frame, or with the cursor
        // locked.
        if (Time.timeScale == 0f || mouse == null || !mouse.leftButton.wasPressedThisFrame
            || Cursor.lockState == CursorLockMode.Locked)
            return;

        if (_state == PanelState.Closed)
        {
            var camera = Camera.main;
            if (camera != null && WasPanelClicked(camera, mouse))
            {
                SoundManager.PlayMenuClick();
                // The camera is captured once here. Later frames follow this camera even if
                // Camera.main changes.
                _camera = camera;
                _canvas.worldCamera = camera;
                BeginFlight(PanelState.Opening);
            }
        }
        else if (IsPointerOverExit(mouse.position.ReadValue()))
        {
            SoundManager.PlayMenuClick();
            Close();
        }
    }

    private void LateUpdate()
    {
        switch (_state)
        {
            case PanelState.Opening:
            case PanelState.Open:
                // If the captured camera is destroyed or disabled, the panel flies home from where
                // it is.
                if (_camera == null || !_camera.isActiveAndEnabled)
                {
                    BeginFlight(PanelState.Closing);
                    return;
                }

                // Recomputed every frame, so the opening flight chases a moving camera and the
                // open panel stays locked to it.
                var framedPosition = GetFramedPosition();
                var framedRotation = _camera.transform.rotation * _canvasRotationOffset;
                if (_state == PanelState.Opening)
                {
                    if (AdvanceFlight(framedPosition, framedRotation))
                        SetState(PanelState.Open);
                }
                else
                {
                    transform.SetPositionAndRotation(framedPosition, framedRotation);
                }
                break;

            case PanelState.Closing:
                var parent = transform.parent;
                // Home is recomputed from the parent every frame so the flight tracks a moving
                // parent. RestoreHome then snaps the exact local pose and releases the camera.
                if (AdvanceFlight(parent.TransformPoint(_homePosition),
                    parent.rotation * _homeRotation))
                    RestoreHome();
                break;
        }
    }

    private Bounds GetViewBounds()
    {
        var scale = transform.lossyScale;
        var half = Vector3.Scale(_panelCollider.size, scale) * 0.5f;
        var center = _canvasRotationOffset * Vector3.Scale(_panelCollider.center, scale);
        var right = _canvasRotationOffset * (Vector3.right * half.x);
        var up = _canvasRotationOffset * (Vector3.up * half.y);
        var forward = _canvasRotationOffset * (Vector3.forward * half.z);
        // Adding the absolute rotated axes gives the extents of the box enclosing the rotated
        // collider. For example, half-sizes of 1 by 0.5 turned 90° about z give extents 0.5 by 1.
        var extents = Abs(right) + Abs(up) + Abs(forward);
        return new Bounds(center, 2f * extents);
    }

    private Vector3 GetFramedPosition()
    {
        var extents = _viewBounds.extents;
        // Visible half-height at distance d is d·tan(fov/2). The distance makes the larger of
        // half-height and half-width/aspect fill _viewportFill. For example, extents 1 by 0.5,
        // aspect 16/9, fov 60 and fill 0.95 give 0.5625 / (0.577·0.95) ≈ 1.03.
        var halfFieldHeight = Mathf.Tan(0.5f * _camera.fieldOfView * Mathf.Deg2Rad);
        var distance = Mathf.Max(
            extents.y,
            extents.x / _camera.aspect) / (halfFieldHeight * _viewportFill);
        // Kept beyond the near plane, then pushed back by extents.z, so the box's front face
        // rather than its centre lies at that distance.
        distance = Mathf.Max(distance, _camera.nearClipPlane + 0.01f) + extents.z;

        var focusPoint = _camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, distance));
        // Subtracting the rotated box centre puts the box's centre, not the transform pivot, on
        // the viewport centre.
        return focusPoint - _camera.transform.rotation * _viewBounds.center;
    }

    private static Vector3 Abs(Vector3 value) =>
        new Vector3(Mathf.Abs(value.x), Mathf.Abs(value.y), Mathf.Abs(value.z));

    private bool WasPanelClicked(Camera viewCamera, Mouse mouse)
    {
        // Clicks over event-system UI objects never open the panel.
        if (UnityEngine.EventSystems.EventSystem.current != null
            && UnityEngine.EventSystems.EventSystem.current
                .IsPointerOverGameObject(mouse.deviceId))
            return false;

        // Makes transforms moved this frame visible to the raycasts before the next physics step.
        Physics.SyncTransforms();
        return IsPointerOverPanel(viewCamera, mouse.position.ReadValue());
    }

    internal bool IsPointerOverPanel(Camera viewCamera, Vector2 position)
    {
        if (!isActiveAndEnabled || _state != PanelState.Closed)
            return false;

        var ray = viewCamera.ScreenPointToRay(position);
        // Camera's culling mask with layer 2 cleared.
        var panelQueryMask = viewCamera.cullingMask & ~(1 << 2);
        var hasPanelHit = _panelCollider.Raycast(ray, out var panelHit, viewCamera.farClipPlane);
        // A hit counts only if no non-trigger collider on those layers lies in front of the panel
        // along the ray.
        return hasPanelHit
            && !Physics.Raycast(ray, panelHit.distance, panelQueryMask,
                QueryTriggerInteraction.Ignore);
    }

    internal bool IsPointerOverExit(Vector2 position)
    {
        if (!isActiveAndEnabled || _state != PanelState.Open || _camera == null)
            return false;

        var cameraRay = _camera.ScreenPointToRay(position);
        // Moving the ray into the exit transform's local space lets an axis-aligned box built from
        // the collider's centre and size handle that transform's rotation and scale.
        var worldToLocal = _exitCollider.transform.worldToLocalMatrix;
        var localRay = new Ray(
            worldToLocal.MultiplyPoint3x4(cameraRay.origin),
            worldToLocal.MultiplyVector(cameraRay.direction));

        return new Bounds(_exitCollider.center, _exitCollider.size).IntersectRay(localRay);
    }

    private void BeginFlight(PanelState state)
    {
        _flightStartPosition = transform.position;
        _flightStartRotation = transform.rotation;
        _flightElapsed = 0f;
        SetState(state);
    }

    private bool AdvanceFlight(Vector3 targetPosition, Quaternion targetRotation)
    {
        // Unscaled time lets a flight finish even when timeScale is 0.
        _flightElapsed += Time.unscaledDeltaTime;
        var t = Mathf.Clamp01(_flightElapsed / _flightDuration);
        // Eases in and out. For example, t = 0.25 gives 0.15625, and t = 0.5 gives 0.5.
        var smoothT = Mathf.SmoothStep(0f, 1f, t);
        transform.SetPositionAndRotation(
            Vector3.Lerp(_flightStartPosition, targetPosition, smoothT),
            Quaternion.Slerp(_flightStartRotation, targetRotation, smoothT));
        return t >= 1f;
    }

    private void SetState(PanelState state)
    {
        _state = state;
        var open = state == PanelState.Open;

        // The null check covers Awake's call, which can run before InitializeStatusDisplay has
        // built the status canvas.
        _panelCollider.enabled = state == PanelState.Closed;
        _exitCollider.enabled = open;
        _canvas.enabled = open;
        _raycaster.enabled = open;
        if (_statusCanvas != null)
            _statusCanvas.enabled = state == PanelState.Closed;
    }

    private void OnDisable()
    {
        // Disabling the component while open or mid-flight snaps the panel home and releases the
        // camera.
        if (_state != PanelState.Closed)
            RestoreHome();
    }

    private void RestoreHome()
    {
        transform.SetLocalPositionAndRotation(_homePosition, _homeRotation);
        _canvas.worldCamera = null;
        _camera = null;
        SetState(PanelState.Closed);
    }
}
