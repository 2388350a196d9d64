// The example program: it does what the Unity player does for a real player. It builds the scenes
// "Menu" and "Play" as they stand in the editor, runs about 60 frames a second, and reads commands
// from standard input: type TEXT, click BUTTON, hold KEY FRAMES, press KEY, wait FRAMES, look, quit.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using App.Controller;
using App.Global;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;

// Console input is read on a background thread so the frame loop never waits on it. CompleteAdding
// at the end of input lets the loop below end once the counted frames run out.
var commands = new BlockingCollection<string>();
new Thread(() =>
{
    for (string line; (line = Console.ReadLine()) != null;)
    {
        commands.Add(line);
    }
    commands.CompleteAdding();
}) { IsBackground = true }.Start();

Scenes.Register();
Host.Start("Menu");
Stopwatch clock = Stopwatch.StartNew();
double last = 0;
int frames = 0;
// A frame runs on every pass, even when no command is waiting, because TryTake does not block. The
// loop ends only when no counted frames remain and the input is finished and drained, or when Run
// answers false.
while (frames > 0 || !commands.IsCompleted)
{
    if (frames == 0)
    {
        // Keys are released only once the frames counted by hold have run out. For example, "hold
        // W 30" keeps W down for 31 frames: the frame of the command itself and then 30 counted
        // frames.
        Host.Held.Clear();
        if (commands.TryTake(out string line) && !Run(line))
        {
            break;
        }
    }
    else
    {
        frames--;
    }
    // The loop sleeps until 1/60 s after the previous frame. Math.Max stops a late frame from
    // giving a negative sleep, so there is no catch-up, and deltaTime gets the real elapsed time.
    Thread.Sleep(TimeSpan.FromSeconds(Math.Max(0, last + 1 / 60.0 - clock.Elapsed.TotalSeconds)));
    double now = clock.Elapsed.TotalSeconds;
    Host.Frame((float)(now - last));
    last = now;
}
Host.Quit();

bool Run(string line)
{
    // Runs of spaces are dropped. An empty line leaves words empty, so words[0] throws
    // IndexOutOfRangeException and the usage text is printed.
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    try
    {
        switch (words[0])
        {
            case "type":
                // The words are joined again with single spaces, so repeated spaces in the text
                // collapse. Each character is appended to the first input field found.
                foreach (char c in string.Join(' ', words[1..]))
                {
                    UnityEngine.Object.FindFirstObjectByType<TMP_InputField>().text += c;
                }
                return true;
            case "click":
                GameObject.Find(words[1]).GetComponent<Button>().onClick.Invoke();
                return true;
            case "hold":
                // Key names are matched without regard to case, and an unknown name throws
                // ArgumentException. If the frame count is missing, the key is already in Held, so
                // it stays down for this one frame before the usage text is printed.
                Host.Held.Add(Enum.Parse<KeyCode>(words[1], true));
                frames = int.Parse(words[2]);
                return true;
            case "press":
                Host.Press(Enum.Parse<KeyCode>(words[1], true));
                return true;
            case "wait":
                frames = int.Parse(words[1]);
                return true;
            case "look":
                foreach (GameObject o in Host.Objects)
                {
                    // A TMP_Text's text is preferred, and an input field's text is used only when
                    // the object has no TMP_Text.
                    string text = o.GetComponent<TMP_Text>()?.text ?? o.GetComponent<TMP_InputField>()?.text;
                    Console.WriteLine($"  {o.name} {o.transform.position}{(text == null ? "" : $" \"{text}\"")}");
                }
                return true;
            case "quit":
                return false;
        }
    }
    catch (Exception e) when (e is IndexOutOfRangeException or ArgumentException or FormatException or NullReferenceException)
    {
    }
    // Unknown commands and commands that threw one of the caught exceptions end up here. They
    // answer true, so the session goes on.
    Console.WriteLine("type TEXT | click Create|Join | hold KEY FRAMES | press KEY | wait FRAMES | look | quit");
    return true;
}

/// <summary>
/// The two scenes with their objects as they stand in the editor.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        // Each entry builds a scene's objects when Host loads that scene by name.
        Host.Scenes["Menu"] = () =>
        {
            new GameObject("Initialization").AddComponent<Initialization>();
            Menu menu = new GameObject("Menu").AddComponent<Menu>();
            menu.tokenInput = new GameObject("TokenInput").AddComponent<TMP_InputField>();
            menu.createButton = new GameObject("Create").AddComponent<Button>();
            menu.joinButton = new GameObject("Join").AddComponent<Button>();
        };
        Host.Scenes["Play"] = () =>
        {
            new GameObject("Room").AddComponent<Room>();
            new GameObject("Token").AddComponent<TMP_Text>();
            new GameObject("Life").AddComponent<TMP_Text>();
            new GameObject("Camera").AddComponent<CinemachineCamera>();
        };
    }
}
