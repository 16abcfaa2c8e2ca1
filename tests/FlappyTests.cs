// Jobs 15 and 16: the Flappy mini-game, played as a scene would run it.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

public class FlappyTests
{
    static FlappyPlayer3D bird;
    static ObstacleSpawner3D spawner;
    static TextMeshProUGUI countdown;
    static GameObject startPanel, overPanel, winPanel, pipe;
    static Transform row, gate;
    static Button startButton;

    static GameObject Panel(string name, float scale, Action click)
    {
        var panel = new GameObject(name);
        panel.transform.localScale = Vector3.one * scale;
        var button = new GameObject(name + "Button").AddComponent<Button>();
        button.transform.SetParent(panel.transform, false);
        button.onClick.AddListener(() => click());
        return panel;
    }

    // The bird at (-3, 0) before a camera at z = -10; a row of three tall pipes (tag Obstacle,
    // speed 5) starting 4 ahead of it, 5 apart, centred at y = -4; a Win gate at x = 10 that moves
    // with them. setup runs last, inside the scene load, to change inspector fields.
    static void Scene(bool withCountdown = true, bool controlTime = false, Action setup = null)
    {
        Host.Play(() =>
        {
            var cam = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            cam.transform.position = new Vector3(0f, 0f, -10f);
            pipe = Host.Prefab(() =>
            {
                var go = new GameObject("Pipe") { tag = "Obstacle" };
                go.AddComponent<BoxCollider>().size = new Vector3(1f, 6f, 1f);
                go.AddComponent<ObstacleMover3D>();
                return go;
            });
            row = new GameObject("Obstacles").transform;
            spawner = new GameObject("Spawner").AddComponent<ObstacleSpawner3D>();
            spawner.obstaclePrefab = pipe;
            spawner.obstaclesParent = row;
            spawner.obstacleCount = 3;
            spawner.startOffsetX = 4f;
            spawner.useRandomY = false;
            spawner.baseY = -4f;

            var go = new GameObject("Bird");
            go.transform.position = new Vector3(-3f, 0f, 0f);
            go.AddComponent<SphereCollider>();
            go.AddComponent<Rigidbody>();
            go.AddComponent<Animator>();
            bird = go.AddComponent<FlappyPlayer3D>();
            bird.gameCamera = cam;
            bird.obstacleSpawner = spawner;
            bird.controlGlobalTime = controlTime;
            bird.startPanel.panel = startPanel = Panel("StartPanel", 1f, () => bird.OnStartButton());
            bird.gameOverPanel.panel = overPanel = Panel("GameOverPanel", 2f, () => bird.OnRetryButton());
            bird.winPanel.panel = winPanel = Panel("WinPanel", 1f, () => bird.OnRetryButton());
            startButton = startPanel.GetComponentInChildren<Button>();
            countdown = null;
            if (withCountdown)
                bird.countdownText = countdown = new GameObject("Countdown").AddComponent<TextMeshProUGUI>();

            gate = new GameObject("Finish") { tag = "Win" }.transform;
            gate.position = new Vector3(10f, 0f, 0f);
            var zone = gate.gameObject.AddComponent<BoxCollider>();
            zone.isTrigger = true;
            zone.size = new Vector3(1f, 20f, 1f);
            gate.gameObject.AddComponent<ObstacleMover3D>().destroyX = -100f;
            setup?.Invoke();
        });
    }

    static float Y => bird.transform.position.y;

    // Flaps whenever the bird is below y = 0, for the given number of frames or until it stops.
    static void Fly(int frames)
    {
        for (int i = 0; i < frames && bird.IsGameRunning; i++)
        {
            if (Y < 0f) Host.Press(KeyCode.Space);
            Host.Step();
        }
    }

    // Steps until the round runs; returns the seconds that took.
    static float UntilRunning()
    {
        float t = Time.unscaledTime;
        for (int i = 0; i < 600 && !bird.IsGameRunning; i++) Host.Step();
        return Time.unscaledTime - t;
    }

    static void Enter()
    {
        Host.Press(KeyCode.Return);
        Host.Step();
    }

    // ---- Job 15: FlappyPlayer3D ----

