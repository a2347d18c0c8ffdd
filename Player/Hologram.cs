/*
 * Builds the orders hologram and the notification cards as trees of UI objects, using small
 * helpers that chain onto one another. Ui makes rect objects on the UI layer, and each of its
 * extensions returns its argument, so creating, anchoring and sizing an object fit in one
 * expression. Hologram assembles the views from these pieces and then hands each view its parts
 * through Set chains keyed by field-name strings. Those strings have to match the views' field
 * names. Row, cargo-item and card prefabs are built with no parent and passed through
 * SceneKit.Prefab before a view keeps them.
 */
using System;
using _Project.Scripts.Hologram;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>Builders for UI objects as the scenes' UI prefabs hold them (UI layer, blank sprites, the placeholder font).</summary>
internal static class Ui
{
    /// <summary>
    /// Unity's built-in UI layer; Rect puts every object it makes on it.
    /// </summary>
    internal const int Layer = 5;
    /// <summary>
    /// Amber marks frames, accents and highlighted text, Ink (alpha 230) backs panels and buttons,
    /// and Paper is the color Text gives every label.
    /// </summary>
    internal static readonly Color Amber = new Color32(255, 122, 26, 255);
    internal static readonly Color Ink = new Color32(32, 17, 7, 230);
    internal static readonly Color Paper = new Color32(0xE5, 0xE1, 0xD8, 0xFF);

    /// <summary>
    /// RectTransform is put first in the component list so the object's transform is a
    /// RectTransform, which the cast on the return line depends on. Passing no extra types gives a
    /// plain rect for layout.
    /// </summary>
    internal static RectTransform Rect(string name, Transform parent, params Type[] components)
    {
        var go = SceneKit.Obj(name, parent, [typeof(RectTransform), .. components]);
        go.layer = Layer;
        return (RectTransform)go.transform;
    }

    /// <summary>Anchors to the given fraction of the parent, with no offsets.</summary>
    internal static T Place<T>(this T c, float xMin, float yMin, float xMax, float yMax) where T : Component
    {
        // The cast needs an object made by Rect. Anchors are fractions of the parent, so Place(0,
        // 0.9, 1, 1) gives a strip across the top tenth.
        var rect = (RectTransform)c.transform;
        rect.anchorMin = new Vector2(xMin, yMin);
        rect.anchorMax = new Vector2(xMax, yMax);
        // With zero offsets the edges sit exactly on the anchors, so the rect's size follows its
        // parent.
        rect.offsetMin = rect.offsetMax = Vector2.zero;
        return c;
    }

    /// <summary>
    /// The LayoutElement is read only by a parent layout group. The group gives the object its
    /// preferred height, and a flexible height above zero lets it take leftover space, as
    /// Height(120, 1) does for the details scroll.
    /// </summary>
    internal static T Height<T>(this T c, float height, float flexible = 0f) where T : Component
    {
        var element = c.gameObject.AddComponent<LayoutElement>();
        element.preferredHeight = height;
        element.flexibleHeight = flexible;
        return c;
    }

    /// <summary>
    /// sizeDelta is the canvas size in world-space mode; in screen-space overlay Unity sets the
    /// canvas rect from the screen.
    /// </summary>
    internal static Canvas Canvas(string name, Transform parent, RenderMode mode, Vector2 size)
    {
        var rect = Rect(name, parent, typeof(Canvas), typeof(GraphicRaycaster));
        rect.sizeDelta = size;
        var canvas = rect.GetComponent<Canvas>();
        canvas.renderMode = mode;
        return canvas;
    }

    internal static Image Image(string name, Transform parent, Color color, bool frame = false)
    {
        var image = Rect(name, parent, typeof(Image)).GetComponent<Image>();
        image.color = color;
        // A frame is the blank sprite sliced with its centre unfilled. It is left out of raycasts
        // so it never catches clicks meant for what it outlines.
        if (frame)
        {
            image.sprite = GameAssets.Sprite;
            image.type = UnityEngine.UI.Image.Type.Sliced;
            image.fillCenter = false;
            image.raycastTarget = false;
        }
        return image;
    }

