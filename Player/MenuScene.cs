/*
 * Builds the main menu scene: a camera and a rotating planet as background, and one overlay
 * canvas. The canvas carries the menu controller, the rebind manager, a four-button main panel and
 * a settings panel whose audio, graphics and controls pages are switched by tabs. Buttons,
 * sliders, the dropdown and the toggle get persistent listeners on the controllers' methods, and
 * each controller is then handed its widgets by field name. The Bindings table becomes the rebind
 * manager's config. At the end the graphics page, the controls page and the settings panel are
 * deactivated, leaving the main panel showing.
 */
using System.Collections.Generic;
using _Project.Scripts.Menu;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>The main menu scene, alsavio_menu_test: the planet background, the main panel and the settings.</summary>
internal static class MenuScene
{
    // The rebindable bindings of Controls.inputactions: buttons on the keyboard or mouse (Move by its composite parts).
    private static readonly (string action, int index, string name)[] Bindings =
    {
        ("Rover/Move", 1, "Вперёд"),
        ("Rover/Move", 2, "Задний ход"),
        ("Rover/Move", 3, "Влево"),
        ("Rover/Move", 4, "Вправо"),
        ("Rover/Brake", 0, "Тормоз"),
        ("Rover/Jump", 0, "Прыжок"),
        ("Rover/Thrust", 0, "Реактивный двигатель"),
        ("Rover/Fire", 0, "Выстрел крюком"),
        ("Rover/Aim", 0, "Прицеливание"),
        ("Rover/Interact", 0, "Взаимодействие"),
        ("Rover/RestartDay", 0, "Начать день заново"),
        ("Rover/GenerateOrder", 0, "Запросить заказ"),
    };

    internal static void Build()
    {
        SceneKit.Obj("LevelLoader", null, typeof(LevelLoader));
        // The menu builds its own SoundManager, with a placeholder clip for every entry of
        // GameAssets.SoundNames.
        GameAssets.BuildSoundManager();

        // With its default rotation the camera looks along +z. The planet, scaled six times and
        // set at x 3, z 6, is 16 units ahead and to the right.
        var camera = SceneKit.Obj("Main Camera", null, new Vector3(0f, 0f, -10f), typeof(Camera), typeof(CameraParallax));
        camera.tag = "MainCamera";
        var planet = SceneKit.Obj("Planet", null, new Vector3(3f, -1f, 6f), typeof(MeshRenderer), typeof(SphereRotation));
        planet.transform.localScale = Vector3.one * 6f;
        planet.GetComponent<MeshRenderer>().sharedMaterial = GameAssets.NewMaterial("Planet");
        var eventSystem = SceneKit.Obj("EventSystem", null, typeof(EventSystem));

        var canvas = Ui.Canvas("Menu Canvas", null, RenderMode.ScreenSpaceOverlay, new Vector2(1920f, 1080f));
        var root = canvas.transform;
        var menu = canvas.gameObject.AddComponent<MainMenuController>();
        // The rebind manager shares the canvas object with the menu controller. It is given the
        // cached controls asset, the same object GameScene takes from GameAssets.Controls.
        var rebind = canvas.gameObject.AddComponent<InputRebindManager>();
        rebind.Set("config", InputConfig()).Set("controls", GameAssets.Controls);

        // The main panel is the left column, x 0.06 to 0.34. Its vertical layout stacks the
        // buttons in the order they are made.
        var main = Ui.Rect("Main Panel", root).Place(0.06f, 0.25f, 0.34f, 0.7f);
        Ui.Layout<VerticalLayoutGroup>(main, 16f);
        var newGame = MenuButton("NewGameButton", main, "Новая игра", menu.StartGame);
        var continueGame = MenuButton("ContinueButton", main, "Продолжить", menu.ContinueGame);
        MenuButton("SettingsButton", main, "Настройки", menu.ShowSettings);
        MenuButton("QuitButton", main, "Выход", menu.QuitGame);

        // The settings panel has no layout group. The title, the tab row (y 0.79 to 0.87), the
        // pages and the back button are all placed by anchors.
        var settings = Ui.Image("Settings Panel", root, Ui.Ink).Place(0.2f, 0.08f, 0.8f, 0.92f);
        var tabs = settings.gameObject.AddComponent<SettingsTabsController>();
        Ui.Text("Title", settings.transform, "Настройки", 48f, TextAlignmentOptions.Center).Place(0f, 0.89f, 1f, 0.99f);
        var tabRow = Ui.Rect("Tabs", settings.transform).Place(0.05f, 0.79f, 0.95f, 0.87f);
        Ui.Layout<HorizontalLayoutGroup>(tabRow, 12f);
        var audioTab = MenuButton("AudioTab", tabRow, "Звук", tabs.ShowAudio);
        var graphicsTab = MenuButton("GraphicsTab", tabRow, "Графика", tabs.ShowGraphics);
        var controlsTab = MenuButton("ControlsTab", tabRow, "Управление", tabs.ShowControls);
        var audioPanel = AudioPanel(settings.transform);
        var graphicsPanel = GraphicsPanel(settings.transform);
        var controlsPanel = ControlsPanel(settings.transform, rebind);
        // Back is anchored rather than laid out, so the height MenuButton adds to it has no
        // effect.
        MenuButton("BackButton", settings.transform, "Назад", menu.BackToMain).Place(0.38f, 0.02f, 0.62f, 0.1f);
        tabs.Set("audioPanel", audioPanel).Set("graphicsPanel", graphicsPanel).Set("controlsPanel", controlsPanel)
            .Set("audioTabButton", audioTab).Set("graphicsTabButton", graphicsTab).Set("controlsTabButton", controlsTab)
            .Set("activeMaterial", GameAssets.NewMaterial("Tab Active"))
            .Set("inactiveMaterial", GameAssets.NewMaterial("Tab Inactive"));
        // The audio page is the only page left active. The whole settings panel is then hidden, so
        // the scene opens on the main panel.
        graphicsPanel.SetActive(false);
        controlsPanel.SetActive(false);
        settings.gameObject.SetActive(false);

        menu.Set("mainPanel", main.gameObject).Set("settingsPanel", settings.gameObject)
            .Set("firstMainButton", newGame).Set("firstSettingsButton", audioTab)
            .Set("continueButton", continueGame).Set("inputRebindManager", rebind);

        // The listener's list holds the camera, planet, event system and canvas. The LevelLoader
        // and SoundManager are not in it.
        SceneKit.Obj("LevelLoaderListener", null, typeof(LevelLoaderListener)).GetComponent<LevelLoaderListener>()
            .Set("_activateObject", new List<GameObject> { camera, planet, eventSystem, canvas.gameObject });
    }

