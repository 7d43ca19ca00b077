using System;
using SDL2;
using UnityEngine;

/// <summary>
/// One SDL game controller in slot index of the pad list. Buttons are numbered as SDL numbers a game
/// controller's buttons; joystick 0 is the left stick and joystick 1 the right, with y up.
/// </summary>
public class SdlGamepad : Gamepad
{
    public enum ButtonIndex
    {
        A = 0,
        B = 1,
        X = 2,
        Y = 3,
        Back = 4,
        Guide = 5,
        Start = 6,
        LeftStick = 7,
        RightStick = 8,
        LeftShoulder = 9,
        RightShoulder = 10,
        Up = 11,
        Down = 12,
        Left = 13,
        Right = 14,
        Count = 15
    }

    /// <summary>
    /// SDL's id for the controller while it stays connected. Removal events name it.
    /// </summary>
    public int instanceID { get; private set; }

    /// <summary>
    /// Opens the controller at SDL's device index and puts this pad in the list at index.
    /// </summary>
    public SdlGamepad(int index, int deviceIndex) : base(index)
    {
        this.mController = SDL.SDL_GameControllerOpen(deviceIndex);
        this.instanceID = SDL.SDL_JoystickInstanceID(SDL.SDL_GameControllerGetJoystick(this.mController));
        this.initButtons((int)SdlGamepad.ButtonIndex.Count);
        this.initJoysticks(2);
        Gamepad.sGamepadList[index] = this;
        this.onConnect();
    }

    /// <summary>
    /// Closes the controller and frees its slot in the list.
    /// </summary>
    public void Close()
    {
        SDL.SDL_GameControllerClose(this.mController);
        Gamepad.sGamepadList[this.index] = null;
        this.onDisconnect();
    }

    protected override void Update()
    {
        for (int i = 0; i < (int)SdlGamepad.ButtonIndex.Count; i++)
        {
            byte pressed = SDL.SDL_GameControllerGetButton(this.mController, (SDL.SDL_GameControllerButton)i);
            this.setButtonState(i, (pressed != 0) ? byte.MaxValue : (byte)0);
        }
        this.setJoystickPosition(0, this.getAxis(SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_LEFTX), -this.getAxis(SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_LEFTY));
        this.setJoystickPosition(1, this.getAxis(SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_RIGHTX), -this.getAxis(SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_RIGHTY));
    }

    /// <summary>
    /// SDL's axes run from -32768 to 32767 with y down. For example, -32768 gives -1.
    /// </summary>
    private float getAxis(SDL.SDL_GameControllerAxis axis)
    {
        return Mathf.Max(-1f, SDL.SDL_GameControllerGetAxis(this.mController, axis) / 32767f);
    }

    private IntPtr mController;
}
