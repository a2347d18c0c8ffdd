// Stand-in for the Unity player's window: typed commands feed the devices, run frames and print what the screen shows.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class CommandRunner
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>Runs commands until `quit`, the end of input, or Application.Quit.</summary>
        public static void Run(TextReader input)
        {
            string line;
            while (!Engine.IsQuitting && (line = input.ReadLine()) != null)
                if (!Execute(line)) break;
        }

        /// <summary>Runs one command line; false on `quit`.</summary>
        public static bool Execute(string line)
        {
            var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith('#')) return true;
            string rest = parts.Length > 1 ? parts[1].Trim() : "";
            var args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (parts[0])
            {
                case "quit": return false;
                case "wait": Frames(Seconds(args[0])); break;
                case "key": Button(args[0], true); Frames(1); Button(args[0], false); Frames(1); break;
                case "hold": Button(args[0], true); Frames(Seconds(args[1])); Button(args[0], false); Frames(1); break;
                case "down": Button(args[0], true); Frames(1); break;
                case "up": Button(args[0], false); Frames(1); break;
                case "mouse": InputFeed.SetMousePosition(new Vector2(Number(args[0]), Number(args[1]))); Frames(1); break;
                case "point": Point(rest); break;
                case "click":
                    var mouseButton = args.Length > 0 ? args[0] : "left";
                    Button(mouseButton, true); Frames(1); Button(mouseButton, false); Frames(1);
                    break;
                case "drag": InputFeed.AddMouseDelta(new Vector2(Number(args[0]), Number(args[1]))); Frames(1); break;
                case "scroll": InputFeed.AddScroll(new Vector2(0f, Number(args[0]))); Frames(1); break;
                case "ui": ClickUi(rest); Frames(1); break;
                case "set": SetControl(args[0], rest.Substring(args[0].Length).Trim()); Frames(1); break;
                case "look": Console.Write(Look()); break;
                default: Console.WriteLine($"? unknown command: {parts[0]}"); break;
            }
            return true;
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count && !Engine.IsQuitting; i++) Engine.Frame();
        }

        private static float Number(string text) => float.Parse(text, Invariant);
        private static int Seconds(string text) => Mathf.Max(1, Mathf.RoundToInt(Number(text) * 60f));

        private static void Button(string name, bool down)
        {
            if (!InputFeed.SetButton(name, down)) Console.WriteLine($"? unknown key: {name}");
        }

        private static void Point(string name)
        {
            var target = Engine.AllObjects().FirstOrDefault(go => go.activeInHierarchy && go.name == name);
            if (target == null || Camera.main == null) { Console.WriteLine($"? nothing to point at: {name}"); return; }
            var screen = Camera.main.WorldToScreenPoint(target.transform.position);
            InputFeed.SetMousePosition(new Vector2(screen.x, screen.y));
            Frames(1);
        }

        // ---- UI ----------------------------------------------------------------------------

        private static bool OnEnabledCanvas(Component c)
        {
            foreach (var canvas in c.GetComponentsInParent<Canvas>()) if (!canvas.enabled) return false;
            foreach (var group in c.GetComponentsInParent<CanvasGroup>()) if (group.enabled && group.alpha <= 0.01f) return false;
            return c.GetComponentInParent<Canvas>() != null;
        }

        private static string Visible(TMP_Text text) => text.visibleText;

        private static string Label(Component c) => string.Join(" ", c.GetComponentsInChildren<TMP_Text>()
            .Where(t => t.IsShown()).Select(Visible).Where(s => s.Trim().Length > 0)).Replace('\n', ' ');

        private static Component[] Clickables() => Engine.AllObjects()
            .Where(go => go.activeInHierarchy)
            .SelectMany(go => go.GetComponents<Component>())
            .Where(c => c is Button || c is IPointerClickHandler && c is not Selectable)
            .Where(c => c is not Behaviour b || b.isActiveAndEnabled)
            .Where(OnEnabledCanvas)
            .ToArray();

        private static void ClickUi(string text)
        {
            var target = Clickables().FirstOrDefault(c => Label(c).Contains(text, StringComparison.OrdinalIgnoreCase)
                && (c is not Selectable s || s.IsInteractable()));
            if (target == null) { Console.WriteLine($"? no clickable UI labelled: {text}"); return; }
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
            // Unity delivers a click through the EventSystem's raycast at the pointer position, so
            // only the topmost blocking target gets it; here the first clickable whose label
            // contains the text has OnPointerClick called directly, and blocksRaycasts and overlap
            // play no part.
            foreach (var handler in target.GetComponents<IPointerClickHandler>()) handler.OnPointerClick(data);
        }

        private static void SetControl(string name, string value)
        {
            var go = Engine.AllObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name
                && (g.GetComponent<Slider>() != null || g.GetComponent<Toggle>() != null || g.GetComponent<TMP_Dropdown>() != null));
            if (go == null) { Console.WriteLine($"? no control named: {name}"); return; }
            if (go.TryGetComponent(out Slider slider)) slider.value = Number(value);
            else if (go.TryGetComponent(out Toggle toggle)) toggle.isOn = value is "true" or "1" or "on";
            else go.GetComponent<TMP_Dropdown>().value = int.Parse(value, Invariant);
        }

        // ---- look --------------------------------------------------------------------------

        /// <summary>The screen as text: size and mode, the texts and buttons shown, the objects in view.</summary>
        public static string Look()
        {
            var output = new StringBuilder();
            output.AppendLine($"== screen {Screen.width}x{Screen.height} {(Screen.fullScreen ? "fullscreen" : "windowed")}");
            var buttons = Clickables();
            var inButtons = buttons.SelectMany(b => b.GetComponentsInChildren<TMP_Text>()).ToHashSet();
            foreach (var go in Engine.AllObjects().Where(g => g.activeInHierarchy))
            {
                foreach (var text in go.GetComponents<TMP_Text>())
                    if (!inButtons.Contains(text) && text.IsShown() && Visible(text).Trim().Length > 0)
                        output.AppendLine(Visible(text).TrimEnd());
                foreach (var button in buttons.Where(b => b.gameObject == go))
                {
                    var label = Label(button);
                    if (label.Length == 0) continue;
                    bool usable = button is not Selectable s || s.IsInteractable();
                    output.AppendLine(usable ? $"[{label}]" : $"[{label}] (недоступна)");
                }
            }
            var camera = Camera.main;
            if (camera == null) return output.ToString();
            foreach (var (renderer, screen) in Engine.AllObjects().Where(g => g.activeInHierarchy)
                         .SelectMany(g => g.GetComponents<Renderer>()).Where(r => r.enabled)
                         .Select(r => (r, camera.WorldToScreenPoint(r.bounds.center)))
                         .Where(p => p.Item2.z > camera.nearClipPlane && p.Item2.z < camera.farClipPlane
                             && p.Item2.x >= 0 && p.Item2.x <= Screen.width && p.Item2.y >= 0 && p.Item2.y <= Screen.height)
                         .OrderBy(p => p.Item2.z))
                output.AppendLine(FormattableString.Invariant(
                    $"· {renderer.name} {Vector3.Distance(camera.transform.position, renderer.bounds.center):0.0} m at ({screen.x:0}, {screen.y:0})"));
            return output.ToString();
        }
    }
}