    internal static TextMeshProUGUI Text(string name, Transform parent, string text, float size,
        TextAlignmentOptions alignment = TextAlignmentOptions.Left)
    {
        var label = Rect(name, parent, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        label.font = GameAssets.Font;
        label.color = Paper;
        label.fontSize = size;
        label.alignment = alignment;
        // Labels take no pointer events of their own.
        label.raycastTarget = false;
        label.text = text;
        return label;
    }

    /// <summary>A framed button with a stretched label; onClick is wired as the scene file would (persistent).</summary>
    internal static Button Button(string name, Transform parent, string label, UnityAction onClick)
    {
        // The Ink image is both the background and the button's targetGraphic, so the state tints
        // apply to it. The frame and label are added after it as stretched children, so they draw
        // on top.
        var image = Image(name, parent, Ink);
        var button = image.gameObject.AddComponent<Button>();
        button.targetGraphic = image;
        Image("Frame", image.transform, Amber, true).Place(0, 0, 1, 1);
        Text("Label", image.transform, label, 32f, TextAlignmentOptions.Center).Place(0, 0, 1, 1);
        button.onClick.AddPersistentListener(onClick);
        return button;
    }

    internal static T Layout<T>(Component c, float spacing, int padding = 0) where T : HorizontalOrVerticalLayoutGroup
    {
        var group = c.gameObject.AddComponent<T>();
        group.spacing = spacing;
        // The same padding goes on all four sides; 0 leaves children flush with the edges.
        group.padding = new RectOffset(padding, padding, padding, padding);
        return group;
    }

    /// <summary>A vertical scroll view; its content is a top-anchored vertical layout.</summary>
    internal static ScrollRect Scroll(string name, Transform parent, float spacing, out RectTransform content)
    {
        var scroll = Rect(name, parent, typeof(ScrollRect)).GetComponent<ScrollRect>();
        // The viewport fills the scroll rect. The content is anchored to the viewport's top edge
        // with a top pivot, so its vertical layout stacks children from the top down.
        var viewport = Rect("Viewport", scroll.transform).Place(0, 0, 1, 1);
        content = Rect("Content", viewport).Place(0, 1, 1, 1);
        content.pivot = new Vector2(0.5f, 1f);
        Layout<VerticalLayoutGroup>(content, spacing);
        scroll.content = content;
        return scroll;
    }
}

/// <summary>The orders hologram and the notification cards, shared by the Game and OrdersDemo scenes.</summary>
internal static class Hologram
{
    /// <summary>
    /// Reference size of the hologram canvas: 1400 by 560, a 2.5 to 1 strip.
    /// </summary>
    internal static readonly Vector2 Size = new(1400f, 560f);

    /// <summary>
    /// Builds the orders hologram under parent: a canvas (Size, with a GraphicRaycaster) holding the
    /// day status bar (hidden until the first day status), the list of orders and the details card.
    /// </summary>
    internal static OrdersListView Build(Transform parent, RenderMode mode, out Canvas canvas)
    {
        canvas = Ui.Canvas("Orders Hologram", parent, mode, Size);
        var root = canvas.transform;
        Ui.Image("Background", root, new Color32(20, 10, 4, 210)).Place(0, 0, 1, 1);

        // The status bar takes the top tenth (y 0.9 to 1). The list and the details card stop at y
        // 0.88, so they stay clear of it.
        var bar = Ui.Image("Status Bar", root, Ui.Ink).Place(0, 0.9f, 1, 1);
        var dayStatus = Ui.Text("Day Status", bar.transform, "", 28f).Place(0, 0, 1, 1);
        // Deactivated only after its text child exists, so the object is built complete and just
        // hidden.
        bar.gameObject.SetActive(false);

        // The list takes the left side, x 0.02 to 0.44. Its scroll is inset by 2% inside the amber
        // frame.
        var list = Ui.Rect("Orders List", root, typeof(OrdersListView)).Place(0.02f, 0.03f, 0.44f, 0.88f);
        Ui.Image("Frame", list, Ui.Amber, true).Place(0, 0, 1, 1);
        Ui.Scroll("Scroll", list, 8f, out var content).Place(0.02f, 0.02f, 0.98f, 0.98f);

        var view = list.GetComponent<OrdersListView>();
        view.Set("rowPrefab", RowPrefab())
            .Set("content", content)
            .Set("details", Details(root))
            .Set("dayStatus", dayStatus);
        return view;
    }