    /// <summary>
    /// The 72 preferred height counts only under a layout group, such as the main panel or the tab
    /// row.
    /// </summary>
    private static Button MenuButton(string name, Transform parent, string label, UnityEngine.Events.UnityAction onClick) =>
        Ui.Button(name, parent, label, onClick).Height(72f);

    /// <summary>
    /// Every page takes this same area, between the tab row above (ending at 0.79) and the back
    /// button below (topping at 0.1), so the pages overlap one another.
    /// </summary>
    private static Transform Page(string name, Transform settings) =>
        Ui.Rect(name, settings).Place(0.05f, 0.12f, 0.95f, 0.77f);

    /// <summary>A labelled row of a settings page; the control goes on its right half.</summary>
    private static RectTransform Row(Transform page, string label)
    {
        // Each row is 64 high in its page's vertical layout and is named after its label. The
        // label takes the left 45%, leaving the right half for the control.
        var row = Ui.Rect(label, page).Height(64f);
        Ui.Text("Label", row, label, 30f).Place(0f, 0f, 0.45f, 1f);
        return row;
    }

    private static GameObject AudioPanel(Transform settings)
    {
        var page = Page("Audio Panel", settings);
        Ui.Layout<VerticalLayoutGroup>(page, 16f);
        var audio = page.gameObject.AddComponent<AudioSettingsController>();
        audio.Set("mixer", GameAssets.Mixer)
            .Set("masterSlider", Slider(Row(page, "Общая громкость"), "MasterSlider", audio.SetMaster))
            .Set("musicSlider", Slider(Row(page, "Музыка"), "MusicSlider", audio.SetMusic))
            .Set("sfxSlider", Slider(Row(page, "Эффекты"), "SfxSlider", audio.SetSfx));
        return page.gameObject;
    }

    private static Slider Slider(Transform row, string name, UnityEngine.Events.UnityAction<float> onChange)
    {
        // The track takes the right half of the row and the middle 40% of its height. The 24 by 40
        // handle is the slider's target graphic, so it gets the state tints.
        var track = Ui.Image(name, row, Ui.Ink).Place(0.5f, 0.3f, 1f, 0.7f);
        var slider = track.gameObject.AddComponent<Slider>();
        var handle = Ui.Image("Handle", track.transform, Ui.Amber);
        handle.rectTransform.sizeDelta = new Vector2(24f, 40f);
        slider.targetGraphic = handle;
        slider.onValueChanged.AddPersistentListener(onChange);
        return slider;
    }

