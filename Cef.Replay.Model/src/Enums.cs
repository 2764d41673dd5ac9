/*
 * Declares the enumerations that name the options of replay commands: screenshot, mouse,
 * image-based, move, extract, keyboard, search-area and tab modes. Many members carry a
 * DescriptionAttribute whose text, readable by reflection, differs from the member name.
 */
namespace Cef.Replay.Model {
    /// <summary>
    /// Values start at 1, so default(ScreenshotCommandMode) is 0 and matches no named member.
    /// </summary>
    public enum ScreenshotCommandMode {
        Full = 1,
        Partial = 2,
    }

    /// <summary>
    /// Members take implicit values 0 to 6, so None is the default; inserting a member mid-list
    /// shifts the numbers of all later ones.
    /// </summary>
    public enum MouseCommandKind {
        None,
        Move,
        Down,
        Up,
        Click,
        DoubleClick,
        Wheel,
    }

    /// <summary>
    /// None is 0 and has no description; the others are numbered 1 to 11 in declaration order.
    /// </summary>
    public enum ImageCommandKind {
        None,

        [System.ComponentModel.Description("Click")]
        Click,

        [System.ComponentModel.Description("Click relative")]
        ClickRelative,

        [System.ComponentModel.Description("Click relative and Type")]
        RelativeTypeAndImage,

        [System.ComponentModel.Description("Click and Type Text")]
        TypeAndImage,

        [System.ComponentModel.Description("Right-Click Image")]
        ClickRight,

        [System.ComponentModel.Description("Scroll Page up/down")]
        Scroll,

        [System.ComponentModel.Description("Find")]
        Find,

        [System.ComponentModel.Description("Type text")]
        Type,

        [System.ComponentModel.Description("Extract/OCR Data (=> Use Editor)")]
        Extract,
        
        [System.ComponentModel.Description("Move")]
        Move,

        [System.ComponentModel.Description("Move relative")]
        MoveRelative
    }

    /// <summary>
    /// Over is 0 and therefore the default.
    /// </summary>
    public enum MoveModes
    {
        [System.ComponentModel.Description("Over")]
        Over,

        [System.ComponentModel.Description("Down")]
        Down,

        [System.ComponentModel.Description("Up")]
        Up
    }

    /// <summary>
    /// TEXT is 0, so an unset field of this type reads as TEXT.
    /// </summary>
    public enum ImageExtractType
    {
        [System.ComponentModel.Description("Extract Text")]
        TEXT,
        [System.ComponentModel.Description("Extract Url")]
        URL,
        [System.ComponentModel.Description("Extract HTML")]
        HTM,
        [System.ComponentModel.Description("Extract Table")]
        TABLE,
        [System.ComponentModel.Description("Use OCR")]
        OCR,
        [System.ComponentModel.Description("Extract Image")]
        IMAGE,
        [System.ComponentModel.Description("Just Do Click")]
        CLICK, 
        [System.ComponentModel.Description("Shift-Click")]
        CLICKSHIFT,
        [System.ComponentModel.Description("Ctrl-Click")]
        CLICKCTRL,
    }
    
    /// <summary>
    /// Each description holds a brace token such as "{ENTER}", so looking a key up by description
    /// gives that token rather than the member name.
    /// </summary>
    public enum KeyboardKeys 
    {
        [System.ComponentModel.Description("{BKSP}")]
        KeyBack,
        [System.ComponentModel.Description("{TAB}")]
        KeyTab,
        [System.ComponentModel.Description("{LEFT}")]
        KeyLeft,
        [System.ComponentModel.Description("{UP}")]
        KeyUp,
        [System.ComponentModel.Description("{RIGHT}")]
        KeyRight,
        [System.ComponentModel.Description("{DOWN}")]
        KeyDown,
        [System.ComponentModel.Description("{DEL}")]
        KeyDel,
        [System.ComponentModel.Description("{ENTER}")]
        KeyEnter,
    }

    /// <summary>
    /// PinkFrame is 0 and is the default mode.
    /// </summary>
    public enum LimitSearchAreaCommandMode
    {
        [System.ComponentModel.Description("Pink Frame")]
        PinkFrame,

        [System.ComponentModel.Description("ViewPort")]
        ViewPort // Entire view port
    }
    
    /// <summary>
    /// Switch is 0, so it is also the default value.
    /// </summary>
    public enum TabCommandMode {
        Switch = 0,
        Open = 1,
        CloseAllOther = 2,
    }
}
