namespace Quarelix.Core.UI {

    /// <summary>A part of a message box that a custom control is anchored to or that is moved.</summary>
    public enum MBElement {
        MessageText,
        Icon,
        Button1,
        Button2,
        Button3,
        LeftmostButton,
        CenterButton,
        RightmostButton,
        ClientArea
    }

    /// <summary>The horizontal alignment of a custom control against its anchor.</summary>
    public enum MBHAlign {
        Left,
        Center,
        Right
    }

    /// <summary>The vertical placement of a custom control against its anchor.</summary>
    public enum MBVPlacement {
        Above,
        InlineTop,
        InlineCenter,
        InlineBottom,
        Below
    }

    /// <summary>Where a message box is placed when it is shown.</summary>
    public enum MessageBoxCenterOn {
        ParentWindow,
        PrimaryScreen,
        ScreenFromCursor,
        Cursor,
        CursorCaption
    }
}
