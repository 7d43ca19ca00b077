using System;
using System.Reflection;
using System.Runtime.InteropServices;
using SDL2;

/// <summary>
/// Starts SDL's game-controller support and keeps up to four SdlGamepads in the pad list, opening
/// controllers as they connect and closing them as they leave.
/// </summary>
public class SDLManager
{
    public static SDLManager Instance
    {
        get
        {
            if (SDLManager.sInstance == null)
            {
                SDLManager.sInstance = new SDLManager();
            }
            return SDLManager.sInstance;
        }
    }

    private SDLManager()
    {
        // The binding asks for "SDL2", which the system ships as libSDL2-2.0.so.0. The resolver must be
        // in place before the first SDL call.
        NativeLibrary.SetDllImportResolver(typeof(SDL).Assembly, SDLManager.resolveLibrary);
        SDL.SDL_Init(SDL.SDL_INIT_GAMECONTROLLER | SDL.SDL_INIT_JOYSTICK);
        Gamepad.Init(kMaxGamepads);
    }

    private static IntPtr resolveLibrary(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
    {
        if (libraryName == "SDL2")
        {
            return NativeLibrary.Load("libSDL2-2.0.so.0");
        }
        return IntPtr.Zero;
    }

    /// <summary>
    /// Opens every connected controller that has no pad yet. Calling it again opens only new ones.
    /// </summary>
    public void PollForConnectedGamepads()
    {
        for (int i = 0; i < SDL.SDL_NumJoysticks(); i++)
        {
            this.openGamepad(i);
        }
    }

    /// <summary>
    /// Pumps SDL's events, so buttons and sticks read this frame's state, then updates every pad. Pad
    /// button events are raised here.
    /// </summary>
    public void Update()
    {
        SDL.SDL_Event e;
        while (SDL.SDL_PollEvent(out e) != 0)
        {
            if (e.type == SDL.SDL_EventType.SDL_CONTROLLERDEVICEADDED)
            {
                // For an added controller, which is the device index.
                this.openGamepad(e.cdevice.which);
            }
            else if (e.type == SDL.SDL_EventType.SDL_CONTROLLERDEVICEREMOVED)
            {
                // For a removed controller, which is the instance id.
                SdlGamepad gamepad = this.findGamepad(e.cdevice.which);
                if (gamepad != null)
                {
                    gamepad.Close();
                }
            }
        }
        Gamepad.UpdateAll();
    }

    /// <summary>
    /// The controller goes into the first free slot. It is skipped when it is no game controller,
    /// already has a pad, or all slots are taken.
    /// </summary>
    private void openGamepad(int deviceIndex)
    {
        if (SDL.SDL_IsGameController(deviceIndex) != SDL.SDL_bool.SDL_TRUE)
        {
            return;
        }
        if (this.findGamepad(SDL.SDL_JoystickGetDeviceInstanceID(deviceIndex)) != null)
        {
            return;
        }
        for (int i = 0; i < kMaxGamepads; i++)
        {
            if (Gamepad.GetGamepadAt(i) == null)
            {
                new SdlGamepad(i, deviceIndex);
                return;
            }
        }
    }

    private SdlGamepad findGamepad(int instanceID)
    {
        for (int i = 0; i < kMaxGamepads; i++)
        {
            SdlGamepad gamepad = Gamepad.GetGamepadAt(i) as SdlGamepad;
            if (gamepad != null && gamepad.instanceID == instanceID)
            {
                return gamepad;
            }
        }
        return null;
    }

    private const int kMaxGamepads = 4;

    private static SDLManager sInstance = null;
}
