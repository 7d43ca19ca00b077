/*
 * Abstract base for gamepad devices, with a static table of pads created once by Init and polled
 * by UpdateAll. A subclass sizes its joysticks, buttons and motors with the init methods, then in
 * its Update feeds raw values through setJoystickPosition and setButtonState. Stick input passes
 * through a per-axis deadzone, a clamp to unit length and an optional ramp table; with emulation
 * enabled, a stick pushed past half length toward up, down, left or right presses the button
 * mapped to that direction. Each button keeps a bit mask of sources holding it down, and the
 * static OnButtonDown and OnButtonUp events fire only when that mask turns nonzero or back to
 * zero.
 */
using UnityEngine;

public abstract class Gamepad
{
    public int index
    {
        get
        {
            return this.mIndex;
        }
    }

    public int numJoysticks
    {
        get
        {
            return (this.mJoystickList == null) ? 0 : this.mJoystickList.Length;
        }
    }

    public int numButtons
    {
        get
        {
            return (this.mButtonList == null) ? 0 : this.mButtonList.Length;
        }
    }

    public int numMotors
    {
        get
        {
            return (this.mMotorList == null) ? 0 : this.mMotorList.Length;
        }
    }

    /// <summary>
    /// Maps |val| onto the ramp table by linear interpolation and restores the sign; with ramp {0,
    /// 0.5, 1}, -0.75 gives lower 1, upper 2, t 0.5 and returns -0.75, and a value of 1 lands
    /// exactly on the last entry.
    /// </summary>
    protected float getRampValue(float val)
    {
        if (this.mJoystickRamp == null)
        {
            return val;
        }
        float t = Mathf.Abs(val);
        int lastIndex = this.mJoystickRamp.Length - 1;
        int lower = Mathf.Min(lastIndex, (int)(lastIndex * t));
        int upper = Mathf.Min(lastIndex, lower + 1);
        t = t * lastIndex - lower;
        return Mathf.Sign(val) * Mathf.Lerp(this.mJoystickRamp[lower], this.mJoystickRamp[upper], t);
    }

    protected Gamepad(int index)
    {
        this.mIndex = index;
    }

    protected float applyDeadzone(float val, float deadzone)
    {
        // Rescales so the deadzone edge maps to 0 and full deflection to 1: deadzone 0.1 turns
        // 0.55 into 0.45 / 0.9 = 0.5 and anything under 0.1 into 0.
        return Mathf.Sign(val) * Mathf.Min(1f, Mathf.Max(0f, Mathf.Abs(val) - deadzone) / (1f - deadzone));
    }

    public Vector2 GetJoystickAt(int index)
    {
        // Indexes past the end read as a centred stick instead of throwing.
        if (this.numJoysticks <= index)
        {
            return Vector2.zero;
        }
        return this.mJoystickList[index].position;
    }

    public byte GetButtonAt(int index)
    {
        return this.mButtonList[index].state;
    }

    public bool IsButtonDown(int index)
    {
        // States are bytes from 0 to 255; only values above 80 count as down.
        return this.mButtonList[index].state > Gamepad.kButtonThreshold;
    }

    public uint GetButtonAliasAt(int index)
    {
        return this.mButtonList[index].alias;
    }

    public void SetButtonAliasAt(int index, uint alias)
    {
        this.mButtonList[index].alias = alias;
    }

    public void SetJoystickDeadzone(int index, float deadzone)
    {
        this.mJoystickList[index].deadzone = deadzone;
    }

    public void SetJoystickRamp(float[] values)
    {
        this.mJoystickRamp = values;
    }

    public void SetJoystickButtonEmulation(int index, int upIndex, int downIndex, int leftIndex, int rightIndex)
    {
        // Joystick is a class, so writes through this local change the stored joystick. Slots 0 to
        // 3 hold up, down, left and right, matching kEmulatedButtonAngles; a negative index leaves
        // that direction unmapped.
        Gamepad.Joystick joystick = this.mJoystickList[index];
        joystick.emulatedButtonList[0] = upIndex;
        joystick.emulatedButtonList[1] = downIndex;
        joystick.emulatedButtonList[2] = leftIndex;
        joystick.emulatedButtonList[3] = rightIndex;
    }

    protected ushort getEmulatedButtonMask(int joystickIndex, int directionIndex)
    {
        // Bit 0 is kept for physical presses from setButtonState, so joystick j uses bits from 1 +
        // 4j and a 16-bit mask has room for joysticks 0 to 3 only. A negative direction yields all
        // four bits, e.g. 15 << 5 = 480 for joystick 1, and any other direction the single first
        // bit, 32 for joystick 1.
        if (joystickIndex > 3)
        {
            return 0;
        }
        int firstBit = 1 + 4 * joystickIndex;
        if (directionIndex < 0)
        {
            return (ushort)(15 << firstBit);
        }
        return (ushort)(1 << firstBit);
    }