    [Fact]
    public void CountdownRoundGameOverRetryAndWin()
    {
        Scene();
        Host.Seconds(1f);
        Assert.True(startPanel.activeSelf);
        Assert.False(overPanel.activeSelf);
        Assert.False(countdown.gameObject.activeSelf);
        Assert.Equal(0f, Y); // no gravity on the panel
        Assert.Equal(10f, gate.position.x);

        Enter();
        Assert.Equal("3", countdown.text);
        Host.Seconds(1.05f);
        Assert.Equal("2", countdown.text);
        Assert.False(startPanel.activeSelf);
        Enter(); // ignored while counting down
        Host.Seconds(1f);
        Assert.Equal("1", countdown.text);
        Host.Seconds(1f);
        Assert.Equal("GO!", countdown.text);
        Assert.False(bird.IsGameRunning);
        Assert.Equal(0f, Y);
        Assert.Equal(10f, gate.position.x);
        Assert.InRange(UntilRunning(), 0.7f, 0.85f);
        Assert.False(countdown.gameObject.activeSelf);
        Assert.Equal(new[] { 1f, 6f, 11f }, Pipes(p => p.position.x));

        // Not flapping: gravity drops the bird onto the first pipe (y -7..-1), which ends the round.
        Host.Seconds(1f);
        Assert.False(bird.IsGameRunning);
        Assert.True(overPanel.activeSelf);
        Assert.InRange(Y, -3f, -1f); // stopped on the pipe, above minY
        Assert.Equal(2f, overPanel.transform.localScale.x, 3);
        var oldPipes = row.GetChild(0).gameObject;
        float gateX = gate.position.x;
        Host.Seconds(0.5f);
        Assert.Equal(gateX, gate.position.x);

        Enter(); // retry
        Assert.Equal(new Vector3(-3f, 0f, 0f), bird.transform.position);
        Assert.Equal("3", countdown.text);
        Host.Step();
        Assert.True(oldPipes == null);
        Assert.Equal(0, row.childCount);
        Assert.InRange(UntilRunning(), 3.7f, 3.85f);
        Assert.Equal(new[] { 1f, 6f, 11f }, Pipes(p => p.position.x));

        // Flapping over the pipes until the gate arrives: the bird flies to the camera, then wins.
        Fly(300);
        Assert.False(bird.IsGameRunning);
        Assert.False(winPanel.activeSelf);
        float y0 = Y;
        Host.Seconds(0.75f);
        Assert.Equal(new Vector3(-1.5f, y0 / 2f, -5f), bird.transform.position, new Near(0.3f));
        Host.Seconds(0.8f);
        Assert.True(winPanel.activeSelf);
        Assert.False(overPanel.activeSelf);
        Assert.Equal(new Vector3(0f, 0f, -10f), bird.transform.position); // stays at the camera

        Enter();
        Assert.True(countdown.gameObject.activeSelf);
    }

    // Flaps once with the key, then steps to the top of the rise; returns how far the bird rose.
    static float Rise(KeyCode key)
    {
        Host.Press(key);
        Host.Step(); // the flap is the frame's last move, after that frame's fixed steps
        float from = Y, top = Y;
        for (int i = 0; i < 120 && Y >= top; i++)
        {
            top = Y;
            Host.Step();
        }
        return top - from;
    }

    [Fact]
    public void EveryFlapRisesTheSameAmount()
    {
        Scene(withCountdown: false, setup: () => spawner.obstacleCount = 0);
        Host.Click(startButton);
        Host.Step();
        float first = Rise(KeyCode.Space);
        Host.Seconds(0.6f); // falling fast now
        float second = Rise(KeyCode.Mouse0);
        Assert.Equal(7f * 7f / (2f * 9.81f), first, 0.2f);
        Assert.Equal(first, second, 4);
        Assert.Equal(2, Host.TriggerCount(bird.GetComponent<Animator>(), "Fly"));
    }

    [Fact]
    public void DeathIsIgnoredDuringTheWinFlight()
    {
        // The gate is wider than the pipe beside it, which is deep enough to stand in the flight
        // path; the camera is below minY.
        Scene(withCountdown: false, setup: () =>
        {
            pipe.GetComponent<BoxCollider>().size = new Vector3(1f, 6f, 30f);
            spawner.baseY = 0f;
            spawner.obstacleCount = 1;
            gate.position = new Vector3(1f, 0f, 0f);
            gate.GetComponent<BoxCollider>().size = new Vector3(2f, 20f, 1f);
            bird.gameCamera.transform.position = new Vector3(0f, -10f, -10f);
        });
        Host.Click(startButton);
        Fly(120);
        Assert.False(bird.IsGameRunning);
        Assert.False(overPanel.activeSelf);
        Host.Seconds(0.75f);
        Assert.True(bird.transform.position.x > -2f); // into the pipe at x -1.5
        Host.Seconds(0.85f);
        Assert.True(bird.transform.position.y < -6f);
        Assert.False(overPanel.activeSelf);
        Assert.True(winPanel.activeSelf);
    }

