namespace Concept.Utils.Win32.InputDevice
{
    /// <summary>
    /// Win32 virtual-key codes (the VK_ constants without their prefix) of the special keys the
    /// touch keyboards send: their CommandSpecialKey takes these names.
    /// </summary>
    public enum VirtualKey : ushort
    {
        BACK = 0x08,
        TAB = 0x09,
        RETURN = 0x0D,
        ESCAPE = 0x1B,
        LEFT = 0x25,
        RIGHT = 0x27
    }
}
