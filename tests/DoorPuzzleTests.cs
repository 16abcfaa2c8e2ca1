// Jobs 3 to 9: the colour dials, the Simon puzzle, the light puzzle, the interactable door, the
// door controller, the door camera and the controller swap zone, played as a scene would run them.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class DoorPuzzleTests
{
    /// <summary>
    /// Unlike the keypad tests, each key gets two frames here, so the press and the script's
    /// reaction are both done before the next key.
    /// </summary>
    static void Tap(params KeyCode[] keys)
    {
        foreach (var k in keys)
        {
            Host.Press(k);
            Host.Frames(2);
        }
    }

    // A player tagged Player with a CharacterController and one of its own scripts.
    static PlayerInteractor AddPlayer(Vector3 position)
    {
        var player = new GameObject("Player") { tag = "Player" };
        player.transform.position = position;
        player.AddComponent<CharacterController>();
        // The PlayerInteractor is returned so tests can check whether zones switch it off and back
        // on.
        return player.AddComponent<PlayerInteractor>();
    }

    // Walks the player's controller to a point in 20 frames.
    static void WalkTo(Vector3 target)
    {
        var controller = Object.FindFirstObjectByType<CharacterController>();
        // The step is 5% of the offset, measured once at the start, so 20 moves cover the whole
        // offset. Walking from z = -4 to z = -3 moves 0.05 m a frame.
        Vector3 step = (target - controller.transform.position) * 0.05f;
        for (int i = 0; i < 20; i++)
        {
            controller.Move(step);
            Host.Step();
        }
    }

    static GameObject Zone(string name, Vector3 position, Vector3 size)
    {
        // A trigger box at a world position. Its size is in the object's local units, and the
        // scale stays at one here.
        var go = new GameObject(name);
        go.transform.position = position;
        var zone = go.AddComponent<BoxCollider>();
        zone.isTrigger = true;
        zone.size = size;
        return go;
    }

    /// <summary>
    /// Reads local angles, so a piece turned by -90 reads back as 270.
    /// </summary>
    static float Yaw(Component c) => c.transform.localEulerAngles.y;

    // The screen point that a camera looking along +Z sees at a world point.
    static void MouseOver(Camera cam, Vector3 point)
    {
        // Same projection as in the keypad tests, but for any camera that looks along +Z and any
        // point in front of it.
        Vector3 p = point - cam.transform.position;
        float half = Mathf.Sqrt(1f / 3f); // tan(30°) for the 60° field of view
        float aspect = (float)Screen.width / Screen.height;
        Host.MouseTo((0.5f + p.x / p.z / half / aspect / 2f) * Screen.width, (0.5f + p.y / p.z / half / 2f) * Screen.height);
    }

    // ---- Job 3: ColorCombinationDoor with ColorDial ----

    static readonly Color[] DialColors = { Color.red, Color.green, Color.white };
    static ColorDial[] dials;
    static Transform leftDoor, rightDoor;

    // Three dials at x = 0, 3, 6; the player stands in front of them.
    static void DialRoom(int[] solution, bool lockAfterOpen = true)
    {
        Host.Play(() =>
        {
            dials = new ColorDial[3];
            for (int i = 0; i < 3; i++)
            {
                // Zones 1.5 wide at x = 0, 3 and 6 leave gaps of 1.5 between them, so the player
                // stands in at most one dial's zone.
                var go = Zone("Dial" + i, new Vector3(3f * i, 1f, 0f), new Vector3(1.5f, 2f, 1.5f));
                go.AddComponent<MeshRenderer>();
                dials[i] = go.AddComponent<ColorDial>();
                // All dials share the three colours: index 0 red, 1 green, 2 white. The first test
                // shows dial 0 starting on red.
                dials[i].colors = DialColors;
            }
            var door = new GameObject("Door").AddComponent<ColorCombinationDoor>();
            leftDoor = new GameObject("Left").transform;
            rightDoor = new GameObject("Right").transform;
            door.dials = dials;
            // The solution gives one colour index per dial, in dial order.
            door.solution = solution;
            door.lockAfterOpen = lockAfterOpen;
            // The left piece opens by -90 degrees of yaw and the right piece by +90.
            door.doors = new[]
            {
                new ColorCombinationDoor.DoorPiece { target = leftDoor, openEulerOffset = new Vector3(0f, -90f, 0f) },
                new ColorCombinationDoor.DoorPiece { target = rightDoor, openEulerOffset = new Vector3(0f, 90f, 0f) },
            };
            // At z = -4 the player is outside every dial zone, since those reach only from z =
            // -0.75 to 0.75.
            AddPlayer(new Vector3(0f, 1f, -4f));
        });
        // One step lets the room's components start before the test acts.
        Host.Step();
    }

    static void TurnDial(int dial, int presses)
    {
        // The first leg ends at z = -3, in front of the dials and outside all zones, so no other
        // dial's zone is crossed. The second leg then enters the chosen dial's zone straight on.
        WalkTo(new Vector3(3f * dial, 1f, -3f));
        WalkTo(new Vector3(3f * dial, 1f, 0f));
        // Each E press moves the dial on by one colour.
        for (int i = 0; i < presses; i++) Tap(KeyCode.E);
    }

    /// <summary>
    /// Dials are read through the _BaseColor property, while Simon buttons and light targets are
    /// read through the renderer's default colour.
    /// </summary>
    static Color Shown(ColorDial dial) => Host.ShownColor(dial.GetComponent<Renderer>(), "_BaseColor");

    [Fact]
    public void DialsInTheSolutionOpenTheDoorPieces()
    {
        // Solution 1, 2, 0 means green, white, red. Dial 2 starts on red, so only dials 0 and 1
        // need turning.
        DialRoom(new[] { 1, 2, 0 });
        Assert.Equal(Color.red, Shown(dials[0]));

        // Zero presses only walks into dial 0's zone, so the single press that follows can be
        // caught mid-hop after six frames.
        TurnDial(0, 0);
        Host.Press(KeyCode.E);
        Host.Frames(6);
        Assert.Equal(Color.green, Shown(dials[0]));
        Assert.True(dials[0].transform.localPosition.y > 1.05f); // the hop
        Host.Seconds(0.3f);
        // After 0.3 s the hop has ended and the dial is back at y = 1 to four places.
        Assert.Equal(1f, dials[0].transform.localPosition.y, 4);

        // Two presses go red, green, white.
        TurnDial(1, 2);
        Assert.Equal(Color.white, Shown(dials[1]));
        Host.Seconds(1.1f);
        Assert.Equal(270f, Yaw(leftDoor), 1);
        Assert.Equal(90f, Yaw(rightDoor), 1);
    }

    [Fact]
    public void DialsWrapAndTheDoorNeedsAFullSolutionAndHonoursTheLock()
    {
        // A solution longer than the dials never opens, even when every dial matches its part.
        DialRoom(new[] { 1, 0, 0, 2 });
        // One press makes dial 0 green, and three on dial 1 wrap it back to red. Dials 0 to 2 then
        // read 1, 0, 0, matching the first three solution entries.
        TurnDial(0, 1);
        TurnDial(1, 3); // wraps back to the first colour
        Assert.Equal(Color.red, Shown(dials[1]));
        Host.Seconds(1.5f);
        Assert.Equal(0f, Yaw(rightDoor), 1);

        // Once open, turning a dial round to the solution again leaves the door open, locked or
        // not; quick presses leave the dial where it stood.
        foreach (bool locked in new[] { true, false })
        {
            // Each pass builds a new room, which replaces the dials and the door fields used
            // below.
            DialRoom(new[] { 1, 0, 0 }, locked);
            // Dials 1 and 2 already show red, index 0, so one press on dial 0 solves the room.
            TurnDial(0, 1);
            Host.Seconds(1.1f);
            Assert.Equal(90f, Yaw(rightDoor), 1);
            // If each press counts, three presses on three colours go white, red and back to
            // green. The dial then passes through wrong colours before it matches again.
            Tap(KeyCode.E, KeyCode.E, KeyCode.E);
            float least = 90f;
            // The smallest yaw over the next 70 frames shows whether the right piece began to
            // close at any point, which a check of the end value alone would miss.
            for (int i = 0; i < 70; i++)
            {
                Host.Step();
                least = Mathf.Min(least, Yaw(rightDoor));
            }
            Assert.Equal(Color.green, Shown(dials[0]));
            Assert.Equal(90f, least, 1);
            Assert.Equal(90f, Yaw(rightDoor), 1);
            // The dial ends at its exact rest pose: original position, unit scale and no yaw.
            Assert.Equal(new Vector3(0f, 1f, 0f), dials[0].transform.localPosition);
            Assert.Equal(Vector3.one, dials[0].transform.localScale);
            Assert.Equal(0f, Yaw(dials[0]), 1);
        }
    }

    // ---- Job 4: the Simon puzzle ----

    static Camera thirdCam, puzzleCam;
    /// <summary>
    /// SimonRoom fills these shared fields, and the Simon tests and helpers read them.
    /// </summary>
    static SimonButton[] simon;
    static HandRaycaster3D hand;
    static TextMeshProUGUI status, prompt;
    static PlayerInteractor playerScript;
    static DoorController simonDoor;

    static void SimonRoom()
    {
        Host.Play(() =>
        {
            // Only the third-person camera is tagged MainCamera. The puzzle camera sits 2 m in
            // front of the buttons, at their height.
            thirdCam = new GameObject("ThirdPersonCamera") { tag = "MainCamera" }.AddComponent<Camera>();
            puzzleCam = new GameObject("PuzzleCamera").AddComponent<Camera>();
            puzzleCam.transform.position = new Vector3(0f, 1.5f, -2f);
            // All three buttons share this one white material.
            var material = Host.NewMaterial("Button", ("_Color", Color.white));
            simon = new SimonButton[3];
            for (int i = 0; i < 3; i++)
            {
                var go = new GameObject("Simon" + i);
                // Buttons 0.4 wide at x = -0.6, 0 and 0.6 leave 0.2 gaps, and the middle one is
                // straight ahead of the puzzle camera.
                go.transform.position = new Vector3(-0.6f + 0.6f * i, 1.5f, 0f);
                go.transform.localScale = new Vector3(0.4f, 0.4f, 0.1f);
                go.AddComponent<BoxCollider>();
                go.AddComponent<MeshRenderer>().sharedMaterial = material;
                simon[i] = go.AddComponent<SimonButton>();
                Host.Set(simon[i], "targetRenderer", go.GetComponent<Renderer>());
            }
            simonDoor = new GameObject("SimonDoor").AddComponent<DoorController>();
            status = new GameObject("Status").AddComponent<TextMeshProUGUI>();
            prompt = new GameObject("Prompt").AddComponent<TextMeshProUGUI>();
            // The hand uses the puzzle camera and gets an empty child object.
            hand = new GameObject("Hand").AddComponent<HandRaycaster3D>();
            hand.cam = puzzleCam;
            new GameObject("HandMesh").transform.SetParent(hand.transform);
            var manager = new GameObject("Simon").AddComponent<SimonPuzzleManager>();
            Host.Set(manager, "buttons", simon);
            Host.Set(manager, "statusText", status);
            Host.Set(manager, "doorController", simonDoor);
            Host.Set(manager, "handRaycaster", hand);
            // The player starts at z = -12, outside the puzzle zone, which spans z = -8 to -4.
            playerScript = AddPlayer(new Vector3(0f, 1f, -12f));
            var interaction = Zone("PuzzleZone", new Vector3(0f, 1f, -6f), new Vector3(4f, 3f, 4f)).AddComponent<PuzzleInteractionZone>();
            Host.Set(interaction, "thirdPersonCamera", thirdCam);
            Host.Set(interaction, "puzzleCamera", puzzleCam);
            // The player's PlayerInteractor is listed as a control script, and the test expects it
            // switched off in puzzle mode.
            Host.Set(interaction, "playerControlScripts", new MonoBehaviour[] { playerScript });
            Host.Set(interaction, "puzzleManager", manager);
            Host.Set(interaction, "handRaycaster", hand);
            Host.Set(interaction, "promptText", prompt);
        });
        // Walking to the zone's centre puts the player in range before any test presses E.
        WalkTo(new Vector3(0f, 1f, -6f));
    }

    static Color Shown(SimonButton b) => Host.ShownColor(b.GetComponent<Renderer>());

    // Reads the show as a player does: the buttons that light up green, in turn.
    static List<SimonButton> WatchShow()
    {
        // The mouse goes to the screen corner first, so no hover colour hides a lit button.
        Host.MouseTo(0f, 0f);
        var seen = new List<SimonButton>();
        var lit = new HashSet<SimonButton>();
        // The loop runs as long as the manager shows the watch message, which covers the whole
        // show.
        while (status.text == "Watch the combination...")
        {
            Host.Step();
            foreach (var b in simon)
            {
                bool green = Shown(b).Equals(Color.green);
                // A button is recorded when it turns green after not being green. lit.Add fails
                // while it stays green, and Remove rearms it once it goes dark. A button green on
                // frames 3 to 10, dark on 11 to 14 and green again from 15 is recorded twice.
                if (green && lit.Add(b)) seen.Add(b);
                if (!green) lit.Remove(b);
            }
        }
        return seen;
    }

    static void Click(SimonButton b)
    {
        MouseOver(puzzleCam, b.transform.position);
        Host.Press(KeyCode.Mouse0);
        Host.Frames(2);
    }

    [Fact]
    public void SimonSequenceRepeatedByMouseOpensTheDoor()
    {
        SimonRoom();
        Assert.Equal("Press E to interact", prompt.text);
        Assert.False(hand.gameObject.activeSelf);

        // E switches to puzzle mode and starts the show at once.
        Tap(KeyCode.E);
        Assert.False(thirdCam.gameObject.activeSelf);
        Assert.True(puzzleCam.gameObject.activeSelf);
        Assert.True(hand.gameObject.activeSelf);
        Assert.False(playerScript.enabled);
        Assert.Equal("Press E to exit", prompt.text);
        Assert.Equal("Watch the combination...", status.text);

        var sequence = WatchShow();
        Assert.Equal("Your turn: repeat with E / click", status.text);

        // Hovering the middle button turns it yellow instead of its resting white.
        MouseOver(puzzleCam, simon[1].transform.position);
        Host.Step();
        Assert.Equal(Color.yellow, Shown(simon[1])); // hover colour
        foreach (var b in sequence) Click(b);
        Assert.Equal("Correct! Door opened.", status.text);
        Host.Seconds(1.1f);
        Assert.Equal(90f, Yaw(simonDoor), 1);

        Host.MouseTo(0f, 0f);
        // Once the door is open, E leaves the puzzle and restores the camera, the hand and the
        // player script.
        Tap(KeyCode.E);
        Assert.True(thirdCam.gameObject.activeSelf);
        Assert.False(hand.gameObject.activeSelf);
        Assert.True(playerScript.enabled);
    }

    [Fact]
    public void SimonIgnoresPressesDuringTheShowAndRetriesAfterAMistake()
    {
        SimonRoom();
        Tap(KeyCode.E);
        while (!System.Array.Exists(simon, b => Shown(b).Equals(Color.green))) Host.Step();
        // Array.Find returns the first button that is not green at that moment, which makes a
        // wrong press while the show runs.
        Click(System.Array.Find(simon, b => !Shown(b).Equals(Color.green))); // a wrong press during the show: ignored
        Assert.Equal("Watch the combination...", status.text);
        Tap(KeyCode.E); // nor does E leave the puzzle during the show
        Assert.True(puzzleCam.gameObject.activeSelf);

        var sequence = WatchShow();
        // Pressing any button other than the first in the sequence makes the very first input a
        // mistake. With three buttons such a button always exists.
        Click(System.Array.Find(simon, b => b != sequence[0]));
        Assert.Equal("Wrong! Press E or click to try again.", status.text);
        Host.Seconds(1f);
        Assert.Equal("Wrong! Press E or click to try again.", status.text); // waits for the retry
        Assert.Equal(0f, Yaw(simonDoor), 1);

        // The retry click lands at the corner, away from every button, yet it still restarts the
        // show.
        Host.MouseTo(0f, 0f);
        Host.Press(KeyCode.Mouse0);
        Host.Frames(2);
        Assert.Equal("Watch the combination...", status.text);
        // The new show is read again before it is repeated, since it is not assumed to match the
        // first.
        foreach (var b in WatchShow()) Click(b);
        Assert.Equal("Correct! Door opened.", status.text);
    }

    // ---- Job 5: the light puzzle ----

    static LineRenderer beam;
    /// <summary>
    /// LightRoom fills these shared fields for the light tests.
    /// </summary>
    static Transform pivot, lightDoor;
    static LightTarget[] targets;
    static PlayerInteractor lightPlayer;

    // A light at (0, 1, 0) turning about Y; targets 6 m away at 30° right and 30° left.
    static void LightRoom()
    {
        Host.Play(() =>
        {
            // The stand's trigger zone spans z = -1.5 to 1.5 around (0, 1, 0).
            var stand = Zone("LightStand", new Vector3(0f, 1f, 0f), new Vector3(3f, 2f, 3f));
            pivot = new GameObject("Pivot").transform;
            // With worldPositionStays false, the pivot and the beam sit at the stand's position,
            // so the beam starts at (0, 1, 0).
            pivot.SetParent(stand.transform, false);
            var beamGo = new GameObject("Beam");
            beamGo.transform.SetParent(pivot, false);
            var rotator = stand.AddComponent<LightRotatorInteraction>();
            rotator.lightPivot = pivot;
            rotator.beamRaycaster = beamGo.AddComponent<LightBeamRaycaster>();
            // Nothing here adds a LineRenderer, so the beam's line is read back after the
            // raycaster is added.
            beam = beamGo.GetComponent<LineRenderer>();
            lightPlayer = AddPlayer(new Vector3(0f, 1f, -5f));
            rotator.playerControlScripts = new MonoBehaviour[] { lightPlayer };

            var material = Host.NewMaterial("Target", ("_Color", Color.white));
            targets = new LightTarget[2];
            for (int i = 0; i < 2; i++)
            {
                var go = new GameObject("Target" + i);
                // From the pivot at (0, 1, 0), a target at x = 3, z = 5.2 lies atan(3 / 5.2) ≈ 30°
                // to the right and 6 m away. The one at x = -3 lies 30° to the left.
                go.transform.position = new Vector3(i == 0 ? 3f : -3f, 1f, 5.2f);
                go.AddComponent<MeshRenderer>().sharedMaterial = material;
                // The collider is 0.2 deep, so its front face is the plane z = 5.1.
                go.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 0.2f);
                targets[i] = go.AddComponent<LightTarget>();
                // Each target needs half a second of light to activate.
                Host.Set(targets[i], "requiredLitSeconds", 0.5f);
            }
            var door = new GameObject("LightDoor").AddComponent<LightTargetsDoor>();
            door.targets = targets;
            lightDoor = door.transform;
        });
        // The point z = -1 is inside the stand's zone.
        WalkTo(new Vector3(0f, 1f, -1f));
    }

    /// <summary>
    /// Holds a key for a number of frames, then releases it and steps once so the release is seen.
    /// </summary>
    static void Turn(KeyCode key, int frames)
    {
        Host.Hold(key);
        Host.Frames(frames);
        Host.Release(key);
        Host.Step();
    }

    static Color Shown(LightTarget t) => Host.ShownColor(t.GetComponent<Renderer>());

    [Fact]
    public void LightBeamOnEveryTargetOpensTheDoor()
    {
        LightRoom();
        Assert.False(beam.enabled);
        Tap(KeyCode.E);
        Assert.True(beam.enabled);
        Assert.False(lightPlayer.enabled);
        // Before any turn the beam hits nothing and ends 20 m straight ahead of the pivot.
        Assert.Equal(new Vector3(0f, 1f, 20f), beam.GetPosition(1));

        // By the assert that follows, 30 frames of D turn the pivot 30°, onto target 0.
        Turn(KeyCode.D, 30);
        Assert.Equal(30f, pivot.eulerAngles.y, 0);
        Assert.Equal(5.1f, beam.GetPosition(1).z, 1); // the beam ends on the target's face
        // 0.6 s is past the 0.5 s a target needs.
        Host.Seconds(0.6f);
        Assert.Equal(Color.yellow, Shown(targets[0]));
        Assert.Equal(Color.gray, Shown(targets[1]));
        Assert.Equal(0f, lightDoor.eulerAngles.y, 1);

        // 60 frames of A swing the light from +30° to -30°, onto target 1.
        Turn(KeyCode.A, 60);
        Host.Seconds(0.6f);
        Assert.Equal(Color.yellow, Shown(targets[1]));
        Host.Seconds(0.6f);
        // With both targets active, the door turns to 90°.
        Assert.Equal(90f, lightDoor.eulerAngles.y, 1);
        Assert.Equal(Color.yellow, Shown(targets[0])); // stays activated
    }

    [Fact]
    public void LightTimerRestartsWhenTheBeamLeaves()
    {
        LightRoom();
        Tap(KeyCode.E);
        Turn(KeyCode.D, 30);
        // Target 0 gets only 0.3 s of light before Escape switches the beam off.
        Host.Seconds(0.3f);
        Tap(KeyCode.Escape); // beam off
        Assert.False(beam.enabled);
        Tap(KeyCode.E);
        // Target 0 is still grey here, although 0.3 s kept from before would have made 0.6. The
        // next 0.3 brings this new run to 0.6, over 0.5. No turn was needed, so the pivot kept its
        // 30°.
        Host.Seconds(0.3f);
        Assert.Equal(Color.gray, Shown(targets[0]));
        Host.Seconds(0.3f);
        Assert.Equal(Color.yellow, Shown(targets[0]));

        // Walking out of the stand's zone leaves control mode.
        WalkTo(new Vector3(0f, 1f, -5f));
        Assert.False(beam.enabled);
        Assert.True(lightPlayer.enabled);
    }

    [Fact]
    public void LightDoorThatKeepsCheckingStaysOpenAndTargetsNeedNotStayActivated()
    {
        LightRoom();
        // Target 1 now goes dark again once the beam leaves it, and the door keeps checking after
        // it opens.
        Host.Set(targets[1], "stayActivated", false);
        lightDoor.GetComponent<LightTargetsDoor>().stopCheckingAfterOpen = false;
        Tap(KeyCode.E);
        Turn(KeyCode.D, 30);
        Host.Seconds(0.6f);
        Turn(KeyCode.A, 60);
        Host.Seconds(1.2f);
        // Starting from 360 means any yaw lowers the value. The smallest over 60 frames shows the
        // door held at 90 the whole time.
        float least = 360f;
        for (int i = 0; i < 60; i++)
        {
            Host.Step();
            least = Mathf.Min(least, lightDoor.eulerAngles.y);
        }
        Assert.Equal(90f, least, 1);

        // Turning from -30° back to 0° points the beam between the targets.
        Turn(KeyCode.D, 30); // the beam leaves target 1
        Assert.Equal(Color.gray, Shown(targets[1]));
        Assert.Equal(Color.yellow, Shown(targets[0]));
        // The door stays open even though target 1 is no longer lit.
        Assert.Equal(90f, lightDoor.eulerAngles.y, 1);
    }

    // ---- Job 6: DoorInteractor with PlayerInteractor ----

    // The player's camera at (0, 1.5, 0) looks at a door 2 m ahead.
    static DoorInteractor InteractorRoom()
    {
        DoorInteractor door = null;
        Host.Play(() =>
        {
            // The PlayerInteractor sits on the camera object itself, and no tagged player is made
            // here.
            var cam = new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            cam.transform.position = new Vector3(0f, 1.5f, 0f);
            cam.gameObject.AddComponent<PlayerInteractor>();
            var go = new GameObject("Door");
            go.transform.position = new Vector3(0f, 1.5f, 2f);
            // The door is 1 wide, 2 high and 0.1 deep, centred 2 m straight ahead at camera
            // height.
            go.transform.localScale = new Vector3(1f, 2f, 0.1f);
            go.AddComponent<BoxCollider>();
            door = go.AddComponent<DoorInteractor>();
        });
        return door;
    }

    [Fact]
    public void InteractorOpensAndClosesWithEUnlessBusyOrLocked()
    {
        var door = InteractorRoom();
        // GetPrompt is read straight away, before any frame.
        Assert.Equal("Press E to Open", door.GetPrompt());
        Tap(KeyCode.E);
        Host.Seconds(0.3f);
        // 0.3 s is enough for the full 90° turn.
        Assert.Equal(90f, Yaw(door), 1);
        Assert.Equal("Press E to Close", door.GetPrompt());
        Tap(KeyCode.E, KeyCode.E); // the second press comes while the door still turns: ignored
        Host.Seconds(0.3f);
        Assert.Equal(0f, Yaw(door), 1);
        Assert.Equal("Press E to Open", door.GetPrompt());

        // Setting locked changes the prompt, and the E press that follows leaves the door shut.
        door.locked = true;
        Assert.Equal("Locked", door.GetPrompt());
        Tap(KeyCode.E);
        Host.Seconds(0.3f);
        Assert.Equal(0f, Yaw(door), 1);
    }

    // ---- Job 7: DoorController alone ----

    static DoorController Door(DoorController.DoorMode mode, bool allowToggle, bool openOnStart = false)
    {
        DoorController door = null;
        Host.Play(() =>
        {
            door = new GameObject("Door").AddComponent<DoorController>();
            door.mode = mode;
            door.allowToggle = allowToggle;
            door.openOnStart = openOnStart;
        });
        // One step lets the door start, so openOnStart has taken effect when the test reads it.
        Host.Step();
        return door;
    }

    [Fact]
    public void DoorControllerOpensClosesAndTogglesByItsRules()
    {
        var door = Door(DoorController.DoorMode.SlideLocal, allowToggle: false, openOnStart: true);
        // openOnStart puts a SlideLocal door straight at its open pose, 2 units up, without
        // waiting.
        Assert.Equal(new Vector3(0f, 2f, 0f), door.transform.localPosition);

        door = Door(DoorController.DoorMode.RotateLocal, allowToggle: true);
        door.Open();
        Host.Seconds(0.5f);
        // At 0.5 s the yaw lies between 30 and 60, and after 1.1 s it has reached 90.
        Assert.InRange(Yaw(door), 30f, 60f); // eased on the way
        Host.Seconds(0.6f);
        Assert.Equal(90f, Yaw(door), 1);
        door.Close();
        Host.Seconds(1.1f);
        Assert.Equal(0f, Yaw(door), 1);

        door = Door(DoorController.DoorMode.SlideLocal, allowToggle: true);
        door.Toggle();
        Host.Seconds(1.1f);
        Assert.Equal(new Vector3(0f, 2f, 0f), door.transform.localPosition);
        door.Toggle();
        Host.Seconds(1.1f);
        Assert.Equal(Vector3.zero, door.transform.localPosition);

        // Without allowToggle, Close and Toggle do nothing, closed or open.
        door = Door(DoorController.DoorMode.RotateLocal, allowToggle: false);
        // Both calls come while the door is still closed.
        door.Close();
        door.Toggle();
        Host.Seconds(1.1f);
        Assert.Equal(0f, Yaw(door), 1);
        door.Open();
        Host.Seconds(1.1f);
        door.Close();
        door.Toggle();
        Host.Seconds(1.1f);
        Assert.Equal(90f, Yaw(door), 1);

        // Called again mid-swing, the door goes on from where it stands: Open keeps opening,
        // Toggle turns it back.
        foreach (bool toggle in new[] { false, true })
        {
            // Each pass calls again at 0.5 s: Open when toggling is off, Toggle when it is on.
            door = Door(DoorController.DoorMode.RotateLocal, allowToggle: toggle);
            door.Open();
            Host.Seconds(0.5f);
            float last = Yaw(door), jump = 0f;
            if (toggle) door.Toggle(); else door.Open();
            for (int i = 0; i < 66; i++)
            {
                Host.Step();
                // jump is the largest change between consecutive frames. Keeping it at 3° or less
                // shows the door did not snap to either end when called again.
                jump = Mathf.Max(jump, Mathf.Abs(Yaw(door) - last));
                last = Yaw(door);
            }
            Assert.InRange(jump, 0f, 3f);
            Assert.Equal(toggle ? 0f : 90f, Yaw(door), 1);
        }
    }

    // ---- Job 8: DoorCameraInteraction ----

    [Fact]
    public void DoorCameraSwapsViewsInTheZone()
    {
        Camera main = null, doorCam = null;
        GameObject handCursor = null;
        PlayerInteractor look = null;
        Host.Play(() =>
        {
            main = new GameObject("MainCamera") { tag = "MainCamera" }.AddComponent<Camera>();
            doorCam = new GameObject("DoorCamera").AddComponent<Camera>();
            handCursor = new GameObject("HandCursor");
            look = AddPlayer(new Vector3(0f, 1f, -6f));
            // The zone spans x and z from -1.5 to 1.5 and y from 0 to 2. The player starts at z =
            // -6, outside it.
            var interaction = Zone("DoorZone", Vector3.up, new Vector3(3f, 2f, 3f)).AddComponent<DoorCameraInteraction>();
            interaction.doorCamera = doorCam;
            interaction.handCursorRoot = handCursor;
            interaction.playerControlScripts = new MonoBehaviour[] { look };
        });

        // Checks the five things the view swap changes together.
        void AssertDoorView(bool on)
        {
            Assert.Equal(!on, main.enabled);
            Assert.Equal(on, doorCam.enabled);
            Assert.Equal(on, handCursor.activeSelf);
            Assert.Equal(!on, look.enabled);
            Assert.Equal(on ? CursorLockMode.None : CursorLockMode.Locked, Cursor.lockState);
        }

        Tap(KeyCode.E); // outside the zone: nothing
        AssertDoorView(false);
        WalkTo(Vector3.up);
        // Each pass enters the door view, leaves it one way and checks the normal view.
        // KeyCode.None marks the pass that leaves by walking out; it comes last because afterwards
        // the player is outside the zone.
        foreach (var exit in new[] { KeyCode.E, KeyCode.Escape, KeyCode.None })
        {
            Tap(KeyCode.E);
            AssertDoorView(true);
            if (exit == KeyCode.None) WalkTo(new Vector3(0f, 1f, -6f)); // leaving the zone
            else Tap(exit);
            AssertDoorView(false);
        }
    }

    // ---- Job 9: ControllerSwapZone ----

    [Fact]
    public void SwapZoneTogglesControllersAndLeavingRestoresTheDefault()
    {
        Camera playerCam = null, gameCam = null;
        PlayerInteractor playerController = null;
        HandRaycaster3D gameController = null;
        GameObject gameRoot = null;
        Host.Play(() =>
        {
            playerController = AddPlayer(new Vector3(0f, 1f, -6f));
            playerCam = new GameObject("PlayerCamera").AddComponent<Camera>();
            gameRoot = new GameObject("MiniGame");
            gameController = gameRoot.AddComponent<HandRaycaster3D>();
            gameCam = new GameObject("GameCamera").AddComponent<Camera>();
            // Same zone size as the door camera test, with the player starting outside it.
            var swap = Zone("SwapZone", Vector3.up, new Vector3(3f, 2f, 3f)).AddComponent<ControllerSwapZone>();
            swap.playerController = playerController;
            swap.gameController = gameController;
            swap.gameRoot = gameRoot;
            swap.playerCamera = playerCam;
            swap.gameCamera = gameCam;
        });

        // Checks the five switches the mode changes together.
        void AssertMode(bool game)
        {
            Assert.Equal(game, gameRoot.activeSelf);
            Assert.Equal(game, gameController.enabled);
            Assert.Equal(!game, playerController.enabled);
            Assert.Equal(!game, playerCam.gameObject.activeSelf);
            Assert.Equal(game, gameCam.gameObject.activeSelf);
        }

        Tap(KeyCode.E); // outside the zone: nothing
        AssertMode(game: false);
        WalkTo(Vector3.up);
        // Each E inside the zone flips the mode: game, then player, then game.
        foreach (bool game in new[] { true, false, true })
        {
            Tap(KeyCode.E);
            AssertMode(game);
        }
        // Walking out while in game mode restores player mode.
        WalkTo(new Vector3(0f, 1f, -6f));
        AssertMode(game: false);
    }
}
