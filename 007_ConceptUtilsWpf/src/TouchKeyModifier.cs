using System;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Modifier currently held on a touch keyboard. Shift and Altgr last for one key; Caps and Alt
    /// stay until changed. MaskAll covers every modifier at once.
    /// </summary>
    [Flags]
    public enum TouchKeyModifier
    {
        None = 0,
        Shift = 1,
        Altgr = 2,
        Caps = 4,
        Alt = 8,
        MaskAll = Shift | Altgr | Caps | Alt
    }
}
