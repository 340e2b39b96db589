/*
 * Bit flags with one distinct bit per member, meant to be OR-ed into a single int value. Because
 * of [Flags], ToString lists the set names, so 0x5 prints as "DIALOG, NO3DBORDER".
 */
using System;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Controls
{
    [Flags]
    public enum HostUIFlags
    {
        DIALOG = 0x1,
        DISABLE_HELP_MENU = 0x2,
        NO3DBORDER = 0x4,
        SCROLL_NO = 0x8,
        DISABLE_SCRIPT_INACTIVE = 0x10,
        OPENNEWWIN = 0x20,
        DISABLE_OFFSCREEN = 0x40,
        FLAT_SCROLLBAR = 0x80,
        DIV_BLOCKDEFAULT = 0x100,
        ACTIVATE_CLIENTHIT_ONLY = 0x200,
        OVERRIDEBEHAVIORFACTORY = 0x400,
        CODEPAGELINKEDFONTS = 0x800,
        URL_ENCODING_DISABLE_UTF8 = 0x1000,
        URL_ENCODING_ENABLE_UTF8 = 0x2000,
        ENABLE_FORMS_AUTOCOMPLETE = 0x4000,
        /// <summary>
        /// No member uses bit 0x8000, so a value with that bit set cannot be fully named and
        /// ToString prints it as a number.
        /// </summary>
        ENABLE_INPLACE_NAVIGATION = 0x10000,
        IME_ENABLE_RECONVERSION = 0x20000,
        THEME = 0x40000,
        NOTHEME = 0x80000,
        NOPICS = 0x100000,
        NO3DOUTERBORDER = 0x200000,
        DISABLE_EDIT_NS_FIXUP = 0x400000,
        LOCAL_MACHINE_ACCESS_CHECK = 0x800000,
        DISABLE_UNTRUSTEDPROTOCOL = 0x1000000,
        HOST_NAVIGATES = 0x2000000,
        ENABLE_REDIRECT_NOTIFICATION = 0x4000000,
        USE_WINDOWLESS_SELECTCONTROL = 0x8000000,
        USE_WINDOWED_SELECTCONTROL = 0x10000000,
        ENABLE_ACTIVEX_INACTIVATE_MODE = 0x20000000,
        /// <summary>
        /// This is the highest bit in use; the next bit, 0x80000000, would be the int sign bit.
        /// </summary>
        DPI_AWARE = 0x40000000,
    }
}
