// The start: does the engine's part and no more. It adds Game1 to a GameObject as the engine's scene
// does, runs the player loop (Start once, then Update, on every live MonoBehaviour; 1/60 s a frame),
// applies the keyboard and a virtual SDL game controller from a script, and prints the top state and,
// on `look`, the screen as text (nothing is drawn).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SDL2;
using UnityEngine;

public static class Host
{
    /// <summary>
    /// Each Frames step sets Time.deltaTime to this and moves Time.realtimeSinceStartup on by it,
    /// so code that reads real time, such as SystemTimer, sees the same 1/60 s step.
    /// </summary>
    const float FRAME = 1f / 60f;
    /// <summary>
    /// NonPublic is included so that private Start and Update methods are found too.
    /// </summary>
    const BindingFlags ANY = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    static Game1 game;
    /// <summary>
    /// Starting at NONE means the first frame whose TopState differs prints a state line.
    /// </summary>
    static Game1.StateType shown = Game1.StateType.NONE;
    /// <summary>
    /// Zero until the first pad command creates the virtual controller.
    /// </summary>
    static IntPtr pad = IntPtr.Zero;

    public static int Main(string[] args)
    {
        // Reads the script file named by the first argument, else standard input.
        TextReader script = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        game = new GameObject("Game1").AddComponent<Game1>();
        string line;
        while (!Application.isQuitting && (line = script.ReadLine()) != null)
        {
            // A null separator splits on any whitespace, and RemoveEmptyEntries drops the gaps
            // between repeated spaces.
            string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#")) continue;
            switch (w[0])
            {
                case "wait": Frames(int.Parse(w[1])); break;
                // One frame with the keys held, then one with none, so the game sees both the
                // press and the release.
                case "press": Frames(1, Keys(w, 1)); Frames(1); break;
                // The keys are not released here; the next command's first frame is the one that
                // lets them go.
                case "hold": Frames(int.Parse(w[1]), Keys(w, 2)); break;
                case "look": Look(); break;
                case "pad": Pad(w); break;
                default: Console.Error.WriteLine("unknown command: " + line); break;
            }
        }
        if (Application.isQuitting) Console.WriteLine("quit");
        return 0;
    }

    static KeyCode[] Keys(string[] w, int from)
    {
        KeyCode[] keys = new KeyCode[w.Length - from];
        // Names match KeyCode case-insensitively, so "leftarrow" gives KeyCode.LeftArrow.
        for (int i = from; i < w.Length; i++) keys[i - from] = (KeyCode)Enum.Parse(typeof(KeyCode), w[i], true);
        return keys;
    }

    static void Frames(int n, params KeyCode[] held)
    {
        for (int i = 0; i < n && !Application.isQuitting; i++)
        {
            Time.deltaTime = FRAME;
            Time.realtimeSinceStartup += FRAME;
            // Keys are set before any behaviour runs, so every Update in this frame reads the same
            // held set.
            Input.SetFrameKeys(held);
            foreach (MonoBehaviour mb in MonoBehaviour.GetLive())
            {
                // Start runs once, just before that behaviour's first Update, in the same frame.
                if (!mb.Started)
                {
                    mb.Started = true;
                    Call(mb, "Start");
                }
                Call(mb, "Update");
            }
            AudioSource.AdvanceAll(FRAME);
            // A line is printed only on a change, so each transition prints once.
            if (game.TopState != shown)
            {
                shown = game.TopState;
                Console.WriteLine("state " + shown);
            }
        }
    }

    static void Call(MonoBehaviour mb, string name)
    {
        // Only a method with exactly this name and no parameters is called; a behaviour without
        // one is skipped.
        MethodInfo m = mb.GetType().GetMethod(name, ANY, null, Type.EmptyTypes, null);
        if (m == null) return;
        try
        {
            m.Invoke(mb, null);
        }
        catch (TargetInvocationException e)
        {
            // An exception thrown inside Start or Update is printed, and the loop goes on with the
            // next behaviour.
            Console.Error.WriteLine(e.InnerException);
        }
    }

    // pad press BUTTON | pad hold N BUTTON | pad stick X Y N [S] (stick S, 0 left or 1 right, at -1..1, y up)
    static void Pad(string[] w)
    {
        if (pad == IntPtr.Zero)
        {
            // Reading Instance first runs SDLManager's constructor, which sets the library
            // resolver and calls SDL_Init before the virtual device is attached.
            SDLManager manager = SDLManager.Instance;
            // A virtual game controller with 6 axes, 15 buttons and no hats.
            int device = SDL.SDL_JoystickAttachVirtual((int)SDL.SDL_JoystickType.SDL_JOYSTICK_TYPE_GAMECONTROLLER, 6, 15, 0);
            pad = SDL.SDL_JoystickOpen(device);
        }
        if (w[1] == "stick")
        {
            // Stick 0 drives axes 0 and 1, stick 1 drives axes 2 and 3; "pad stick 0.5 1 10 1"
            // sets axis 2 to 16383 and axis 3 to -32767 for 10 frames.
            int axis = w.Length > 5 ? int.Parse(w[5]) * 2 : 0;
            SDL.SDL_JoystickSetVirtualAxis(pad, axis, (short)(float.Parse(w[2]) * 32767));
            // Negated because the script's y points up.
            SDL.SDL_JoystickSetVirtualAxis(pad, axis + 1, (short)(-float.Parse(w[3]) * 32767));
            Frames(int.Parse(w[4]));
            // Both axes return to centre with no extra frame afterwards.
            SDL.SDL_JoystickSetVirtualAxis(pad, axis, 0);
            SDL.SDL_JoystickSetVirtualAxis(pad, axis + 1, 0);
            return;
        }
        // The last word is the button name, so it works for both "press" and "hold N".
        int button = (int)Enum.Parse(typeof(SdlGamepad.ButtonIndex), w[w.Length - 1], true);
        SDL.SDL_JoystickSetVirtualButton(pad, button, 1);
        Frames(w[1] == "hold" ? int.Parse(w[2]) : 1);
        SDL.SDL_JoystickSetVirtualButton(pad, button, 0);
        // One frame after the release lets the game see the button go up.
        Frames(1);
    }

    static void Look()
    {
        Console.WriteLine("look");
        foreach (FStage stage in Futile.GetStages()) Look(stage, 1);
        foreach (AudioSource source in AudioSource.GetPlaying()) Console.WriteLine("  sound " + source.clip.name);
    }

    static void Look(FNode node, int depth)
    {
        // A hidden or fully transparent node is skipped together with all its children.
        if (!node.isVisible || node.alpha <= 0f) return;
        string indent = new string(' ', depth * 2);
        string at = " " + Mathf.RoundToInt(node.x) + "," + Mathf.RoundToInt(node.y);
        if (node is FLabel) Console.WriteLine(indent + "label \"" + ((FLabel)node).text + "\"" + at);
        else if (node is FSprite) Console.WriteLine(indent + "sprite " + ((FSprite)node).element.name + at);
        FContainer container = node as FContainer;
        // A container gets its own line only when it has children, printed after any label or
        // sprite line for that node.
        if (container == null || container.GetChildCount() == 0) return;
        Console.WriteLine(indent + node.GetType().Name + at);
        for (int i = 0; i < container.GetChildCount(); i++) Look(container.GetChildAt(i), depth + 1);
    }
}