    private static GameObject GraphicsPanel(Transform settings)
    {
        var page = Page("Graphics Panel", settings);
        Ui.Layout<VerticalLayoutGroup>(page, 16f);
        var graphics = page.gameObject.AddComponent<GraphicsSettingsController>();

        // The dropdown box spans the right half of its row with a stretched caption label. Picking
        // an entry calls ApplyResolution with the entry's index.
        var box = Ui.Image("ResolutionDropdown", Row(page, "Разрешение"), Ui.Ink).Place(0.5f, 0.1f, 1f, 0.9f);
        var dropdown = box.gameObject.AddComponent<TMP_Dropdown>();
        dropdown.targetGraphic = box;
        dropdown.captionText = Ui.Text("Label", box.transform, "", 28f, TextAlignmentOptions.Center).Place(0, 0, 1, 1);
        dropdown.onValueChanged.AddPersistentListener(graphics.ApplyResolution);

        // The toggle is a small track, x 0.5 to 0.62, with a 32 by 32 thumb that is also handed to
        // the controller. A change calls SetFullscreen with the new value.
        var track = Ui.Image("FullscreenToggle", Row(page, "Полный экран"), Ui.Ink).Place(0.5f, 0.2f, 0.62f, 0.8f);
        var toggle = track.gameObject.AddComponent<Toggle>();
        toggle.targetGraphic = track;
        var thumb = Ui.Image("Thumb", track.transform, Ui.Amber).rectTransform;
        thumb.sizeDelta = new Vector2(32f, 32f);
        toggle.onValueChanged.AddPersistentListener(graphics.SetFullscreen);

        graphics.Set("resolutionDropdown", dropdown).Set("fullscreenToggle", toggle).Set("fullscreenThumb", thumb);
        return page.gameObject;
    }

    private static GameObject ControlsPanel(Transform settings, InputRebindManager rebind)
    {
        // This page has no layout group. The scroll takes the top 86% (y 0.14 to 1), and the
        // status text and reset button share the bottom strip.
        var page = Page("Controls Panel", settings);
        var keybinds = page.gameObject.AddComponent<KeybindsPanelController>();
        Ui.Scroll("Rows Scroll", page, 6f, out var rows).Place(0f, 0.14f, 1f, 1f);
        var status = Ui.Text("Status", page, "", 26f).Place(0f, 0f, 0.65f, 0.12f);
        status.color = Ui.Amber;
        MenuButton("ResetButton", page, "Сбросить", keybinds.ResetBindings).Place(0.7f, 0f, 1f, 0.12f);
        keybinds.Set("inputManager", rebind).Set("rowsParent", rows).Set("rowPrefab", KeybindRowPrefab()).Set("statusLabel", status);
        return page.gameObject;
    }

    /// <summary>A row is one button: the action's name on the left, its key on the right.</summary>
    private static KeybindRow KeybindRowPrefab()
    {
        // The whole row is one clickable image whose Button targets that image. The action name
        // sits left and the amber binding text sits right.
        var row = Ui.Image("KeybindRow", null, Ui.Ink).Height(56f);
        var button = row.gameObject.AddComponent<Button>();
        button.targetGraphic = row;
        var action = Ui.Text("Action", row.transform, "", 28f).Place(0.03f, 0f, 0.6f, 1f);
        var key = Ui.Text("Binding", row.transform, "", 28f, TextAlignmentOptions.Right).Place(0.6f, 0f, 0.97f, 1f);
        key.color = Ui.Amber;
        var view = row.gameObject.AddComponent<KeybindRow>();
        view.Set("actionLabel", action)
            .Set("bindingLabel", key)
            .Set("rebindButton", button);
        return SceneKit.Prefab(view);
    }

    private static MenuInputConfig InputConfig()
    {
        var config = GameAssets.Named(ScriptableObject.CreateInstance<MenuInputConfig>(), "MenuInputConfig");
        // One definition per Bindings entry, in table order, so twelve in all. Four of them name
        // parts of Move's composite, at binding indices 1 to 4.
        foreach (var (action, index, name) in Bindings)
            config.actions.Add(new MenuInputConfig.ActionDefinition { action = action, bindingIndex = index, displayName = name });
        return config;
    }
}
