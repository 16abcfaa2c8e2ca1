// Jobs 1 and 2: the password door and the keypad door, played as a scene would run them.
using TMPro;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class DoorLockTests
{
    /// <summary>
    /// Presses each key and steps the host once after it, so the lock reads the keys one at a time
    /// and in the given order.
    /// </summary>
    static void Tap(params KeyCode[] keys)
    {
        foreach (var k in keys)
        {
            Host.Press(k);
            Host.Step();
        }
    }

    // ---- Job 1: DoorPasswordLock ----

    static (TextMeshProUGUI display, Transform door) PasswordDoor(int maxLength = 6)
    {
        // Builds a door whose 3 by 2 by 3 trigger zone is centred on the origin, then walks a
        // tagged player into it. The returned Transform is the DoorMesh child, so tests read the
        // door's swing from the mesh, not from the object that holds the lock.
        TextMeshProUGUI display = null;
        Transform mesh = null;
        Host.Play(() =>
        {
            var door = new GameObject("Door");
            var zone = door.AddComponent<BoxCollider>();
            zone.isTrigger = true;
            zone.size = new Vector3(3f, 2f, 3f);
            mesh = new GameObject("DoorMesh").transform;
            mesh.SetParent(door.transform);
            display = new GameObject("Display").AddComponent<TextMeshProUGUI>();
            var doorLock = door.AddComponent<DoorPasswordLock>();
            // Host.Set fills the lock's fields by name, so these strings must follow any rename in
            // DoorPasswordLock.
            Host.Set(doorLock, "doorMesh", mesh);
            Host.Set(doorLock, "codeDisplay", display);
            Host.Set(doorLock, "maxLength", maxLength);

            var player = new GameObject("Player") { tag = "Player" };
            // At z = -5 the player starts outside the zone, which reaches only from z = -1.5 to
            // 1.5.
            player.transform.position = new Vector3(0f, 1f, -5f);
            player.AddComponent<CharacterController>();
        });
        var controller = Object.FindFirstObjectByType<CharacterController>();
        // Thirty moves of 5/30 m carry the controller exactly 5 m, from z = -5 to the door's
        // centre at z = 0, with one frame per move.
        for (int i = 0; i < 30; i++)
        {
            controller.Move(Vector3.forward * (5f / 30f));
            Host.Step();
        }
        return (display, mesh);
    }

    [Fact]
    public void RightPasswordOpensTheDoor()
    {
        var (display, door) = PasswordDoor();
        Assert.Equal("PRESS E", display.text);

        Tap(KeyCode.E);
        Assert.Equal("____", display.text);
        // No code is set by PasswordDoor, so 1-2-3-4 is the code the lock holds by default.
        Tap(KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4);
        Assert.Equal("****", display.text);
        Tap(KeyCode.Return);
        Assert.Equal("OK", display.text);

        Host.Seconds(1f);
        Assert.Equal("OPEN", display.text);
        // The last argument rounds both values to one decimal place before they are compared.
        Assert.Equal(90f, door.eulerAngles.y, 1);
    }

    [Fact]
    public void PasswordEntryMasksEditsLimitsAndRejects()
    {
        var (display, door) = PasswordDoor(maxLength: 4);
        // Keypad2 enters a digit just as Alpha2 does, so the three keys give three masked digits.
        Tap(KeyCode.E, KeyCode.Alpha1, KeyCode.Keypad2, KeyCode.Alpha9);
        Assert.Equal("***", display.text);
        Tap(KeyCode.Backspace);
        Assert.Equal("**", display.text);
        // After 1-2 the entry reaches 1-2-3-4 at the 4-digit limit, and the 5 is dropped.
        Tap(KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5);
        Assert.Equal("****", display.text);

        // The fifth digit was ignored, so two Backspaces and 9 9 make the wrong code 1299.
        Tap(KeyCode.Backspace, KeyCode.Backspace, KeyCode.Alpha9, KeyCode.Alpha9, KeyCode.Return);
        Assert.Equal("WRONG", display.text);
        // The rejection shows for about a second, then clears back to an empty entry while the
        // door stays shut.
        Host.Seconds(1.1f);
        Assert.Equal("____", display.text);
        Assert.Equal(0f, door.eulerAngles.y, 1);

        // With maxLength 4 the typed 1-2-3-4-5 stores only 1234, which is the right code, so the
        // extra digit neither blocks nor spoils the entry.
        Tap(KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Return);
        Host.Seconds(1f);
        Assert.Equal("OPEN", display.text);
    }

    // ---- Job 2: DoorKeypadLock with KeypadButton ----

    static Camera cam;
    /// <summary>
    /// Keypad sets these shared fields on each call, and the tests and MouseOver read them
    /// afterwards.
    /// </summary>
    static DoorKeypadLock keypad;
    static TextMeshProUGUI keypadDisplay;

    // A keypad on the plane z = 0 facing a camera at z = -2: buttons 0-9 in a row, then Clear, Enter.
    static KeypadButton[] Keypad(bool lockAfterOpen)
    {
        var buttons = new KeypadButton[12];
        Host.Play(() =>
        {
            cam = new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            cam.transform.position = new Vector3(0f, 0f, -2f);
            var door = new GameObject("KeypadDoor");
            keypadDisplay = new GameObject("Display").AddComponent<TextMeshProUGUI>();
            keypad = door.AddComponent<DoorKeypadLock>();
            Host.Set(keypad, "displayText", keypadDisplay);
            // The code 2580 fills maxLength 4 exactly.
            Host.Set(keypad, "correctCode", "2580");
            Host.Set(keypad, "maxLength", 4);
            Host.Set(keypad, "lockAfterOpen", lockAfterOpen);
            for (int i = 0; i < 12; i++)
            {
                var go = new GameObject("Button" + i);
                // Centres step 0.1 apart, from x = -0.55 for button 0 to 0.55 for button 11. At
                // 0.08 wide each button leaves a 0.02 gap to the next, so a ray through a centre
                // hits one button only.
                go.transform.position = new Vector3(-0.55f + i * 0.1f, 0f, 0f);
                go.transform.localScale = new Vector3(0.08f, 0.08f, 0.02f);
                go.AddComponent<BoxCollider>();
                var b = go.AddComponent<KeypadButton>();
                b.keypadLock = keypad;
                // Indices 0 to 9 are digits matching their index, 10 is Clear and 11 is Enter. The
                // tests press buttons by these indices.
                b.buttonType = i < 10 ? KeypadButtonType.Digit : i == 10 ? KeypadButtonType.Clear : KeypadButtonType.Enter;
                b.digit = i.ToString();
                buttons[i] = b;
            }
        });
        return buttons;
    }

    // The screen point that the camera (looking along +Z from its position) sees at a world point.
    static void MouseOver(Transform target)
    {
        // Projects through an unrotated camera: offsets are divided by depth and by tan(30°), and
        // x also by the aspect, because Unity's fieldOfView is vertical. Example on a 16:9 screen,
        // button 5 at x = -0.05 and depth 2: -0.025 / 0.577 / 1.778 / 2 ≈ -0.0122, so the mouse
        // goes to 0.488 of the width and the middle of the height.
        Vector3 p = target.position - cam.transform.position;
        float half = Mathf.Sqrt(1f / 3f); // tan(30°) for the 60° field of view
        float aspect = (float)Screen.width / Screen.height;
        Host.MouseTo((0.5f + p.x / p.z / half / aspect / 2f) * Screen.width, (0.5f + p.y / p.z / half / 2f) * Screen.height);
    }

    static void Click(KeypadButton b)
    {
        MouseOver(b.transform);
        Host.Press(KeyCode.Mouse0);
        // Two frames let the press happen and the keypad respond before the caller checks the
        // display.
        Host.Frames(2);
    }

    [Fact]
    public void KeypadOpensThroughTheMouseHand()
    {
        var buttons = Keypad(lockAfterOpen: true);
        var hand = new GameObject("Hand");
        // HandRaycaster3D1 gets the test camera and a bare hand object. The step lets it start
        // before the mouse moves.
        var raycaster = new GameObject("HandRaycaster").AddComponent<HandRaycaster3D1>();
        raycaster.cam = cam;
        raycaster.handVisual = hand.transform;
        Host.Step();

        MouseOver(buttons[5].transform);
        Host.Step();
        // Hover scales a button by 1.1, so 0.08 becomes 0.088. Moving on to button 6 puts button 5
        // back at 0.08.
        Assert.Equal(0.088f, buttons[5].transform.localScale.x, 3);
        MouseOver(buttons[6].transform);
        Host.Step();
        Assert.Equal(0.08f, buttons[5].transform.localScale.x, 3);

        // Buttons 2, 5, 8 and 0 enter 2580, and button 11 is Enter.
        foreach (int i in new[] { 2, 5, 8, 0 }) Click(buttons[i]);
        Assert.Equal("****", keypadDisplay.text);
        Click(buttons[11]);
        Assert.Equal("OK", keypadDisplay.text);
        Host.Seconds(1.2f);
        Assert.Equal("OPEN", keypadDisplay.text);
        // No door mesh is set for this keypad, so the yaw is read from the lock's own object.
        Assert.Equal(90f, keypad.transform.eulerAngles.y, 1);

        // Locked after opening: presses change nothing.
        Click(buttons[1]);
        // Once the door has opened with lockAfterOpen set, neither a digit nor Clear changes the
        // display.
        Click(buttons[10]);
        Assert.Equal("OPEN", keypadDisplay.text);
    }

    [Fact]
    public void KeypadThroughTheCentreRayRejectsClearsAndLimits()
    {
        var buttons = Keypad(lockAfterOpen: false);
        // PlayerRayInteractor uses the keypad's camera, and PressWithE aims it by moving that
        // camera.
        var interactor = new GameObject("Player").AddComponent<PlayerRayInteractor>();
        interactor.cam = cam;
        Host.Step();

        void PressWithE(KeypadButton b)
        {
            // Moving the camera sideways to the button's x puts that button straight ahead of it,
            // 2 m away, so the E press lands on it without any turning.
            cam.transform.position = new Vector3(b.transform.position.x, 0f, -2f);
            Tap(KeyCode.E);
            Host.Step();
        }

        // Digits 1 to 5 store 1234, because the 5 is dropped at the 4-digit limit.
        foreach (int i in new[] { 1, 2, 3, 4, 5 }) PressWithE(buttons[i]);
        Assert.Equal("****", keypadDisplay.text); // maxLength 4
        PressWithE(buttons[10]);
        Assert.Equal("____", keypadDisplay.text);
        PressWithE(buttons[9]);
        // Enter checks even a one-digit entry: 9 is not 2580, so the display shows WRONG.
        PressWithE(buttons[11]);
        Assert.Equal("WRONG", keypadDisplay.text);
        Host.Seconds(0.8f);
        Assert.Equal("____", keypadDisplay.text);

        foreach (int i in new[] { 2, 5, 8, 0, 11 }) PressWithE(buttons[i]);
        Host.Seconds(1.2f);
        Assert.Equal("OPEN", keypadDisplay.text);
        // Without lockAfterOpen the keypad still takes input after the door opened.
        PressWithE(buttons[10]);
        PressWithE(buttons[7]);
        Assert.Equal("*", keypadDisplay.text);
    }
}
