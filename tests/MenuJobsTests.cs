/*
 * Drives the menu and OrdersDemo scenes with the same typed commands a user gives, and checks the
 * printed screen, PlayerPrefs, the audio mixer and scene state. Persistence is tested by opening a
 * second GameRun on the first run's DataPath. That run is disposed first, and the first run, which
 * owns the folder, deletes it last. MenuRulesTests covers edge cases: silent volume, refused keys,
 * old resolution saves, broken saves and repeated loads.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The menu scene's jobs (M1–M7) and the OrdersDemo scene (D1), driven by typed commands.</summary>
public class MenuJobsTests
{
    /// <summary>
    /// Single throws if no component or more than one has this name.
    /// </summary>
    private static T Named<T>(string name) where T : Component =>
        Object.FindObjectsByType<T>(FindObjectsSortMode.None).Single(c => c.name == name);

    /// <summary>
    /// Finds the one text element whose text is exactly this label.
    /// </summary>
    private static TMP_Text Label(string text) =>
        Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None).Single(t => t.text == text);

    /// <summary>
    /// Reads an exposed mixer parameter through the effects group's mixer; GetFloat's success flag
    /// is not checked.
    /// </summary>
    private static float Db(string parameter)
    {
        SoundManager.EffectsGroup.audioMixer.GetFloat(parameter, out var db);
        return db;
    }

    [Fact]
    public void M1_MainMenuSettingsNewGameContinueAndQuit()
    {
        using var run = new GameRun();
        // With no save in the fresh folder, Продолжить is shown as unavailable.
        Assert.Contains("[Продолжить] (недоступна)", run.Do("look"));
        Assert.DoesNotContain("[Звук]", run.Do("ui Настройки", "ui Назад", "look"));
        // Escape closes the settings just as Назад does.
        var main = run.Do("ui Настройки", "key escape", "look");
        Assert.Contains("[Новая игра]", main);
        Assert.DoesNotContain("[Звук]", main);

        var day = run.Do("ui Новая игра", "wait 1", "look");
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        // Keeps the quota line so it can be compared after a restart.
        var quota = day.Split('\n').Single(line => line.StartsWith("Текущая квота"));
        // Saves from the pause menu and returns to the menu, where Продолжить becomes available.
        var menu = run.Do("wait 5", "key escape", "wait 1", "ui Сохранить", "ui Выйти в меню", "wait 2", "look");
        Assert.Contains("[Продолжить]", menu);
        Assert.DoesNotContain("(недоступна)", menu);
        run.Do("ui Выход");
        Assert.True(Engine.IsQuitting);

        // A new run on the same folder continues the saved day with the same quota.
        using var again = new GameRun(Program.MenuScene, run.DataPath);
        Assert.Contains(quota, again.Do("ui Продолжить", "wait 1", "look"));
    }

    [Fact]
    public void M2_TabsShowOnePanelAndMarkTheActiveTab()
    {
        using var run = new GameRun();
        Assert.Contains("Общая громкость", run.Do("ui Настройки", "look"));
        var graphics = run.Do("ui Графика", "look");
        Assert.Contains("Разрешение", graphics);
        Assert.DoesNotContain("Общая громкость", graphics);
        Assert.DoesNotContain("[Сбросить]", graphics);
        // The active tab is marked by its font material, not by its text.
        Assert.Equal("Tab Active", Label("Графика").fontSharedMaterial.name);
        Assert.Equal("Tab Inactive", Label("Звук").fontSharedMaterial.name);
    }

    [Fact]
    public void M3_VolumeIsSavedAppliedInDecibelsAndRestored()
    {
        using var run = new GameRun();
        run.Do("ui Настройки", "set MusicSlider 0.5");
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("Audio.Music"));
        // 20·log10(0.5) ≈ −6.02 dB.
        Assert.Equal(-6.02f, Db("MusicVolume"), 2);
        // Resets the mixer so the restart below proves the saved value is reapplied.
        SoundManager.EffectsGroup.audioMixer.SetFloat("MusicVolume", 0f);

        using var again = new GameRun(Program.MenuScene, run.DataPath);
        Assert.Equal(-6.02f, Db("MusicVolume"), 2); // SoundManager, before the settings ever open
        again.Do("ui Настройки");
        Assert.Equal(0.5f, Named<Slider>("MusicSlider").value);
    }

    [Fact]
    public void M4_ResolutionAndWindowModeAreAppliedSavedAndReappliedAfterARestart()
    {
        using var run = new GameRun();
        // Dropdown entry 0 is 1280x720, applied at once in fullscreen.
        var look = run.Do("ui Настройки", "ui Графика", "set ResolutionDropdown 0", "look");
        Assert.Contains("== screen 1280x720 fullscreen", look);
        Assert.Contains("1280 × 720", look);
        Assert.Contains("== screen 1280x720 windowed", run.Do("set FullscreenToggle off", "look"));
        // When the toggle is off, its thumb sits at anchor 0.25.
        Assert.Equal(0.25f, ((RectTransform)Named<Toggle>("FullscreenToggle").transform.Find("Thumb")).anchorMin.x);

        // After the restart, the saved resolution and window mode are applied before any settings
        // open.
        using var again = new GameRun(Program.MenuScene, run.DataPath);
        Assert.Contains("== screen 1280x720 windowed", again.Do("look"));
        Assert.Contains("1280 × 720", again.Do("ui Настройки", "ui Графика", "look"));
    }

    [Fact]
    public void M5_RebindCancelResetAndTheGameUsesTheSavedKeys()
    {
        using var run = new GameRun();
        // J is bound and then Сбросить puts Прыжок back to Space.
        var reset = run.Do("ui Настройки", "ui Управление", "ui Прыжок", "key j", "ui Сбросить", "look");
        Assert.Contains("[Прыжок Space]", reset);
        Assert.Contains("Назначения сброшены", reset);
        // Escape cancels the rebind of Прыжок, and a middle click binds Взаимодействие.
        var rows = run.Do("ui Прыжок", "key escape", "ui Взаимодействие", "click middle", "look");
        Assert.Contains("[Прыжок Space]", rows);
        Assert.Contains("[Взаимодействие MMB]", rows);
        Assert.Contains("Назначено: MMB", rows);

        using var game = new GameRun("Game", run.DataPath);
        // The Game scene reads the saved binding and shows MMB in its hint.
        Assert.Contains("MMB\nВзаимодействие", game.Do("wait 6", "key i", "look"));
    }

    [Fact]
    public void M6_CameraFollowsThePointerAndThePlanetTurns()
    {
        using var run = new GameRun();
        var planet = run.Find<SphereRotation>().transform;
        var turn = planet.rotation;
        run.Do("mouse 1920 1080", "wait 3");
        // Top right is (1, 1), clamped to length 1: 0.15 · 0.707 on each axis.
        Assert.Equal(0.106f, Camera.main.transform.localPosition.x, 2);
        Assert.Equal(0.106f, Camera.main.transform.localPosition.y, 2);
        // The planet has turned 15° during the wait, checked to the whole degree.
        Assert.Equal(15f, Quaternion.Angle(turn, planet.rotation), 0);
    }

    [Fact]
    public void M7_LevelLoaderSwitchesTheMenuOffLoadsTheGameAndUnloadsTheMenu()
    {
        using var run = new GameRun();
        var canvas = run.Find<_Project.Scripts.Menu.MainMenuController>().gameObject;
        run.Do("ui Новая игра");
        // Right after the click, loading is under way and the menu canvas is already off.
        Assert.True(LevelLoader.Instance.IsLoading);
        Assert.False(canvas.activeSelf);
        run.Do("wait 1");
        Assert.False(LevelLoader.Instance.IsLoading);
        // Once loading ends, the menu scene is unloaded.
        Assert.False(SceneManager.GetSceneByName(Program.MenuScene).isLoaded);
    }

    [Fact]
    public void D1_OrdersDemoListsThirtyOrdersAndOpensTheirDetails()
    {
        using var run = new GameRun("OrdersDemo");
        var list = run.Do("look");
        // Counts only list rows, which begin with "[Москва, д.".
        Assert.Equal(30, list.Split('\n').Count(line => line.StartsWith("[Москва, д.")));
        Assert.Contains("[Москва, д. 21 Казань, д. 11 14,650$]", list);
        var details = run.Do("ui д. 21 Казань", "wait 3", "look");
        Assert.Contains("Заказ №1007", details);
        Assert.Contains("Груз хрупкий.", details);
        Assert.Contains("×7  ·  17.5 кг", details);
    }
}

/// <summary>The rules the menu jobs rest on.</summary>
public class MenuRulesTests
{
    [Fact]
    public void SilentSliderMapsToMinus80Decibels()
    {
        using var run = new GameRun();
        // A slider at 0 cannot be turned into decibels by a logarithm, so it is held at the −80
        // floor.
        run.Do("ui Настройки", "set SfxSlider 0");
        SoundManager.EffectsGroup.audioMixer.GetFloat("SfxVolume", out var db);
        Assert.Equal(-80f, db);
    }

    [Fact]
    public void KeyOfAnotherRowIsRefusedAndTheEarlierBindingKept()
    {
        using var run = new GameRun();
        // W is already used by another row, so the rebind is cancelled and no bindings are saved.
        var rows = run.Do("ui Настройки", "ui Управление", "ui Прыжок", "key w", "look");
        Assert.Contains("Переназначение отменено", rows);
        Assert.False(PlayerPrefs.HasKey("Input.RoverBindings"));
        // Reopening the tab shows the bindings as they are: the first had no override, the second had J.
        rows = run.Do("ui Тормоз", "key j", "ui Тормоз", "key w", "ui Звук", "ui Управление", "look");
        Assert.Contains("[Прыжок Space]", rows);
        Assert.Contains("[Тормоз J]", rows);
        // The refused W never reaches the saved bindings.
        Assert.DoesNotContain("/w", PlayerPrefs.GetString("Input.RoverBindings"));
    }

    [Fact]
    public void OldIndexOnlyResolutionSaveIsMigrated()
    {
        using var run = new GameRun();
        // A save holding only the index 1 is read as 1600x900.
        PlayerPrefs.SetInt("Graphics.Resolution", 1);
        Assert.Contains("== screen 1600x900", run.Do("ui Настройки", "ui Графика", "look"));
    }

    [Fact]
    public void BrokenSaveDisablesContinue()
    {
        using var run = new GameRun();
        File.WriteAllText(Path.Combine(run.DataPath, "campaign.json"), "{\"version\":2}");
        // Before anyone tries it, Продолжить still looks available for a file that exists.
        Assert.DoesNotContain("(недоступна)", run.Do("ui Настройки", "ui Назад", "look"));
        // The failed load marks Продолжить unavailable and keeps the menu scene active.
        Assert.Contains("[Продолжить] (недоступна)", run.Do("ui Продолжить", "look"));
        Assert.Equal(Program.MenuScene, SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void RepeatLoadWhileLoadingIsIgnored()
    {
        using var run = new GameRun();
        LevelLoader.Instance.StartLoadScene("Game", LoadSceneMode.Additive);
        // The second request comes while the first is loading and is ignored, so only one Gameplay
        // exists.
        LevelLoader.Instance.StartLoadScene("Game", LoadSceneMode.Additive);
        run.Do("wait 1");
        Assert.Single(Object.FindObjectsByType<Gameplay>(FindObjectsSortMode.None));
    }
}
