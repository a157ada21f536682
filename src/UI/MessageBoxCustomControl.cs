/*
 * Wraps a Win32 message box so its built-in parts can be found, moved and focused, and so extra
 * WinForms controls can be attached with layout hints. MessageBoxHandles turns a logical MBElement
 * into a dialog control ID and looks up its window handle. MessageBoxCustomControls stores the
 * added controls, the initial-focus choice and any translate requests. Requests made before layout
 * are queued and applied once BeforeCustomControlLayout marks layout as done. Every move goes
 * through TranslateInternal, which converts the handle's screen rectangle into the dialog's client
 * coordinates.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Quarelix.Core.Win32;

namespace Quarelix.Core.UI {
    /// <summary>
    /// Pairs a message box window with the button set it was shown with, since the ID behind a
    /// button element depends on that set.
    /// </summary>
    public class MessageBoxHandles {

        public IntPtr MessageBoxHWnd { get; private set; }
        public System.Windows.Forms.MessageBoxButtons Buttons { get; private set; }

        public MessageBoxHandles(IntPtr messageBoxHWnd, System.Windows.Forms.MessageBoxButtons buttons) {
            MessageBoxHWnd = messageBoxHWnd;
            Buttons = buttons;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr GetDlgItem(IntPtr hDlg, int nIDDlgItem);

        /// <summary>
        /// Picks a dialog control ID for the element and returns GetDlgItem's handle for it, which
        /// is IntPtr.Zero when no child has that ID. An element outside text, icon and button kinds
        /// leaves the ID at 0. For buttons the ID is the numeric DialogResult of the matched
        /// button, for example Retry in AbortRetryIgnore gives ID 4.
        /// </summary>
        public IntPtr GetHandle(MBElement e) {

            int nIDDlgItem = 0;

            // IDC_STATIC – the text messge box
            if (e == MBElement.MessageText)
                nIDDlgItem = 0xFFFF; // IDC_STATIC
            else if (e == MBElement.Icon)
                nIDDlgItem = 20;
            else if (e == MBElement.Button1 || e == MBElement.Button2 || e == MBElement.Button3 || e == MBElement.CenterButton || e == MBElement.LeftmostButton || e == MBElement.RightmostButton) {

                // Cancel is the fallback, so any button element that no branch below matches
                // resolves to Cancel's ID, including every button element when Buttons is OK.
                System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.Cancel;

                if (Buttons == System.Windows.Forms.MessageBoxButtons.AbortRetryIgnore)
                {
                    if (e == MBElement.Button1 || e == MBElement.LeftmostButton)
                        result = System.Windows.Forms.DialogResult.Abort; // this is 3
                    else if (e == MBElement.Button2 || e == MBElement.CenterButton)
                        result = System.Windows.Forms.DialogResult.Retry;  // this is 4
                    else // button3
                        result = System.Windows.Forms.DialogResult.Ignore; // this is 5
                }
                else if (Buttons == System.Windows.Forms.MessageBoxButtons.OK)
                {
                    // cannot be rightmost, leftmost, center or button 1/2 or 3
                    // only the one button
                }
                else if (Buttons == System.Windows.Forms.MessageBoxButtons.OKCancel)
                {
                    if (e == MBElement.Button1 || e == MBElement.LeftmostButton)
                        result = System.Windows.Forms.DialogResult.OK;  // this is 1
                    // cannot be button2, rightmost, center or button3
                    // the cancel button is not one that is accessible via the Win32 API
                } 
                else if (Buttons == System.Windows.Forms.MessageBoxButtons.RetryCancel)
                {
                    if (e == MBElement.Button1 || e == MBElement.LeftmostButton)
                        result = System.Windows.Forms.DialogResult.Retry; // this is 4
                    // cannot be button2, rightmost, center or button3
                    // retry button is leftmost, cancel button is not accessible via Win32 API
                }
                else if (Buttons == System.Windows.Forms.MessageBoxButtons.YesNo)
                {
                    // Only the first or leftmost element maps to Yes; Button2, Button3,
                    // CenterButton and RightmostButton all map to No.
                    if (e == MBElement.Button1 || e == MBElement.LeftmostButton)
                        result = System.Windows.Forms.DialogResult.Yes; // this is 6
                    else
                        result = System.Windows.Forms.DialogResult.No; // this is 7
                }
                else if (Buttons == System.Windows.Forms.MessageBoxButtons.YesNoCancel)
                {
                    // Button3 and RightmostButton match neither test here and keep the Cancel
                    // fallback.
                    if (e == MBElement.Button1 || e == MBElement.LeftmostButton)
                        result = System.Windows.Forms.DialogResult.Yes;
                    else if (e == MBElement.Button2 || e == MBElement.CenterButton)
                        result = System.Windows.Forms.DialogResult.No;
                    // cancel button is not accessible via Win32 API
                }

                // https://msdn.microsoft.com/en-us/library/system.windows.forms.dialogresult(v=vs.110).aspx
                //
                // Abort            3
                // Retry            4
                // Ignore           5
                // Cancel           2
                // Yes              6
                // No               7
                nIDDlgItem = (int)result;
            }

            return GetDlgItem(MessageBoxHWnd, nIDDlgItem);
        }
    }

    /// <summary>
    /// Holds the user's custom controls and layout settings for one message box, and owns those
    /// controls: Dispose releases them.
    /// </summary>
    public class MessageBoxCustomControls : IDisposable
    {
        public virtual int WindowHeightDelta { get; set; }

        // translate the "Yes" and "No" buttons vertically
        public virtual int TranslateYButtons { get; set; }

        // translate the icon (Question mark icon) vertically
        public virtual int TranslateYIcon { get; set; }

        // translate the main text vertically
        public virtual int TranslateYMessageText { get; set; }

        public virtual int TranslateXButtons { get; set; }
        public virtual int TranslateXIcon { get; set; }
        public virtual int TranslateXMessageText { get; set; }

        public virtual System.Drawing.Color BaseBoardColor { get; set; }

        /// <summary>
        /// Disposed together with the custom controls in Dispose when it is set.
        /// </summary>
        internal System.Windows.Forms.Control BaseBoardControl = null;

        private List<MessageBoxCustomControl> CustomControls = new List<MessageBoxCustomControl>();

        /// <summary>
        /// Must be set before focus is applied with no control chosen, and before translate
        /// requests are processed, since both dereference it.
        /// </summary>
        internal MessageBoxHandles handles = null;

        internal bool LayoutDone = false;

        /// <summary>
        /// Requests made while handles is null or layout is not done wait here;
        /// BeforeCustomControlLayout applies them all against one window rectangle.
        /// </summary>
        private List<TranslateReq> pendingTranlateReqs = new List<TranslateReq>();

        /// <summary>
        /// Used by SetFocusInternal when no control was chosen, so the rightmost button is focused
        /// by default.
        /// </summary>
        private MBElement initialFocusElement = MBElement.RightmostButton;

        private System.Windows.Forms.Control initialFocusControl = null;

        public MessageBoxCustomControls() {
            BaseBoardColor = System.Drawing.SystemColors.Control;
        }

        /// <summary>
        /// With the defaults, the control is right-aligned to the rightmost button and placed below
        /// it.
        /// </summary>
        public virtual void Add(System.Windows.Forms.Control item, MBElement hAnchor = MBElement.RightmostButton, MBHAlign hAlign = MBHAlign.Right, MBElement vAnchor = MBElement.RightmostButton, MBVPlacement vPlacement = MBVPlacement.Below)
        {
            CustomControls.Add(new MessageBoxCustomControl(item, hAnchor, hAlign, vAnchor, vPlacement));
        }

        // operator []
        public MessageBoxCustomControl this[int index]
        {
            get
            {
                return CustomControls[index];
            }
        }

        public int Count
        {
            get
            {
                return CustomControls.Count;
            }
        }

        public virtual IEnumerator<MessageBoxCustomControl> GetEnumerator() {
            return CustomControls.GetEnumerator();
        }

        /// <summary>
        /// Marks layout as done first, so later TranslateElement calls move elements at once
        /// instead of queueing them.
        /// </summary>
        public virtual void BeforeCustomControlLayout(MessageBoxHandles handles) {
            LayoutDone = true;
            if (pendingTranlateReqs.Count > 0) {
                ProcessTranslateReq(pendingTranlateReqs);
            }
        }

        public virtual void AfterCustomControlLayout(MessageBoxHandles handles) {
        }

        /// <summary>
        /// Clears any chosen control, since SetFocusInternal gives a control priority over an
        /// element.
        /// </summary>
        public virtual void SetInitialFocus(MBElement element) {
            initialFocusElement = element;
            initialFocusControl = null;
        }

        public virtual void SetInitialFocus(System.Windows.Forms.Control control) {
            initialFocusControl = control;
        }

        /// <summary>
        /// A control chosen with SetInitialFocus wins; otherwise the chosen element's handle is
        /// looked up, which needs handles to be set.
        /// </summary>
        internal virtual void SetFocusInternal() {
            if (initialFocusControl != null)
                SetFocus(initialFocusControl.Handle);
            else
                SetFocus(handles.GetHandle(initialFocusElement));
        }

        [DllImport("user32.dll")]
        private static extern IntPtr SetFocus(IntPtr hWnd);

        /// <summary>
        /// A zero offset on both axes removes every queued request for that element; it does not
        /// undo a move already applied.
        /// </summary>
        public virtual void TranslateElement(MBElement e, int dx, int dy) {

            if(dx == 0 && dy == 0) {
                for(int i = pendingTranlateReqs.Count-1; i >= 0; i--) {
                    if(pendingTranlateReqs[i].e == e)
                        pendingTranlateReqs.RemoveAt(i);
                }
            }
            else {
                TranslateReq req = new TranslateReq(dx, dy, e);
                // Queues the request until both the handles and the layout are ready, otherwise
                // moves the element at once.
                if (handles == null || !LayoutDone)
                    pendingTranlateReqs.Add(req);
                else
                    ProcessTranslateReq(new TranslateReq [] { req });
            }
        }

        /// <summary>
        /// Reads the dialog's screen rectangle once and passes it to each request, so every move is
        /// measured from the same window origin.
        /// </summary>
        private void ProcessTranslateReq(IList<TranslateReq> reqs)
        {
            RECT r = new RECT();
            GetWindowRect(handles.MessageBoxHWnd, ref r);
            foreach (TranslateReq req in reqs)
                TranslateInternal(r, new MBElement[] { req.e }, req.dx, req.dy);
        }

        private class TranslateReq
        {
            public int dx;
            public int dy;
            public MBElement e;

            public TranslateReq(int dx, int dy, MBElement e) {
                this.dx = dx;
                this.dy = dy;
                this.e = e;
            }
        }

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);
        [DllImport("user32.dll")]
        private static extern bool ClientToScreen(IntPtr hWnd, ref System.Drawing.Point pPoint);
        [DllImport("user32.dll")]
        private static extern bool GetClientRect(IntPtr hWnd, ref RECT lpRect);
        [DllImport("user32.dll")]
        private static extern int MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        /// <summary>
        /// MoveWindow on a child takes coordinates in its parent's client area, while GetWindowRect
        /// gives screen coordinates, so the difference between window origin and client origin is
        /// removed.
        /// </summary>
        internal void TranslateInternal(RECT r, IList<MBElement> elements, int dx, int dy) {
            if (dy == 0 && dx == 0)
                return;

            MessageBoxCustomControls data = this;

            System.Drawing.Point clientZero = new System.Drawing.Point();
            ClientToScreen(data.handles.MessageBoxHWnd, ref clientZero);
            // Size of the frame before the client area: for example a window at (100, 100) whose
            // client origin is at (108, 131) gives deltaX 8 and deltaY 31.
            int deltaX = clientZero.X - r.X;
            int deltaY = clientZero.Y - r.Y;

            // there are 2 static handles, the one with the error icon and the one with the error icon
            // without this prev check, we would end up translating the error icon twice
            IntPtr prev = IntPtr.Zero;
            foreach (MBElement element in elements) {

                IntPtr handle = data.handles.GetHandle(element);
                // A break, not a skip: a missing handle or one equal to the previous element's
                // stops the loop, so no later element in the list is moved.
                if (handle == prev || handle == IntPtr.Zero) {
                    // Control or Window is not available (handle == IntPtr.Zero) OR
                    // control already translated
                    break;
                }

                RECT r2 = new RECT();
                GetWindowRect(handle, ref r2);

                // Screen position to client position plus offset: with the frame above, a control
                // at screen x 150 gives 150 - 100 - 8 = 42, and dx 10 moves it to 52.
                int x3 = (r2.X - r.X) - deltaX + dx;
                int y3 = (r2.Y - r.Y) - deltaY + dy;
                MoveWindow(handle, x3, y3, r2.Width, r2.Height, true);

                prev = handle;
            }
        }

        /// <summary>
        /// Disposes every added control and the base board control if present.
        /// </summary>
        public virtual void Dispose() {
            for (int i = 0; i < CustomControls.Count; i++)
            {
                CustomControls[i].Item.Dispose();
            }
            if (BaseBoardControl != null) BaseBoardControl.Dispose();
        }
    }

    public class MessageBoxCustomControl
    {
        public virtual System.Windows.Forms.Control Item { get; private set; } // the control that was added by the developer

        public virtual MBElement HAnchor { get; private set; }
        public virtual MBHAlign HAlign { get; private set; }

        public virtual MBElement VAnchor { get; private set; }
        public virtual MBVPlacement VPlacement { get; private set; }

        /// <summary>
        /// The null check raises ArgumentException, not ArgumentNullException, with the parameter
        /// name as its message.
        /// </summary>
        public MessageBoxCustomControl(System.Windows.Forms.Control item, MBElement hAnchor, MBHAlign hAlign, MBElement vAnchor, MBVPlacement vPlacement) {
            if (item == null) throw new ArgumentException("item");
            Item = item;
            HAnchor = hAnchor;
            HAlign = hAlign;
            VAnchor = vAnchor;
            VPlacement = vPlacement;
        }
    }
}