    [Fact]
    public void GlobalTimeIsFrozenOutsideTheRound()
    {
        Scene(controlTime: true);
        Host.Seconds(0.5f);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(0f, Time.time);
        Enter();
        Host.Seconds(0.5f);
        Assert.False(startPanel.activeSelf); // panels and the countdown run on unscaled time
        Host.Seconds(1f);
        Assert.Equal("2", countdown.text);
        Assert.Equal(0f, Time.timeScale);
        UntilRunning();
        Assert.Equal(1f, Time.timeScale);
        while (bird.IsGameRunning) Host.Step();
        Assert.Equal(0f, Time.timeScale);
        float gateX = gate.position.x;

        Host.Click(overPanel.GetComponentInChildren<Button>()); // retry
        Host.Seconds(1f);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(gateX, gate.position.x);
        UntilRunning();
        Assert.Equal(1f, Time.timeScale);

        while (bird.IsGameRunning) Host.Step();
        Assert.Equal(0f, Time.timeScale);
        UnityEngine.Object.Destroy(bird.gameObject); // a disabled player leaves time running
        Host.Step();
        Assert.Equal(1f, Time.timeScale);
    }

    // ---- Job 16: ObstacleSpawner3D with ObstacleMover3D, EnemyBlockMover3D ----

    [Fact]
    public void RowMovesOnlyInARoundAndGoesPastDestroyX()
    {
        GameObject stray = null;
        Scene(withCountdown: false, setup: () =>
        {
            pipe.GetComponent<ObstacleMover3D>().speed = 20f;
            spawner.useRandomY = true;
            spawner.minY = 8f;
            spawner.maxY = 12f;
            stray = new GameObject("OldPipe");
            stray.transform.SetParent(row, false);
        });
        Host.Seconds(0.5f);
        Assert.Equal(1, row.childCount);

        Host.Click(startButton);
        Assert.True(bird.IsGameRunning);
        Host.Step(); // a frame at 20 units/s: a third of a unit to the left
        Assert.True(stray == null);
        var start = new[] { 1f - 1f / 3f, 6f - 1f / 3f, 11f - 1f / 3f };
        Assert.Equal(start, Pipes(p => p.position.x), new Near(1e-3f));
        Assert.All(Pipes(p => p.position.y), y => Assert.InRange(y, 8f, 12f));
        Assert.All(Pipes(p => p.position.z), z => Assert.Equal(0f, z));

        Fly(15);
        Assert.Equal(new[] { -4f - 1f / 3f, 1f - 1f / 3f, 6f - 1f / 3f }, Pipes(p => p.position.x), new Near(1e-3f));
        Fly(25); // the first passes destroyX -12
        Assert.Equal(2, row.childCount);

        // Dropping below minY ends the round: the rest stand still.
        while (bird.IsGameRunning) Host.Step();
        Assert.True(overPanel.activeSelf);
        var still = Pipes(p => p.position.x);
        Host.Seconds(0.5f);
        Assert.Equal(still, Pipes(p => p.position.x));

        Enter(); // retry: the old ones go, a fresh row stands at the start
        Host.Step();
        Assert.Equal(start, Pipes(p => p.position.x), new Near(1e-3f));
    }

    [Fact]
    public void EnemyBlocksBobAroundTheirSpawnHeightWhileDrifting()
    {
        Scene(withCountdown: false, setup: () =>
        {
            spawner.obstaclePrefab = Host.Prefab(() =>
            {
                var go = new GameObject("Enemy") { tag = "Obstacle" };
                go.AddComponent<BoxCollider>();
                var mover = go.AddComponent<EnemyBlockMover3D>();
                mover.horizontalSpeed = 30f;
                mover.destroyX = -40f;
                mover.amplitude = 1.5f;
                return go;
            });
            spawner.obstacleCount = 2;
            spawner.baseY = 10f;
            gate.position = new Vector3(100f, 0f, 0f);
        });
        Host.Seconds(0.5f);
        Host.Click(startButton);
        for (int i = 0; i < 20; i++)
        {
            Host.Step();
            var block = row.GetChild(0);
            Assert.Equal(10f + Mathf.Sin(Time.time * 2f) * 1.5f, block.position.y, 4);
            Assert.Equal(1f - 0.5f * (i + 1), block.position.x, 3);
        }
        // Dropping below minY ends the round: the blocks stand still.
        while (bird.IsGameRunning) Host.Step();
        var still = row.GetChild(0).position;
        Host.Seconds(0.5f);
        Assert.Equal(still, row.GetChild(0).position);

        Enter(); // a fresh pair, which the bird outlives
        Fly(100);
        Assert.True(bird.IsGameRunning);
        Assert.Equal(0, row.childCount);
    }

    static float[] Pipes(Func<Transform, float> value)
    {
        var values = new float[row.childCount];
        for (int i = 0; i < values.Length; i++) values[i] = value(row.GetChild(i));
        return values;
    }

    class Near : IEqualityComparer<Vector3>, IEqualityComparer<float>
    {
        readonly float tolerance;
        public Near(float tolerance) { this.tolerance = tolerance; }
        public bool Equals(Vector3 a, Vector3 b) => Vector3.Distance(a, b) <= tolerance;
        public bool Equals(float a, float b) => Math.Abs(a - b) <= tolerance;
        public int GetHashCode(Vector3 v) => 0;
        public int GetHashCode(float v) => 0;
    }
}