    private static OrderDetailsView Details(Transform root)
    {
        // The details card takes the right side, x 0.47 to 0.98, next to the list.
        var card = Ui.Rect("Order Details", root, typeof(CanvasGroup), typeof(HologramFX), typeof(OrderDetailsView))
            .Place(0.47f, 0.03f, 0.98f, 0.88f);
        Ui.Image("Back", card, Ui.Ink).Place(0, 0, 1, 1);
        // A thin amber strip over the top 1.5% of the card, handed to the view as its action
        // accent.
        var accent = Ui.Image("Accent", card, Ui.Amber).Place(0, 0.985f, 1, 1);
        Ui.Image("Frame", card, Ui.Amber, true).Place(0, 0, 1, 1);

        // Everything under Body is stacked by its vertical layout with 20 padding. The Close
        // button sits on the card rather than in Body, so the layout never moves it.
        var body = Ui.Rect("Body", card).Place(0, 0, 1, 1);
        Ui.Layout<VerticalLayoutGroup>(body, 10f, 20);
        var title = Ui.Text("Title", body, "", 36f).Height(48f);
        title.color = Ui.Amber;
        var route = Ui.Text("Route", body, "", 26f).Height(72f);
        var price = Ui.Text("Price", body, "", 32f).Height(40f);
        // The body scroll asks for 120 and is the only flexible child, so it takes whatever height
        // the fixed title (48), route (72) and price (40) leave.
        var scroll = Ui.Scroll("Body Scroll", body, 8f, out var content).Height(120f, 1f);
        var description = Ui.Text("Description", content, "", 24f);
        Ui.Text("Cargo Header", content, "ГРУЗ", 24f).color = Ui.Amber;
        var cargo = Ui.Rect("Cargo", content);
        Ui.Layout<VerticalLayoutGroup>(cargo, 4f);

        var details = card.GetComponent<OrderDetailsView>();
        // Close calls Hide on this same details view and is anchored in the card's top-right
        // corner.
        Ui.Button("Close", card, "Закрыть", details.Hide).Place(0.74f, 0.9f, 0.98f, 0.98f);
        card.GetComponent<HologramFX>().Set("glitchTarget", body);
        details.Set("fx", card.GetComponent<HologramFX>())
            .Set("titleText", title)
            .Set("routeText", route)
            .Set("descriptionText", description)
            .Set("priceText", price)
            .Set("cargoContainer", cargo)
            .Set("cargoItemPrefab", CargoPrefab())
            .Set("bodyScroll", scroll)
            .Set("actionAccent", accent)
            .Set("actionFrame", GameAssets.Sprite);
        // Deactivated last, after every field is wired, so the card starts hidden.
        card.gameObject.SetActive(false);
        return details;
    }

