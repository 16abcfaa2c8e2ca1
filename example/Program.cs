// The start: plays Unity's part for the password-door scene. A door with DoorPasswordLock, its
// trigger collider and a TextMeshProUGUI display; a player tagged Player walks into the trigger.
// Each line read from standard input is a list of keys (E, digits, Backspace, Return) pressed one
// per frame; then about 1.5 s of frames run. Every change of the display is printed, then the
// door's Y angle.
using System;
using TMPro;
using UnityEngine;
using UnityStandIn;

static class Program
{
    static void Main()
    {
        Transform doorMesh = null;
        TextMeshProUGUI display = null;
        CharacterController player = null;

        Host.Play(() =>
        {
            var door = new GameObject("Door");
            var zone = door.AddComponent<BoxCollider>();
            zone.isTrigger = true;
            zone.size = new Vector3(3f, 2f, 3f);
            doorMesh = new GameObject("DoorMesh").transform;
            doorMesh.SetParent(door.transform);
            display = new GameObject("CodeDisplay").AddComponent<TextMeshProUGUI>();
            var doorLock = door.AddComponent<DoorPasswordLock>();
            Host.Set(doorLock, "doorMesh", doorMesh);
            Host.Set(doorLock, "codeDisplay", display);

            var playerObject = new GameObject("Player") { tag = "Player" };
            playerObject.transform.position = new Vector3(0f, 1f, -6f);
            player = playerObject.AddComponent<CharacterController>();
        });

        string shown = display.text;
        void Frame()
        {
            Host.Step();
            if (display.text == shown) return;
            shown = display.text;
            Console.WriteLine($"display: {(shown.Length == 0 ? "(empty)" : shown)}");
        }

        // The player walks 5 m into the trigger over one second.
        for (int i = 0; i < 60; i++)
        {
            player.Move(Vector3.forward * (5f / 60f));
            Frame();
        }

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            foreach (var word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                if (!Enum.TryParse(Key(word), true, out KeyCode key))
                {
                    Console.WriteLine($"unknown key: {word}");
                    continue;
                }
                Host.Press(key);
                Frame();
            }
            for (int i = 0; i < 90; i++) Frame();
            Console.WriteLine($"door angle: {Math.Round(doorMesh.eulerAngles.y) % 360}");
        }
    }

    static string Key(string word)
        => word.Length == 1 && char.IsDigit(word[0]) ? "Alpha" + word : word.Equals("Enter", StringComparison.OrdinalIgnoreCase) ? "Return" : word;
}