    public void EnableJoystickButtonEmulation(int index, bool enabled, float halfAngle)
    {
        Gamepad.Joystick joystick = this.mJoystickList[index];
        // Acts only when the flag changes; disabling releases any button the stick is holding. The
        // half angle is stored only on such a change, and a negative one selects the default.
        if (joystick.emulateButtons != enabled)
        {
            if (!enabled && joystick.emulatedButtonIndex >= 0)
            {
                this.setButtonUp(joystick.emulatedButtonIndex, this.getEmulatedButtonMask(index, -1));
                joystick.emulatedButtonIndex = -1;
            }
            if (halfAngle < 0f)
            {
                halfAngle = Gamepad.kDefaultEmulatedButtonHalfAngle;
            }
            joystick.emulatedButtonHalfAngle = halfAngle;
            joystick.emulateButtons = enabled;
        }
    }

    protected void setJoystickPosition(int index, float x, float y)
    {
        Gamepad.Joystick joystick = this.mJoystickList[index];
        x = this.applyDeadzone(x, joystick.deadzone);
        y = this.applyDeadzone(y, joystick.deadzone);
        // Past a length of 1 the position is scaled back to length 1, so (1, 1) becomes
        // (0.71, 0.71).
        float lengthSquared = x * x + y * y;
        if (lengthSquared > 1f)
        {
            x /= Mathf.Sqrt(lengthSquared);
            y /= Mathf.Sqrt(lengthSquared);
        }
        x = this.getRampValue(x);
        y = this.getRampValue(y);
        joystick.position.Set(x, y);
        if (joystick.emulateButtons)
        {
            // Emulation needs more than half deflection; below it any held emulated button is
            // released with the all-directions mask.
            if (joystick.position.magnitude > Gamepad.kEmulatedButtonMinLength)
            {
                float angle = Mathf.Atan2(y, x);
                for (int i = 0; i < 4; i++)
                {
                    int buttonIndex = joystick.emulatedButtonList[i];
                    ushort mask = this.getEmulatedButtonMask(index, i);
                    float difference = Game1.AngleDifference(angle, Gamepad.kEmulatedButtonAngles[i]);
                    // A direction within the half angle of its target takes over: the old emulated
                    // button is released and the new one pressed, tracked in emulatedButtonIndex.
                    // Leaving the cone of the current button releases it.
                    if (Mathf.Abs(difference) <= joystick.emulatedButtonHalfAngle)
                    {
                        if (buttonIndex != joystick.emulatedButtonIndex)
                        {
                            if (joystick.emulatedButtonIndex >= 0)
                            {
                                this.setButtonUp(joystick.emulatedButtonIndex, mask);
                            }
                            if (buttonIndex >= 0)
                            {
                                this.setButtonDown(buttonIndex, mask);
                            }
                            joystick.emulatedButtonIndex = buttonIndex;
                        }
                    }
                    else if (buttonIndex == joystick.emulatedButtonIndex)
                    {
                        this.setButtonUp(joystick.emulatedButtonIndex, mask);
                        joystick.emulatedButtonIndex = -1;
                    }
                }
            }
            else if (joystick.emulatedButtonIndex >= 0)
            {
                this.setButtonUp(joystick.emulatedButtonIndex, this.getEmulatedButtonMask(index, -1));
                joystick.emulatedButtonIndex = -1;
            }
        }
    }

    protected void setButtonState(int index, byte state)
    {
        // Only crossings of the threshold reach setButtonDown or setButtonUp, using mask bit 0;
        // the raw state is stored afterwards so the comparison sees the previous value.
        if (state > Gamepad.kButtonThreshold && this.mButtonList[index].state <= Gamepad.kButtonThreshold)
        {
            this.setButtonDown(index, 1);
        }
        else if (state <= Gamepad.kButtonThreshold && this.mButtonList[index].state > Gamepad.kButtonThreshold)
        {
            this.setButtonUp(index, 1);
        }
        this.mButtonList[index].state = state;
    }

    protected void setButtonDown(int index, ushort mask)
    {
        // Button is a class, so the mask change applies to the stored button; OnButtonDown fires
        // only when no source held it before, so a stick and a physical press together report one
        // press.
        bool wasUp = this.mButtonList[index].downMask == 0;
        Gamepad.Button button = this.mButtonList[index];
        button.downMask |= mask;
        if (wasUp && mask != 0 && Gamepad.OnButtonDown != null)
        {
            Gamepad.OnButtonDown(this, index);
        }
    }