    private static OrderRowView RowPrefab()
    {
        // With no parent the row is a root object. The 84 height is what the list content's
        // vertical layout gives each row.
        var row = Ui.Image("Order Row", null, Ui.Ink).Height(84f);
        row.gameObject.AddComponent<CanvasGroup>();
        row.gameObject.AddComponent<HologramFX>();
        var highlight = Ui.Image("Highlight", row.transform, new Color(1f, 0.48f, 0.1f, 0.25f)).Place(0, 0, 1, 1);
        highlight.raycastTarget = false;
        var frame = Ui.Image("Frame", row.transform, Ui.Amber, true).Place(0, 0, 1, 1);
        // The from and to names fill the left 70%, from in the upper half and to in the lower
        // half; the right-aligned price takes the rest.
        var from = Ui.Text("From", row.transform, "", 28f).Place(0.03f, 0.5f, 0.7f, 1f);
        var to = Ui.Text("To", row.transform, "", 24f).Place(0.03f, 0f, 0.7f, 0.5f);
        var price = Ui.Text("Price", row.transform, "", 28f, TextAlignmentOptions.Right).Place(0.7f, 0f, 0.97f, 1f);
        price.color = Ui.Amber;
        var view = row.gameObject.AddComponent<OrderRowView>();
        view.Set("fromText", from).Set("toText", to).Set("priceText", price).Set("highlight", highlight).Set("frame", frame);
        return SceneKit.Prefab(view);
    }

    private static CargoItemView CargoPrefab()
    {
        // Each cargo line is 36 high in the cargo layout, with its name and amount laid side by
        // side by a horizontal layout.
        var item = Ui.Rect("Cargo Item", null, typeof(CargoItemView)).Height(36f);
        Ui.Layout<HorizontalLayoutGroup>(item, 12f);
        var view = item.GetComponent<CargoItemView>();
        view.Set("nameText", Ui.Text("Name", item, "", 24f))
            .Set("amountText", Ui.Text("Amount", item, "", 24f, TextAlignmentOptions.Right));
        return SceneKit.Prefab(view);
    }

    /// <summary>
    /// Builds the NotificationHUD under parent (a canvas, or a rect in one): its cards stack in a
    /// vertical layout at the top left.
    /// </summary>
    internal static NotificationHUD Notifications(Transform parent)
    {
        // The HUD covers the top-left area of its parent, x 0.01 to 0.33 and y 0.3 to 0.98.
        var hud = Ui.Rect("NotificationHUD", parent, typeof(NotificationHUD)).Place(0.01f, 0.3f, 0.33f, 0.98f);
        var cards = Ui.Rect("Cards", hud).Place(0, 0, 1, 1);
        // The top pivot keeps the stack pinned to the top edge, so cards are laid out downward.
        cards.pivot = new Vector2(0.5f, 1f);
        Ui.Layout<VerticalLayoutGroup>(cards, 10f);
        return hud.GetComponent<NotificationHUD>().Set("prefab", NotificationPrefab()).Set("container", cards);
    }

    private static NotificationView NotificationPrefab()
    {
        var card = Ui.Rect("NotificationView", null, typeof(CanvasGroup), typeof(HologramFX), typeof(LayoutElement), typeof(NotificationView));
        // 600 is the width the card asks of the layout group it is placed in.
        card.GetComponent<LayoutElement>().preferredWidth = 600f;
        // The back, overlay and frame all use the shared blank material. Each draws over the one
        // before it in sibling order.
        Ui.Image("Back", card, Ui.Ink).Place(0, 0, 1, 1).material = GameAssets.Material;
        Ui.Image("Overlay", card, new Color(1f, 0.48f, 0.1f, 0.08f)).Place(0, 0, 1, 1).material = GameAssets.Material;
        Ui.Image("Frame", card, Ui.Amber, true).Place(0, 0, 1, 1).material = GameAssets.Material;

        // Content covers the whole card and lays the speaker and message side by side, padded 16
        // on each side.
        var content = Ui.Image("Content", card, new Color32(40, 22, 10, 235)).Place(0, 0, 1, 1);
        Ui.Layout<HorizontalLayoutGroup>(content, 12f, 16);
        var speaker = Ui.Text("Speaker", content.transform, "", 26f);
        speaker.color = Ui.Amber;
        var message = Ui.Text("Message", content.transform, "", 24f);

        // The glitch effect is aimed at the content rect rather than the whole card.
        card.GetComponent<HologramFX>().Set("glitchTarget", content.rectTransform);
        var view = card.GetComponent<NotificationView>();
        view.Set("speakerText", speaker).Set("messageText", message).Set("content", content.rectTransform);
        return SceneKit.Prefab(view);
    }
}
