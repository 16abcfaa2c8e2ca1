// Jobs 41 to 46: the main menus, the background music and the small components, played as a
// scene would run them. Job 47 (Readme, MobileDisableAutoSwitchControls) is a build check: .ci/run
// also builds src/ with UNITY_ANDROID defined.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>
/// Each fact builds its scene inside Host.Play, then drives frames, keys, pointer events and time
/// through Host. It checks only the state the components leave behind, so these asserts are the
/// behaviour the menu and component scripts must keep.
/// </summary>
public class MenuAndPartsTests
{
    /// <summary>
    /// Compares whole vectors by distance rather than per component, so the tolerance bounds the
    /// total error; the message prints both values when a check fails.
    /// </summary>
    static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 1e-4f)
        => Assert.True(Vector3.Distance(expected, actual) <= tolerance, $"expected {expected}, got {actual}");

    /// <summary>
    /// Sums the differences of red, green and blue only. Alpha is not compared, so a change in the
    /// label's transparency alone would pass.
    /// </summary>
    static void AssertColor(Color expected, Color actual)
        => Assert.True(Mathf.Abs(expected.r - actual.r) + Mathf.Abs(expected.g - actual.g) + Mathf.Abs(expected.b - actual.b) < 1e-4f,
            $"expected {expected}, got {actual}");

    /// <summary>
    /// Registers a scene named "Game" holding a single "Level" object, so loads of that name have a
    /// target; the menu tests call it after Host.Play has built "Menu".
    /// </summary>
    static void AddGameScene() => Host.AddScene("Game", () => new GameObject("Level"));

    // ---- Job 41: MainMenuController ----

    static MainMenuController StartButton()
    {
        // The Button's onClick calls StartGame, so a mouse click and the Enter key both end in the
        // same method; the label is parented under the button, and the tween test reads its
        // colour.
        MainMenuController menu = null;
        Host.Play(() =>
        {
            var go = new GameObject("StartButton");
            var button = go.AddComponent<Button>();
            menu = go.AddComponent<MainMenuController>();
            button.onClick.AddListener(menu.StartGame);
            menu.gameSceneName = "Game";
            menu.startButtonText = new GameObject("Label").AddComponent<TextMeshProUGUI>();
            menu.startButtonText.transform.SetParent(go.transform);
        }, "Menu");
        AddGameScene();
        return menu;
    }

    [Fact]
    public void EnterOrTheStartButtonLoadsTheGameScene()
    {
        StartButton();
        // Three frames with no input show that the menu does not leave on its own.
        Host.Frames(3);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);

        Host.Press(KeyCode.Return);
        Host.Frames(2);
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        // The controller belongs to the menu scene, so once "Game" replaces it no
        // MainMenuController may remain.
        Assert.Null(Object.FindFirstObjectByType<MainMenuController>());

        // After reloading "Menu" the lookup finds the fresh button, and a single step after the
        // click must be enough to switch scenes.
        SceneManager.LoadScene("Menu");
        Host.Click(Object.FindFirstObjectByType<Button>());
        Host.Step();
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void StartButtonTweensScaleAndColourThroughHoverAndPress()
    {
        var menu = StartButton();
        var rect = (RectTransform)menu.transform;
        var text = menu.startButtonText;
        Assert.Equal(Vector3.one, rect.localScale);

        Host.PointerEnter(menu.gameObject);
        Host.Frames(3);
        // Sampled three frames after entering, the scale must lie strictly between 1 and
        // hoverScale.x, so the change may not be instant; this assumes hoverScale.x is above 1.
        Assert.True(rect.localScale.x > 1f && rect.localScale.x < menu.hoverScale.x, "the tween takes its time");
        // Two tenths of a second must be long enough for every tween in this test to settle on its
        // target.
        Host.Seconds(0.2f);
        AssertNear(menu.hoverScale, rect.localScale);
        AssertColor(menu.hoverColor, text.color);

        Host.PointerDown(menu.gameObject);
        Host.Seconds(0.2f);
        AssertNear(menu.pressedScale, rect.localScale);
        AssertColor(menu.pressedColor, text.color);

        // Leaving while pressed keeps the pressed look; releasing outside goes back to idle, inside to hover.
        Host.PointerExit(menu.gameObject);
        // The pointer has left, but while the button is still held the pressed scale stays.
        Host.Seconds(0.2f);
        AssertNear(menu.pressedScale, rect.localScale);
        Host.PointerUp(menu.gameObject);
        Host.Seconds(0.2f);
        AssertNear(menu.idleScale, rect.localScale);
        AssertColor(menu.idleColor, text.color);
        Host.PointerEnter(menu.gameObject);
        Host.PointerDown(menu.gameObject);
        Host.PointerUp(menu.gameObject);
        Host.Seconds(0.2f);
        AssertNear(menu.hoverScale, rect.localScale);

        // Hidden and shown again, the menu starts idle.
        Host.PointerEnter(menu.gameObject);
        Host.Seconds(0.2f);
        // Disabling and enabling with no frame in between must already show the idle scale and
        // colour, so the reset cannot wait for the tween.
        menu.gameObject.SetActive(false);
        menu.gameObject.SetActive(true);
        AssertNear(menu.idleScale, rect.localScale);
        AssertColor(menu.idleColor, text.color);
    }

    [Fact]
    public void StartLoadsNothingWhenNotInteractableEmptyOrNotInTheBuild()
    {
        var menu = StartButton();
        // Presses KeypadEnter, the second Enter key, and asserts that the scene is still "Menu"
        // two frames later.
        void Enter()
        {
            Host.Press(KeyCode.KeypadEnter);
            Host.Frames(2);
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        }

        // Each case restores the previous blocking condition before setting the next, so only one
        // cause stops the load at a time.
        menu.GetComponent<Button>().interactable = false;
        Enter();
        menu.GetComponent<Button>().interactable = true;
        menu.gameSceneName = "";
        Enter();
        // An empty name logs an error and loads nothing; the text is matched as a substring of the
        // logged line.
        Assert.Contains(Host.Logs, l => l.Contains("gameSceneName is empty"));
        menu.gameSceneName = "Missing";
        Enter();
        // A name that is not registered, here "Missing", must also be caught and logged, and the
        // menu stays put.
        Assert.Contains(Host.Logs, l => l.Contains("'Missing' couldn't be loaded"));
        // With Enter turned off the key does nothing.
        menu.gameSceneName = "Game";
        // gameSceneName is valid again, so allowEnterKey alone must be what blocks the key.
        menu.allowEnterKey = false;
        Enter();
    }

    // ---- Job 42: MainMenuUI ----

    [Fact]
    public void MainMenuUiSwapsPanelsQuitsAndStarts()
    {
        // Fields are set by name through Host.Set, so these strings must match the field names in
        // MainMenuUI.
        GameObject main = null, options = null;
        var buttons = new Dictionary<string, Button>();
        Host.Play(() =>
        {
            main = new GameObject("MainPanel");
            options = new GameObject("OptionsPanel");
            var ui = new GameObject("Menu").AddComponent<MainMenuUI>();
            Host.Set(ui, "mainPanel", main);
            Host.Set(ui, "optionsPanel", options);
            Host.Set(ui, "gameSceneName", "Game");
            foreach (var name in new[] { "startButton", "optionsButton", "quitButton" })
                Host.Set(ui, name, buttons[name] = new GameObject(name).AddComponent<Button>());
            buttons["optionsBackButton"] = new GameObject("Back").AddComponent<Button>();
            // The back button sits inside the options panel, so it is only active while that panel
            // is shown.
            buttons["optionsBackButton"].transform.SetParent(options.transform);
            Host.Set(ui, "optionsBackButton", buttons["optionsBackButton"]);
        }, "Menu");
        AddGameScene();
        // Neither panel's state is set in the scene code, so the component must show main and hide
        // options when it starts.
        Assert.True(main.activeSelf);
        Assert.False(options.activeSelf);

        Host.Click(buttons["optionsButton"]);
        Assert.False(main.activeSelf);
        Assert.True(options.activeSelf);
        Host.Click(buttons["optionsBackButton"]);
        Assert.True(main.activeSelf);
        Assert.False(options.activeSelf);

        Host.Click(buttons["quitButton"]);
        // Quit is seen through Host.QuitRequested and must not stop the menu, since start is
        // clicked afterwards.
        Assert.True(Host.QuitRequested);

        Host.Click(buttons["startButton"]);
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
    }

    // ---- Job 43: BackgroundMusic ----

    [Fact]
    public void BackgroundMusicPlaysAndSurvivesReloadsAsOneInstance()
    {
        var clip = Host.Clip("Theme", 30f);
        // Only the clip is assigned; the asserts below require playback to start with loop on and
        // volume 0.5 from the component's own setup.
        Host.Play(() => new GameObject("Music").AddComponent<BackgroundMusic>().music = clip, "Menu");
        // One step runs the start-up code that begins playback.
        Host.Step();
        var music = Object.FindFirstObjectByType<BackgroundMusic>();
        var source = music.GetComponent<AudioSource>();
        Assert.True(source.isPlaying);
        Assert.Same(clip, source.clip);
        Assert.True(source.loop);
        Assert.Equal(0.5f, source.volume);

        SceneManager.LoadScene("Menu");
        Host.Frames(2);
        // After the reload exactly one BackgroundMusic exists and it is the original instance, so
        // the object carried across the load is the one that keeps playing.
        Assert.Same(music, Assert.Single(Object.FindObjectsByType<BackgroundMusic>(FindObjectsSortMode.None)));
        Assert.True(source.isPlaying);
        // Forty seconds is longer than the 30-second clip, so playing here requires looping.
        Host.Seconds(40f);
        Assert.True(source.isPlaying);

        // SetVolume clamps into 0..1: 2 becomes 1 and -1 becomes 0.
        music.SetVolume(2f);
        Assert.Equal(1f, source.volume);
        music.SetVolume(-1f);
        Assert.Equal(0f, source.volume);
        music.StopMusic();
        Assert.False(source.isPlaying);
        music.PlayMusic();
        Assert.True(source.isPlaying);
    }

    [Fact]
    public void SceneMusicWithoutDontDestroyOnLoadGoesWithItsScene()
    {
        var clip = Host.Clip("Level", 1f);
        Host.Play(() =>
        {
            var music = new GameObject("Music").AddComponent<BackgroundMusic>();
            music.music = clip;
            music.loop = false;
            music.dontDestroyOnLoad = false;
        }, "Menu");
        AddGameScene();
        Host.Step();
        var source = Object.FindFirstObjectByType<AudioSource>();
        Assert.True(source.isPlaying);
        // 1.1 seconds is past the end of the 1-second clip, and with loop off playback must end.
        Host.Seconds(1.1f);
        Assert.False(source.isPlaying);

        SceneManager.LoadScene("Game");
        // With dontDestroyOnLoad off the music is unloaded together with "Menu".
        Assert.Null(Object.FindFirstObjectByType<BackgroundMusic>());
    }

    // ---- Job 44: ParkourRowMover ----

    static (ParkourRowMover mover, Transform[] platforms) Row(ParkourRowMover.PatternType pattern, ParkourRowMover.RowPattern rowPattern)
    {
        ParkourRowMover mover = null;
        // Four platforms, placed at x = 0, 7, 14 and 21 with y 5 and z -3, so the row arrangement
        // visibly overrides where they started.
        var platforms = new Transform[4];
        Host.Play(() =>
        {
            mover = new GameObject("Row").AddComponent<ParkourRowMover>();
            mover.transform.position = new Vector3(1f, 2f, 0f);
            for (int i = 0; i < platforms.Length; i++)
            {
                platforms[i] = new GameObject("Platform" + i).transform;
                platforms[i].SetParent(mover.transform);
                platforms[i].position = new Vector3(i * 7f, 5f, -3f);
                mover.platforms.Add(platforms[i]);
            }
            mover.pattern = pattern;
            mover.rowPattern = rowPattern;
            mover.amplitude = 2f;
            mover.speed = 3f;
            mover.rowSpacing = 4f;
            mover.phaseOffsetDegrees = 45f;
        });
        return (mover, platforms);
    }

    [Fact]
    public void RowMoverLaysPlatformsInARowAndWavesThem()
    {
        var (mover, platforms) = Row(ParkourRowMover.PatternType.SineWave, ParkourRowMover.RowPattern.WaveAlongRow);
        // Auto-arrangement places platform i at the mover's position plus rowSpacing·i along Z,
        // ignoring their start: i = 2 gives (1, 2, 8).
        for (int i = 0; i < platforms.Length; i++)
            AssertNear(new Vector3(1f, 2f, 4f * i), platforms[i].position);

        Host.Seconds(0.5f);
        for (int i = 0; i < platforms.Length; i++)
        {
            // The wave adds sin(time·speed + phase·i)·amplitude on Y; with a 45° phase, platform 2
            // is offset by π/2 and would sit at +2 at time 0.
            float v = Mathf.Sin(Time.time * 3f + 45f * Mathf.Deg2Rad * i) * 2f;
            AssertNear(new Vector3(1f, 2f + v, 4f * i), platforms[i].position);
        }

        // Re-enabled mid-wave without auto-arrange, the platforms keep their row as the base.
        mover.autoArrangeRow = false;
        mover.enabled = false;
        mover.enabled = true;
        Host.Step();
        for (int i = 0; i < platforms.Length; i++)
            AssertNear(new Vector3(1f, 2f + Mathf.Sin(Time.time * 3f + 45f * Mathf.Deg2Rad * i) * 2f, 4f * i), platforms[i].position);
    }

    [Fact]
    public void RowMoverPatternsAndRowPatterns()
    {
        // Zigzag in the same phase along X: a triangle wave between -amplitude and +amplitude.
        var (mover, platforms) = Row(ParkourRowMover.PatternType.ZigZag, ParkourRowMover.RowPattern.SamePhase);
        // LeftRight adds the offset to X, so Z keeps the row spacing.
        mover.moveAxis = ParkourRowMover.MoveAxis.LeftRight;
        Host.Seconds(0.5f);
        // PingPong(time·3, 2) runs from 0 to 2, and minus 1 times 2 gives -2 to 2: for example 1.5
        // gives (1.5 - 1)·2 = 1.
        float zig = (Mathf.PingPong(Time.time * 3f, 2f) - 1f) * 2f;
        // A zero sample would not tell motion from none, so the sampled time must not fall on a
        // crossing.
        Assert.NotEqual(0f, zig);
        for (int i = 0; i < platforms.Length; i++)
            AssertNear(new Vector3(1f + zig, 2f, 4f * i), platforms[i].position);

        // Alternate rows move against each other.
        mover.pattern = ParkourRowMover.PatternType.SineWave;
        mover.rowPattern = ParkourRowMover.RowPattern.AlternateZigZag;
        // ForwardBack adds the offset along Z on top of the row spacing; even platforms get +sine
        // and odd ones -sine.
        mover.moveAxis = ParkourRowMover.MoveAxis.ForwardBack;
        Host.Step();
        float sine = Mathf.Sin(Time.time * 3f) * 2f;
        for (int i = 0; i < platforms.Length; i++)
            AssertNear(new Vector3(1f, 2f, 4f * i + (i % 2 == 0 ? sine : -sine)), platforms[i].position);

        // Fluctuation: Perlin noise per platform, within the amplitude.
        mover.pattern = ParkourRowMover.PatternType.Fluctuation;
        mover.rowPattern = ParkourRowMover.RowPattern.SamePhase;
        mover.moveAxis = ParkourRowMover.MoveAxis.UpDown;
        Host.Step();
        for (int i = 0; i < platforms.Length; i++)
        {
            // Perlin noise lies in 0..1, so (n - 0.5)·2·amplitude spans -2 to 2; each platform
            // samples a separate row of the noise at i·0.37.
            float v = (Mathf.PerlinNoise(Time.time * 3f, i * 0.37f) - 0.5f) * 4f;
            Assert.InRange(v, -2f, 2f);
            AssertNear(new Vector3(1f, 2f + v, 4f * i), platforms[i].position);
        }
    }

    // ---- Job 45: CarMovement, rotation, ActivateAndDeactivateForExample ----

    [Fact]
    public void CarDrivesAlongItsForwardAndVanishesOnlyPastMaxDistance()
    {
        Host.Play(() =>
        {
            var car = new GameObject("Car").AddComponent<CarMovement>();
            car.transform.position = new Vector3(0f, 0f, 5f);
            // A 90° yaw makes the car's forward +X, so at speed 6 it covers six units along X per
            // second from (0, 0, 5).
            car.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            car.speed = 6f;
        });
        var transform = Object.FindFirstObjectByType<CarMovement>().transform;
        Host.Seconds(1f);
        AssertNear(new Vector3(6f, 0f, 5f), transform.position, 1e-3f);
        // At 1.6 s the car has gone about 9.6 units and still exists; at 1.7 s, about 10.2 units,
        // it is gone. The default max distance must therefore lie between those two figures.
        Host.Seconds(0.6f);
        Assert.NotNull(Object.FindFirstObjectByType<CarMovement>());
        Host.Seconds(0.1f);
        Assert.Null(Object.FindFirstObjectByType<CarMovement>());
    }

    [Fact]
    public void RotationTurnsEachTickUntilClickedOff()
    {
        rotation spinner = null;
        Host.Play(() =>
        {
            spinner = new GameObject("Spinner").AddComponent<rotation>();
            spinner.yRotation = 2f;
        });
        // Rotation is counted per tick rather than per second: 10 ticks of 0.02 s at 2° each give
        // 20°.
        const float tick = 0.02f;
        Host.Frames(10, tick);
        Assert.Equal(20f, spinner.transform.localEulerAngles.y, 3);

        // clickOff stops the turning, so ten more ticks leave the angle at 20°.
        spinner.clickOff();
        Host.Frames(10, tick);
        Assert.Equal(20f, spinner.transform.localEulerAngles.y, 3);

        spinner.clickOn();
        Host.Frames(5, tick);
        Assert.Equal(30f, spinner.transform.localEulerAngles.y, 3);

        // Clicked on while already turning, it still turns once a tick.
        spinner.clickOn();
        Host.Frames(5, tick);
        Assert.Equal(40f, spinner.transform.localEulerAngles.y, 3);

        // Disabling the component stops the turning as well.
        spinner.enabled = false;
        Host.Frames(5, tick);
        Assert.Equal(40f, spinner.transform.localEulerAngles.y, 3);
    }

    [Fact]
    public void ThreeObjectsBlinkEverySecond()
    {
        // All three start inactive; checking in the middle of each second keeps the asserts clear
        // of the moment the toggle happens, expecting on, off, on, off.
        var objects = new GameObject[3];
        Host.Play(() =>
        {
            for (int i = 0; i < 3; i++)
            {
                objects[i] = new GameObject("Blink" + i);
                objects[i].SetActive(false);
            }
            Host.Set(new GameObject("Blinker").AddComponent<ActivateAndDeactivateForExample>(), "objects", objects);
        });
        foreach (bool on in new[] { true, false, true, false })
        {
            Host.Seconds(0.5f);
            Assert.All(objects, o => Assert.Equal(on, o.activeSelf));
            Host.Seconds(0.5f);
        }
    }

    // ---- Job 46: particle attractors ----

    // Two resting particles at a and b, the target at (10, 0, 0); one frame of the attractor.
    static Vector3[] Attract<T>(Vector3 a, Vector3 b, bool hasTarget = true) where T : MonoBehaviour
    {
        // Start speed 0 keeps the particles still, so any movement comes from the attractor alone.
        ParticleSystem ps = null;
        Host.Play(() =>
        {
            var target = new GameObject("Target").transform;
            target.position = new Vector3(10f, 0f, 0f);
            ps = new GameObject("Particles").AddComponent<ParticleSystem>();
            var main = ps.main;
            main.startSpeed = 0f;
            var attractor = ps.gameObject.AddComponent<T>();
            // The self attractor is built with no target, leaving that field unset.
            if (hasTarget) Host.Set(attractor, "target", target);
        });
        foreach (var p in new[] { a, b })
        {
            // Moving the system before each Emit places the two particles at a and b, in that
            // order.
            ps.transform.position = p;
            ps.Emit(1);
        }
        Host.Step();
        var all = new ParticleSystem.Particle[10];
        // GetParticles returns the live count, which must be 2, and index 0 is expected to be the
        // particle emitted at a.
        Assert.Equal(2, ps.GetParticles(all));
        return new[] { all[0].position, all[1].position };
    }

    [Fact]
    public void ParticlesAreDrawnToTheTargetOrTheNextParticle()
    {
        var a = new Vector3(0f, 0f, 3f);
        var b = new Vector3(0f, 4f, 0f);
        var target = new Vector3(10f, 0f, 0f);
        // step is 5 per second times one frame. The Lerp and Slerp attractors use it as a
        // fraction; MoveTowards uses it as a distance.
        float step = 5f * Host.FrameTime;

        var moved = Attract<particleAttractorLinear>(a, b);
        AssertNear(Vector3.LerpUnclamped(a, target, step), moved[0]);
        AssertNear(Vector3.LerpUnclamped(b, target, step), moved[1]);

        moved = Attract<particleAttractorMove>(a, b);
        // MoveTowards advances each particle at most step units toward the target.
        AssertNear(Vector3.MoveTowards(a, target, step), moved[0]);
        AssertNear(Vector3.MoveTowards(b, target, step), moved[1]);

        moved = Attract<particleAttractorSpherical>(a, b);
        // SlerpUnclamped treats the positions as vectors from the origin, turning direction and
        // blending length together.
        AssertNear(Vector3.SlerpUnclamped(a, target, step), moved[0]);
        AssertNear(Vector3.SlerpUnclamped(b, target, step), moved[1]);

        // Each particle is pulled toward the next one; the last has none and stays.
        moved = Attract<particleAttractorSelf>(a, b, hasTarget: false);
        // The first particle is pulled toward the second, at b; the second has no next particle
        // and must stay exactly at b.
        AssertNear(Vector3.SlerpUnclamped(a, b, step), moved[0]);
        AssertNear(b, moved[1]);
    }
}
