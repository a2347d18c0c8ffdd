/*
 * Builds a heading strip entirely in code and refreshes it from the rover and an optional target
 * on each ShowHeading call. Awake creates a scaled container holding a background, frame and bar,
 * sixteen tick images with a label on every fourth, and a hidden order marker carrying a distance
 * label. ShowHeading computes the rover's horizontal bearing, then slides and fades each tick by
 * its angular offset. It places the marker at the target's bearing, clamped to the strip, and
 * rewrites the distance text only when the rounded metre count changes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[DisallowMultipleComponent]
[RequireComponent(typeof(Canvas))]
public sealed class RoverCompass : MonoBehaviour
{
	[SerializeField] private Sprite _bar;
	[SerializeField] private Sprite _tick;
	[SerializeField] private Sprite _namedTick;
	[SerializeField] private Sprite _orderMarker;
	[SerializeField] private Sprite _frame;
	[SerializeField] private Material _backgroundMaterial;
	[SerializeField] private TMP_FontAsset _font;
	const float HalfFieldOfView = 90f;
	/// <summary>
	/// ScalePosition maps ±90 degrees of bearing onto ±375 units, about 4.17 units per degree.
	/// </summary>
	const float HalfScaleWidth = 375f;
	const int TickCount = 16;
	const int TicksPerCardinal = 4;
	private static readonly Color32 SpriteTint = new(194, 112, 25, 255);
	/// <summary>
	/// Labels are picked by i / TicksPerCardinal, so ticks 0, 4, 8 and 12, at bearings 0, 90, 180
	/// and 270, take these in order.
	/// </summary>
	private static readonly string[] Cardinals = { "С", "В", "Ю", "З" };

	private readonly CanvasGroup[] _ticks = new CanvasGroup[TickCount];
	private RectTransform _marker;
	private TMP_Text _distance;
	/// <summary>
	/// A rounded distance is never negative, so the first call with a target always writes the
	/// text.
	/// </summary>
	private int _lastDistance = -1;
	private float _heading;

	private void Awake()
	{
		var scale = new GameObject("Compass Scale", typeof(RectTransform)).GetComponent<RectTransform>();
		scale.gameObject.layer = gameObject.layer;
		scale.SetParent(transform, false);
		// Child sizes below are given in large units and shrunk a thousandfold by this scale.
		scale.localScale = Vector3.one * .001f;
		var panelSize = new Vector2(820f, 238f);

		var background = CreateGraphic<Image>("Background", scale, panelSize);
		background.material = _backgroundMaterial;
		background.color = new Color32(43, 18, 0, 166);
		var frame = CreateGraphic<Image>("Frame", scale, panelSize);
		frame.sprite = _frame;
		frame.type = Image.Type.Sliced;
		frame.fillCenter = false;
		frame.color = SpriteTint;

		var bar = CreateGraphic<Image>("Bar", scale, new Vector2(790f, 630f));
		bar.sprite = _bar;
		bar.color = SpriteTint;
		for (var i = 0; i < _ticks.Length; i++)
		{
			var named = i % TicksPerCardinal == 0;
			var tick = CreateGraphic<Image>("Direction Tick", scale, new Vector2(130f, 230f));
			tick.sprite = named ? _namedTick : _tick;
			tick.color = SpriteTint;
			_ticks[i] = tick.gameObject.AddComponent<CanvasGroup>();
			// Ticks stay invisible until the first ShowHeading call positions them.
			_ticks[i].alpha = 0f;
			if (named)
			{
				CreateLabel("Cardinal", tick.rectTransform, 112f).text = Cardinals[i / TicksPerCardinal];
			}
		}

		_marker = new GameObject("Order Marker", typeof(RectTransform)).GetComponent<RectTransform>();
		_marker.gameObject.layer = gameObject.layer;
		_marker.SetParent(scale, false);
		_marker.sizeDelta = new Vector2(256f, 256f);
		var backing = CreateGraphic<Image>("Backing", _marker, new Vector2(145f, 145f));
		backing.color = new Color32(29, 19, 12, 255);
		backing.rectTransform.localRotation = Quaternion.Euler(0f, 0f, 45f);
		var outline = CreateGraphic<Image>("Outline", _marker, _marker.sizeDelta);
		outline.sprite = _orderMarker;
		outline.color = SpriteTint;
		_distance = CreateLabel("Distance", _marker, 80f);
		_distance.rectTransform.sizeDelta = new Vector2(160f, 120f);
		_distance.enableAutoSizing = true;
		_distance.fontSizeMin = 60f;
		_distance.fontSizeMax = 80f;
		_marker.gameObject.SetActive(false);
	}

	internal void ShowHeading(Transform rover, Transform target)
	{
		var forward = Vector3.ProjectOnPlane(rover.forward, Vector3.up);
		// If the rover's forward is nearly vertical, the last valid heading is kept, so the strip
		// does not jump.
		if (forward.sqrMagnitude > .0001f) _heading = Bearing(forward);

		for (var i = 0; i < _ticks.Length; i++)
		{
			var angle = Mathf.DeltaAngle(_heading, i * 360f / TickCount);
			// Alpha is 1 within 75 degrees of the heading and fades linearly to 0 at 90. Example:
			// a tick 80 degrees away gets (80 - 90) / (75 - 90) ≈ 0.67.
			_ticks[i].alpha = Mathf.InverseLerp(HalfFieldOfView, 75f, Mathf.Abs(angle));
			((RectTransform)_ticks[i].transform).anchoredPosition = new Vector2(ScalePosition(angle), 0f);
		}

		_marker.gameObject.SetActive(target != null);
		if (target == null) return;
		var direction = Vector3.ProjectOnPlane(target.position - rover.position, Vector3.up);
		// A target directly above or below puts the marker at the centre.
		var angleFromForward = direction.sqrMagnitude > .0001f
			? Mathf.DeltaAngle(_heading, Bearing(direction))
			: 0f;
		// Keeps the whole marker inside the ±375 strip. With its 256-unit width, the centre stays
		// within ±247.
		var edge = HalfScaleWidth - _marker.rect.width * .5f;
		_marker.anchoredPosition = new Vector2(Mathf.Clamp(ScalePosition(angleFromForward), -edge, edge), 0f);
		var meters = Mathf.RoundToInt(direction.magnitude);
		if (meters != _lastDistance)
		{
			_distance.text = meters.ToString();
			_lastDistance = meters;
		}
	}

	/// <summary>
	/// Angle in degrees from world +Z toward +X, between -180 and 180. Example: +X gives 90.
	/// </summary>
	private static float Bearing(Vector3 direction) =>
		Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;

	private static float ScalePosition(float angle) =>
		angle * (HalfScaleWidth / HalfFieldOfView);

	private TMP_Text CreateLabel(string name, RectTransform parent, float size)
	{
		var label = CreateGraphic<TextMeshProUGUI>(name, parent, new Vector2(220f, 140f));
		label.font = _font;
		label.fontSize = size;
		label.alignment = TextAlignmentOptions.Center;
		label.textWrappingMode = TextWrappingModes.NoWrap;
		return label;
	}

	private static T CreateGraphic<T>(string name, RectTransform parent, Vector2 size)
		where T : Graphic
	{
		// The graphic component is attached at creation and takes the parent's layer. Raycasts are
		// turned off so no compass element receives pointer hits.
		var graphic = new GameObject(name, typeof(RectTransform), typeof(T)).GetComponent<T>();
		graphic.gameObject.layer = parent.gameObject.layer;
		graphic.rectTransform.SetParent(parent, false);
		graphic.rectTransform.sizeDelta = size;
		graphic.raycastTarget = false;
		return graphic;
	}
}