    protected void setButtonUp(int index, ushort mask)
    {
        // OnButtonUp fires only when the last holding source clears its bit.
        bool wasDown = this.mButtonList[index].downMask != 0;
        Gamepad.Button button = this.mButtonList[index];
        button.downMask &= (ushort)~mask;
        if (wasDown && this.mButtonList[index].downMask == 0 && Gamepad.OnButtonUp != null)
        {
            Gamepad.OnButtonUp(this, index);
        }
    }

    protected void initJoysticks(int count)
    {
        this.mJoystickList = new Gamepad.Joystick[count];
        for (int i = 0; i < count; i++)
        {
            this.mJoystickList[i] = new Gamepad.Joystick();
        }
    }

    protected void initButtons(int count)
    {
        this.mButtonList = new Gamepad.Button[count];
        for (int i = 0; i < count; i++)
        {
            this.mButtonList[i] = new Gamepad.Button();
        }
    }

    protected void initMotors(int count)
    {
        this.mMotorList = new float[count];
        for (int i = 0; i < count; i++)
        {
            this.mMotorList[i] = 0f;
        }
    }

    protected void onConnect()
    {
        if (Gamepad.OnDeviceConnected != null)
        {
            Gamepad.OnDeviceConnected(this);
        }
    }

    protected void onDisconnect()
    {
        if (Gamepad.OnDeviceDisconnected != null)
        {
            Gamepad.OnDeviceDisconnected(this);
        }
    }

    public static void Init(int maxGamepads)
    {
        // Init may run once; a second call throws.
        if (Gamepad.sGamepadList != null)
        {
            throw new UnityException("already inited");
        }
        Gamepad.sGamepadList = new Gamepad[maxGamepads];
    }

    public static void UpdateAll()
    {
        if (Gamepad.sGamepadList == null)
        {
            return;
        }
        for (int i = 0; i < Gamepad.sGamepadList.Length; i++)
        {
            Gamepad gamepad = Gamepad.sGamepadList[i];
            if (gamepad != null)
            {
                gamepad.Update();
            }
        }
    }

    public static Gamepad GetGamepadAt(int index)
    {
        // Null before Init, past the end of the table, or for an empty slot.
        if (Gamepad.sGamepadList != null && index < Gamepad.sGamepadList.Length)
        {
            return Gamepad.sGamepadList[index];
        }
        return null;
    }

    public static event Gamepad.DeviceNotification OnDeviceConnected;

    public static event Gamepad.DeviceNotification OnDeviceDisconnected;

    public static event Gamepad.ButtonNotification OnButtonDown;

    public static event Gamepad.ButtonNotification OnButtonUp;

    protected abstract void Update();

    private int mIndex = -1;

    protected Gamepad.Joystick[] mJoystickList;

    protected float[] mJoystickRamp;

    protected Gamepad.Button[] mButtonList;

    protected float[] mMotorList;

    /// <summary>
    /// Target angles in radians from Atan2(y, x) for up, down, left and right, in the order of
    /// emulatedButtonList.
    /// </summary>
    private static readonly float[] kEmulatedButtonAngles = new float[]
    {
        1.5707964f,
        -1.5707964f,
        3.1415927f,
        0f
    };

    protected const int kButtonThreshold = 80;

    /// <summary>
    /// π/12 radians, a 15 degree cone either side of each direction.
    /// </summary>
    private const float kDefaultEmulatedButtonHalfAngle = 0.2617994f;

    private const float kEmulatedButtonMinLength = 0.5f;

    private const float kDefaultDeadzone = 0.1f;

    protected static Gamepad[] sGamepadList = null;

    public delegate void ButtonNotification(Gamepad gamepad, int buttonIndex);

    public delegate void DeviceNotification(Gamepad gamepad);

    protected class Joystick
    {
        public float emulatedButtonHalfAngle;

        public bool emulateButtons;

        public Vector2 position = Vector2.zero;

        public float deadzone = Gamepad.kDefaultDeadzone;

        public int[] emulatedButtonList = new int[4];

        /// <summary>
        /// Button currently pressed by this stick's emulation, or -1 for none.
        /// </summary>
        public int emulatedButtonIndex = -1;
    }

    protected class Button
    {
        /// <summary>
        /// One bit per source holding the button: bit 0 for physical state, higher bits for
        /// joystick emulation.
        /// </summary>
        public ushort downMask;

        public byte state;

        public uint alias;
    }
}
