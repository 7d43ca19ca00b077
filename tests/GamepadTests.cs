using System;
using SDL2;
using Xunit;

// The pad list and SDLManager are per process, so every use of SDL stays in this one test.
public class GamepadTests
{
    [Fact]
    public void PadEdgesAndStickDirectionsArePressesForOneFrame()
    {
        // Instance comes first: it makes the native library loadable for the SDL calls below.
        SDLManager sdl = SDLManager.Instance;
        int device = SDL.SDL_JoystickAttachVirtual((int)SDL.SDL_JoystickType.SDL_JOYSTICK_TYPE_GAMECONTROLLER, 6, 15, 0);
        IntPtr joystick = SDL.SDL_JoystickOpen(device);
        try
        {
            ControlManager control = new ControlManager();
            control.Update();

            SDL.SDL_JoystickSetVirtualButton(joystick, (int)SdlGamepad.ButtonIndex.A, 1);
            control.Update();
            Assert.True(control.KeyDown("Shoot", 0));
            Assert.False(control.KeyUp("Shoot", 0));
            control.Update();
            Assert.False(control.KeyDown("Shoot", 0));
            Assert.True(control.KeyHeld("Shoot", 0));

            SDL.SDL_JoystickSetVirtualButton(joystick, (int)SdlGamepad.ButtonIndex.A, 0);
            control.Update();
            Assert.True(control.KeyUp("Shoot", 0));
            Assert.False(control.KeyHeld("Shoot", 0));

            // Left stick: axis 0 is x, axis 1 is y with SDL's down positive.
            SDL.SDL_JoystickSetVirtualAxis(joystick, 0, short.MaxValue);
            control.Update();
            Assert.True(control.KeyDown("Right", 0));
            Assert.False(control.KeyDown("Left", 0));
            control.Update();
            Assert.False(control.KeyDown("Right", 0));

            SDL.SDL_JoystickSetVirtualAxis(joystick, 0, 0);
            SDL.SDL_JoystickSetVirtualAxis(joystick, 1, short.MinValue);
            control.Update();
            Assert.True(control.KeyUp("Right", 0));
            Assert.True(control.KeyDown("Up", 0));
            Assert.False(control.KeyDown("Down", 0));

            // The pad given to player 2, then to player 3, holds and steers player 3.
            control.ReassignController(0, 1);
            control.ReassignController(0, 2);
            SDL.SDL_JoystickSetVirtualAxis(joystick, 1, 0);
            SDL.SDL_JoystickSetVirtualAxis(joystick, 0, short.MaxValue / 2);
            SDL.SDL_JoystickSetVirtualButton(joystick, (int)SdlGamepad.ButtonIndex.A, 1);
            control.Update();
            Assert.True(control.KeyHeld("Shoot", 2));
            Assert.InRange(control.XAxis(2), 0.4f, 0.6f);

            // The pad's own bindings go with it: Shoot on Y is pressed, held and released for player 3.
            control.SetNewButton("Shoot", 0, SdlGamepad.ButtonIndex.Y);
            SDL.SDL_JoystickSetVirtualButton(joystick, (int)SdlGamepad.ButtonIndex.A, 0);
            SDL.SDL_JoystickSetVirtualButton(joystick, (int)SdlGamepad.ButtonIndex.Y, 1);
            control.Update();
            Assert.True(control.KeyDown("Shoot", 2));
            Assert.True(control.KeyHeld("Shoot", 2));
            SDL.SDL_JoystickSetVirtualButton(joystick, (int)SdlGamepad.ButtonIndex.Y, 0);
            control.Update();
            Assert.True(control.KeyUp("Shoot", 2));

            // A full diagonal is scaled to length 1, so it holds both directions.
            SDL.SDL_JoystickSetVirtualAxis(joystick, 0, short.MaxValue);
            SDL.SDL_JoystickSetVirtualAxis(joystick, 1, short.MinValue);
            control.Update();
            Assert.True(control.KeyHeld("Right", 2));
            Assert.True(control.KeyHeld("Up", 2));
        }
        finally
        {
            SDL.SDL_JoystickClose(joystick);
            SDL.SDL_JoystickDetachVirtual(device);
            sdl.Update();
        }
    }
}
