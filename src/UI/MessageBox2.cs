namespace Quarelix.Core.UI
{
    using Quarelix.Core.Media;
    using Quarelix.Core.Utils;
    using Quarelix.Core.Win32;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using System.Diagnostics;
    using System.Windows.Forms;

    /// <summary>
    /// Provides an enhanced Win32 message box API.
    /// Can automatically activate the dialog window.
    /// Can place/move the message box window.
    /// Can display a countdown timer inside the default button.
    /// Can auto-close the dialog after a timeout.
    /// Can apply custom button text.
    /// </summary>
    public static class MessageBox2
    {
        /// <summary>
        /// Convenience method for showing an error in a message box2.
        /// </summary>
        /// <param name="c">The Form or Control or null.  If null, the message box will be centered on the primary screen.</param>
        /// <param name="ex">The Exception.</param>
        /// <param name="title">The title of the message box.</param>
        /// <param name="callingThreadStackTrace">The StackTrace object to append to the full report if Exception.StackTrace seems inaccurate.</param>
        /// <param name="startFrameIndex">The position within callingThreadStackTrace.GetFrames() to start appending the StackTrace.</param>
        /// <param name="timeoutMillis">The number of milliseconds to keep the message box open.  After the timeout, the message box will automatically close.  Specify 0 to keep the message box open forever.</param>
        public static void ShowError(Control c, Exception ex, string title = "Error", int timeoutMillis = 0, StackTrace callingThreadStackTrace = null, int startFrameIndex = 0)
        {
            if (c != null && !(c is Form))
                c = c.FindForm();

            bool known = ExceptionEx.IsKnownException(ex);

            string report = ExceptionEx.GetAllMessages(ex, !known, AppendStackTrace.YesIfUnknown, true, callingThreadStackTrace, startFrameIndex);
            // Assign a different default-button text for unexpected exceptions.
            string[] buttonText = null;
            if (!known)
                buttonText = new string[] { "Oops!" };

            MessageBox2.Show(c, report, title, MessageBoxButtons.OK, MessageBoxIcon.Error, null, timeoutMillis, buttonText);
        }

        /// <summary>Shows a message box.</summary>
        /// <param name="text">A System.String that specifies the text to display.</param>
        /// <param name="buttonText">Custom text to display in the buttons.</param>
        public static DialogResult Show(string text, int timeoutMillis = 0, params string[] buttonText)
        {
            Initialize(null, timeoutMillis, buttonText, MessageBoxIcon.None);
                       
            DialogResult result = MessageBox.Show(text);
            
            MessageBox2.AfterShow();

            return result;
        }

        /// <summary>Shows a message box with the specified text and title.</summary>
        /// <param name="text">A System.String that specifies the text to display.</param>
        /// <param name="caption">A System.String that specifies the title of the message box.</param>
        /// <param name="buttonText">Custom text to display in the buttons.</param>
        public static DialogResult Show(string text, string caption, int timeoutMillis = 0, params string[] buttonText)
        {
            Initialize(null, timeoutMillis, buttonText, MessageBoxIcon.None);

            DialogResult result = MessageBox.Show(text, caption);
            
            MessageBox2.AfterShow();

            return result;
        }

        /// <summary>Shows a message box with the specified text, caption, and buttons.</summary>
        /// <param name="text">A System.String that specifies the text to display.</param>
        /// <param name="caption">A System.String that specifies the title of the message box.</param>
        /// <param name="buttons">A System.Windows.Forms.MessageBoxButtons value that specifies the buttons to display in the message box.</param>
        /// <param name="buttonText">Custom text to display in the buttons.</param>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, int timeoutMillis = 0, params string[] buttonText)
        {
            Initialize(null, timeoutMillis, buttonText, MessageBoxIcon.None);
            
            DialogResult result = MessageBox.Show(text, caption, buttons);
            
            MessageBox2.AfterShow();

            return result;
        }

        /// <summary>Shows a message box with the specified text, caption, buttons, and icon.</summary>
        /// <param name = "text">A System.String that specifies the text to display.</param>
        /// <param name="caption">A System.String that specifies the title of the message box.</param>
        /// <param name="buttons">A System.Windows.Forms.MessageBoxButtons value that specifies the buttons to display in the message box.</param>
        /// <param name="icon">A System.Windows.Forms.MessageBoxIcon value that specifies the icon to display in the message box.</param>
        /// <param name="buttonText">Custom text to display in the buttons.</param>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, int timeoutMillis = 0, params string[] buttonText)
        {
            Initialize(null, timeoutMillis, buttonText, icon);
            
            DialogResult result = MessageBox.Show(text, caption, buttons, icon);
            
            MessageBox2.AfterShow();

            return result;
        }

        /// <summary>Shows a message box with the specified text, caption, buttons, icon, and default button.</summary>
        /// <param name="text">A System.String that specifies the text to display.</param>
        /// <param name="caption">A System.String that specifies the title of the message box.</param>
        /// <param name="buttons">A System.Windows.Forms.MessageBoxButtons value that specifies the buttons to display in the message box.</param>
        /// <param name="icon">A System.Windows.Forms.MessageBoxIcon value that specifies the icon to display in the message box.</param>
        /// <param name="defaultButton">A System.Windows.Forms.MessageBoxDefaultButton value that specifies the default button for the message box.</param>
        /// <param name="buttonText">Custom text to display in the buttons.</param>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, 
            MessageBoxDefaultButton defaultButton, int timeoutMillis = 0, params string[] buttonText)
        {
            var md = Initialize(null, timeoutMillis, buttonText, icon, defaultButton: defaultButton);

            DialogResult result = MessageBox.Show(text, caption, buttons, icon, defaultButton);
            if (md.MessageTimedOut)
                result = MapResult(result, buttons, defaultButton);

            MessageBox2.AfterShow();

            return result;
        }

        /// <summary>Shows a message box with the specified text, caption, buttons, icon, default button, and options.</summary>
        /// <param name="text">A System.String that specifies the text to display.</param>
        /// <param name="caption">A System.String that specifies the title of the message box.</param>
        /// <param name="buttons">One of the System.Windows.Forms.MessageBoxButtons values that specifies which buttons to display in the message box.</param>
        /// <param name="icon">One of the System.Windows.Forms.MessageBoxIcon values that specifies which icon to display in the message box.</param>
        /// <param name="defaultButton">One of the System.Windows.Forms.MessageBoxDefaultButton values that specifies the default button for the message box.</param>
        /// <param name="options">One of the System.Windows.Forms.MessageBoxOptions values that specifies which display and association options will be used for the message box.</param>
        /// <param name="buttonText">Custom text to display in the buttons.</param>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, 
            MessageBoxDefaultButton defaultButton, MessageBoxOptions options, int timeoutMillis = 0, params string[] buttonText)
        {
            var md = Initialize(null, timeoutMillis, buttonText, icon, defaultButton: defaultButton);

            DialogResult result = MessageBox.Show(text, caption, buttons, icon, defaultButton, options);
            if (md.MessageTimedOut)
                result = MapResult(result, buttons, defaultButton);

            MessageBox2.AfterShow();

            return result;
        }

        /// <summary>Shows a message box in front of the specified object and with the specified text.</summary>
        /// <param name="owner">Any object that implements System.Windows.Forms.IWin32Window that represents the top-level window that will own the modal dialog box.</param>
        /// <param name="text">A System.String that specifies the text to display.</param>
        /// <param name="buttonText">Custom text to display in the buttons.</param>
        public static DialogResult Show(IWin32Window owner, string text, int timeoutMillis = 0, params string[] buttonText)
        {
            Initialize(owner, timeoutMillis, buttonText, MessageBoxIcon.None);

            DialogResult result = MessageBox.Show(owner, text);
            
            MessageBox2.AfterShow();

            return result;
        }

        /// <summary>Shows a message box in front of the specified object and with the specified text and caption.</summary>
        /// <param name="owner">Any object that implements System.Windows.Forms.IWin32Window that represents the top-level window that will own the modal dialog box.</param>
        /// <param name="text">A System.String that specifies the text to display.</param>
        /// <param name="caption">A System.String that specifies the title of the message box.</param>
        /// <param name="buttonText">Custom text to display in the buttons.</param>
        public static DialogResult Show(IWin32Window owner, string text, string caption, int timeoutMillis = 0, params string[] buttonText)
        {
            Initialize(owner, timeoutMillis, buttonText, MessageBoxIcon.None);
            
            DialogResult result = MessageBox.Show(owner, text, caption);
            
            MessageBox2.AfterShow();

            return result;
        }

        /// <summary>Shows a message box in front of the specified object and with the specified text, caption, and buttons.</summary>
        /// <param name="owner">Any object that implements System.Windows.Forms.IWin32Window that represents the top-level window that will own the modal dialog box.</param>
        /// <param name="text">A System.String that specifies the text to display.</param>
        /// <param name="caption">A System.String that specifies the title of the message box.</param>
        /// <param name="buttons">A System.Windows.Forms.MessageBoxButtons value that specifies the buttons to display in the message box.</param>
        /// <param name="buttonText">Custom text to display in the buttons.</param>
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, int timeoutMillis = 0, params string[] buttonText)
        {
            Initialize(owner, timeoutMillis, buttonText, MessageBoxIcon.None);
            
            DialogResult result = MessageBox.Show(owner, text, caption, buttons);

            MessageBox2.AfterShow();

            return result;
        }

        /// <summary>Shows a message box in front of the specified object and with the specified text, caption, buttons, and icon.</summary>
        /// <param name="owner">Any object that implements System.Windows.Forms.IWin32Window that represents the top-level window that will own the modal dialog box.</param>
        /// <param name="text">A System.String that specifies the text to display.</param>
        /// <param name="caption">A System.String that specifies the title of the message box.</param>
        /// <param name="buttons">A System.Windows.Forms.MessageBoxButtons value that specifies the buttons to display in the message box.</param>
        /// <param name="icon">A System.Windows.Forms.MessageBoxIcon value that specifies the icon to display in the message box.</param>
        /// <param name="buttonText">Custom text to display in the buttons.</param>
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, 
            MessageBoxCustomControls customControls = null, int timeoutMillis = 0, params string[] buttonText)
        {
            Initialize(owner, timeoutMillis, buttonText, icon, buttons, customControls);
            
            DialogResult result = MessageBox.Show(owner, text, caption, buttons, icon);
            
            MessageBox2.AfterShow();

            return result;
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, 
            MessageBoxDefaultButton defaultButton, int timeoutMillis = 0, params string[] buttonText)
        {
            var md = Initialize(owner, timeoutMillis, buttonText, icon, defaultButton: defaultButton);

            DialogResult result = MessageBox.Show(owner, text, caption, buttons, icon, defaultButton);
            if (md.MessageTimedOut)
                result = MapResult(result, buttons, defaultButton);

            MessageBox2.AfterShow();

            return result;
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, 
            MessageBoxDefaultButton defaultButton, MessageBoxOptions options, int timeoutMillis = 0, params string[] buttonText)
        {
            var md = Initialize(owner, timeoutMillis, buttonText, icon, defaultButton: defaultButton);

            DialogResult result = MessageBox.Show(owner, text, caption, buttons, icon, defaultButton, options);
            if (md.MessageTimedOut)
                result = MapResult(result, buttons, defaultButton);

            MessageBox2.AfterShow();

            return result;
        }

        private static DialogResult MapResult(DialogResult r, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton)
        {
            if (buttons == MessageBoxButtons.AbortRetryIgnore)
            {
                if (defaultButton == MessageBoxDefaultButton.Button1)
                    r = DialogResult.Abort;
                else if (defaultButton == MessageBoxDefaultButton.Button2)
                    r = DialogResult.Retry;
                else if (defaultButton == MessageBoxDefaultButton.Button3)
                    r = DialogResult.Ignore;
            }
            else if (buttons == MessageBoxButtons.OK)
            {
                if (defaultButton == MessageBoxDefaultButton.Button1)
                    r = DialogResult.OK;
            }
            else if (buttons == MessageBoxButtons.OKCancel)
            {
                if (defaultButton == MessageBoxDefaultButton.Button1)
                    r = DialogResult.OK;
                else if (defaultButton == MessageBoxDefaultButton.Button2)
                    r = DialogResult.Cancel;
            }
            else if (buttons == MessageBoxButtons.RetryCancel)
            {
                if (defaultButton == MessageBoxDefaultButton.Button1)
                    r = DialogResult.Retry;
                else if (defaultButton == MessageBoxDefaultButton.Button2)
                    r = DialogResult.Cancel;
            }
            else if (buttons == MessageBoxButtons.YesNo)
            {
                if (defaultButton == MessageBoxDefaultButton.Button1)
                    r = DialogResult.Yes;
                else if (defaultButton == MessageBoxDefaultButton.Button2)
                    r = DialogResult.No;
            }
            else if (buttons == MessageBoxButtons.YesNoCancel)
            {
                if (defaultButton == MessageBoxDefaultButton.Button1)
                    r = DialogResult.Yes;
                else if (defaultButton == MessageBoxDefaultButton.Button2)
                    r = DialogResult.No;
                else if (defaultButton == MessageBoxDefaultButton.Button3)
                    r = DialogResult.Cancel;
            }
            return r;
        }

        private static string GetWindowTitle(IntPtr hWnd)
        {
            StringBuilder sb = new StringBuilder(256);
            if (GetWindowText(hWnd, sb, sb.Capacity) > 0)
                return sb.ToString();
            else
                return null;
        }

        private static void AfterShow()
        {
        }

        #region Win32 API
        private const Int32 WH_CALLWNDPROCRET = 12;

        public enum CbtHookAction : int
        {
            HCBT_MOVESIZE = 0,
            HCBT_MINMAX = 1,
            HCBT_QS = 2,
            HCBT_CREATEWND = 3,
            HCBT_DESTROYWND = 4,
            HCBT_ACTIVATE = 5,
            HCBT_CLICKSKIPPED = 6,
            HCBT_KEYSKIPPED = 7,
            HCBT_SYSCOMMAND = 8,
            HCBT_SETFOCUS = 9
        }

        private delegate IntPtr HookProc(Int32 nCode, IntPtr wParam, IntPtr lParam);
        private delegate void TimerProc(IntPtr hWnd, uint uMsg, UIntPtr nIDEvent, uint dwTime);
        private delegate bool EnumChildProc(IntPtr hWnd, IntPtr lParam);
        private delegate bool EnumThreadDelegate(IntPtr hWnd, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential)]
        private struct CWPRETSTRUCT
        {
            public IntPtr lResult;
            public IntPtr lParam;
            public IntPtr wParam;
            public uint message;
            public IntPtr hwnd;
        };

        [DllImport("kernel32.dll")]
        static extern int GetCurrentThreadId();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern bool EnumChildWindows(IntPtr hWndParent, EnumChildProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern bool EnumThreadWindows(int dwThreadId, EnumThreadDelegate lpfn, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool SetWindowText(IntPtr hWnd, String lpString);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);

        [DllImport("user32.dll")]
        private static extern bool ClientToScreen(IntPtr hWnd, ref Point pPoint);

        [DllImport("user32.dll")]
        private static extern bool GetClientRect(IntPtr hWnd, ref RECT lpRect);

        [DllImport("user32.dll")]
        static extern int MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        [DllImport("user32.dll")]
        static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);

        [DllImport("user32.dll")]
        static extern int UnhookWindowsHookEx(IntPtr idHook);

        [DllImport("user32.dll")]
        static extern IntPtr CallNextHookEx(IntPtr idHook, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        static extern int SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int maxLength);

        [DllImport("user32.dll")]
        static extern int GetDlgCtrlID(IntPtr hWnd);
        #endregion

        private class MData
        {
            public IWin32Window Owner;
            public IntPtr _hHook = IntPtr.Zero;
            public int threadId = 0;
            public string[] ButtonText = null;
            public int TimeoutMillis = 0;
            public bool timerStarted = false;
            public MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1;
            public IntPtr _hDefaultButton = IntPtr.Zero;
            public IntPtr _hwndDialog = IntPtr.Zero;
            public String defaultButtonText = null;
            public int secondsRemaining = 0;
            public bool doButtonText = true;
            public DateTime _muteTime = DateTime.MinValue;
            public MessageBoxCenterOn OwnerNotNullCenterOn = MessageBoxCenterOn.ParentWindow;
            public MessageBoxCenterOn OwnerNullCenterOn = MessageBoxCenterOn.ScreenFromCursor;
            public bool Activated = false;
            public bool MessageTimedOut = false;
            public MessageBoxCustomControls CustomControls = null;
            public MessageBoxButtons Buttons = MessageBoxButtons.OK;
            public HookProc _hookProc = null;
            Control control = null;
            public MData()
            {
                _hookProc = new HookProc(MessageBoxHookProc);
            }

            private IntPtr MessageBoxHookProc(int nCode, IntPtr wParam, IntPtr lParam)
            {
                var md = this;
                var _hHook = md._hHook;

                if (nCode < 0)
                    return CallNextHookEx(_hHook, nCode, wParam, lParam);

                var msg = (CWPRETSTRUCT)Marshal.PtrToStructure(lParam, typeof(CWPRETSTRUCT));

                bool created = (msg.message == (uint)CbtHookAction.HCBT_ACTIVATE) && IsDialog(msg.hwnd);
                if (created)
                {
                    try
                    {
                        md._hwndDialog = msg.hwnd;
                        ApplyValues(md);
                    }
                    finally
                    {
                        md.Dispose();
                    }
                }
                return CallNextHookEx(_hHook, nCode, wParam, lParam);
            }

            static void StartCountdownTimer(MData md)
            {
                var hwnd = md._hwndDialog;
                if (md.timerStarted || md.TimeoutMillis <= 0 || md._hDefaultButton == IntPtr.Zero)
                    return;
                md.timerStarted = true;

                System.Timers.Timer timer = new System.Timers.Timer(1000);
                timer.AutoReset = true;

                DateTime utcNow = DateTime.UtcNow;

                timer.Elapsed += (source, e) =>
                {
                    if (!IsDialog(hwnd))
                        timer.Dispose(); // the box is closed already
                    else if ((DateTime.UtcNow - utcNow).TotalMilliseconds > md.TimeoutMillis)
                    {
                        const uint WM_COMMAND = 0x111;
                        var id = (IntPtr)GetDlgCtrlID(md._hDefaultButton);

                        md.MessageTimedOut = true;

                        // disable the timer
                        timer.Dispose();

                        // press the default button: a box without a Cancel button ignores WM_CLOSE
                        var control = md.control;
                        if (control != null && control.InvokeRequired)
                            control.BeginInvoke((System.Action)(() => SendMessage(hwnd, WM_COMMAND, id, md._hDefaultButton)));
                        else
                            SendMessage(hwnd, WM_COMMAND, id, md._hDefaultButton);
                    }
                    else
                    {
                        md.secondsRemaining--;
                        SetWindowText(md._hDefaultButton, md.defaultButtonText + " " + md.secondsRemaining.ToString("n0") + "s");
                    }
                };

                timer.Enabled = true;
            }

            private static bool IsDialog(IntPtr hwnd)
            {
                StringBuilder sb = new StringBuilder(10);
                GetClassName(hwnd, sb, sb.Capacity);

                return String.Compare(sb.ToString(), "#32770") == 0;
            }

            public static void ActivateDialogWindow(MData md)
            {
                if (md.Activated)
                    return;
                md.Activated = true;

                MoveWindow(md);

                SetForegroundWindow(md._hwndDialog);
            }

            public static void StartDoubleCheckThread(MData md)
            {
                if (md.ButtonText.Length > 0 || md.TimeoutMillis > 0 || (md.CustomControls != null && md.CustomControls.Count > 0))
                {
                    var thread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(DoubleCheckThread));
                    thread.Start(md);
                }
            }

            private static void DoubleCheckThread(object o)
            {
                var md = (MData)o;

                IntPtr dialogHandle = md._hwndDialog;

                System.Threading.Thread.Sleep(100);

                if (dialogHandle == IntPtr.Zero)
                {
                    // try again with a slightly longer wait
                    bool found = false;
                    for (int i = 0; i < 50; i++)
                    {
                        var handles = EnumerateProcessWindowHandles(md.threadId);
                        foreach (IntPtr hwnd in handles)
                        {
                            if (IsDialog(hwnd))
                            {
                                dialogHandle = hwnd;
                                found = true;
                                break;
                            }
                        }
                        if (found)
                            break;
                        System.Threading.Thread.Sleep(10);
                    }
                }

                if (dialogHandle != IntPtr.Zero)
                {
                    // raise the flag
                    md._hwndDialog = dialogHandle;

                    var control = md.control;
                    if (control != null)
                    {
                        control.BeginInvoke((System.Action)(() => ApplyValues(md)));
                    }
                    else
                    {
                        ApplyValues(md);
                    }
                }

                md.Dispose();
            }

            static void ApplyValues(MData md)
            {
                if (!md.Activated)
                    DoPlacement(md.CustomControls, md._hwndDialog, md.Buttons, true);
                ApplyCustomButtonText(md);
                DoPlacement(md.CustomControls, md._hwndDialog, md.Buttons, false);
                StartCountdownTimer(md);
                ActivateDialogWindow(md);
            }

            public static void ApplyCustomButtonText(MData md)
            {
                var buttonText = md.ButtonText;
                if (md.doButtonText && (buttonText.Length > 0 || md.TimeoutMillis > 0))
                {
                    var windows = GetChildWindows(md._hwndDialog);
                    if (windows.Count == 0)
                        return;
                    md.doButtonText = false;

                    int ix = (md.defaultButton == MessageBoxDefaultButton.Button2 ? 1 : (md.defaultButton == MessageBoxDefaultButton.Button3 ? 2 : 0));
                    md._hDefaultButton = windows[ix];

                    md.secondsRemaining = (int)Math.Ceiling((decimal)md.TimeoutMillis / 1000);

                    if (buttonText.Length > 0)
                    {
                        for (int ix2 = 0; ix2 < windows.Count; ix2++)
                        {
                            string s = ix2 < buttonText.Length ? buttonText[ix2] : GetWindowTitle(windows[ix2]);
                            if (md.TimeoutMillis > 0 && windows[ix2] == md._hDefaultButton)
                            {
                                md.defaultButtonText = s;
                                s += " " + md.secondsRemaining + "s";
                            }
                            SetWindowText(windows[ix2], s);
                        }
                    }
                    else
                    {
                        var s = md.defaultButtonText ?? (md.defaultButtonText = GetWindowTitle(md._hDefaultButton));
                        SetWindowText(md._hDefaultButton, s + " " + md.secondsRemaining + "s");
                    }
                }
            }

            public void Dispose()
            {
                if (_hHook != IntPtr.Zero)
                {
                    lock (dictHook)
                    {
                        dictHook.Remove(_hHook);
                    }

                    UnhookWindowsHookEx(_hHook);
                    _hHook = IntPtr.Zero;
                    Owner = null;
                }
            }

            static private void MoveWindow(MData md)
            {
                var hwnd = md._hwndDialog;
                var owner = md.Owner;
                var ownerHandle = owner == null ? IntPtr.Zero : owner.Handle;
                MessageBoxCenterOn centerOn = ownerHandle == IntPtr.Zero ? md.OwnerNullCenterOn : md.OwnerNotNullCenterOn;

                if (centerOn == MessageBoxCenterOn.Cursor || centerOn == MessageBoxCenterOn.CursorCaption)
                {
                    RECT rect = new RECT();
                    GetWindowRect(hwnd, ref rect);
                    var cur = Cursor.Position;
                    if (md.OwnerNullCenterOn == MessageBoxCenterOn.Cursor)
                    {
                        cur.X -= rect.Width / 2;
                        cur.Y -= rect.Height / 2;
                    }
                    else
                    {
                        cur.X -= rect.Width / 2;
                        cur.Y -= SystemInformation.CaptionHeight / 2;
                    }
                    cur = Fit(cur, rect.Width, rect.Height);
                    MessageBox2.MoveWindow(hwnd, cur.X, cur.Y, rect.Width, rect.Height, false);
                }
                else if (centerOn == MessageBoxCenterOn.PrimaryScreen)
                {
                    return;
                }
                else if (centerOn == MessageBoxCenterOn.ScreenFromCursor)
                {
                    var pt = Cursor.Position;
                    var screen = Screen.FromPoint(pt);
                    if (screen != null)
                    {
                        CenterOn(hwnd, screen.WorkingArea);
                    }
                }
                else if (centerOn == MessageBoxCenterOn.ParentWindow)
                {
                    if (ownerHandle != IntPtr.Zero)
                    {
                        RECT r = new RECT();
                        GetWindowRect(ownerHandle, ref r);
                        CenterOn(hwnd, (Rectangle)r);
                    }
                }
            }
        }
        
        /// <summary>When true, the application is muted while a message box with a sound-producing icon is shown.</summary>
        public static bool DisableBeeps = false;
        
        static Dictionary<IntPtr, MData> dictHook = new Dictionary<IntPtr, MData>();
        
        static EnumChildProc enumProc = new EnumChildProc(MessageBoxEnumProc);

        static MessageBox2()
        {
            var nw = new NativeWindow();
            nw.CreateHandle(new CreateParams() { Caption = "" });
            nw.ReleaseHandle();
        }

        private static MData Initialize(IWin32Window owner, int timeoutMillis, string[] buttonText, MessageBoxIcon icon,
            MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxCustomControls customControls = null,
            MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
        {
            MData md = new MData();
            md.Buttons = buttons;
            md.Activated = false;
            md.CustomControls = customControls;
            md.defaultButton = defaultButton;
            if (customControls != null)
            {
                customControls.LayoutDone = false;
            }

            if ((icon == MessageBoxIcon.Asterisk || icon == MessageBoxIcon.Hand || icon == MessageBoxIcon.Exclamation) && DisableBeeps)
            {
                try
                {
                    bool? mute = VolumeMixer.GetApplicationMute(0);
                    bool alreadyMuted = mute == null || mute.Value;

                    md._muteTime = DateTime.UtcNow;
                    if (!alreadyMuted)
                    {
                        VolumeMixer.SetApplicationMute(0, true);

                        // This thread waits until the messagebox is closed to unmute the app.
                        Thread thread = new Thread(() =>
                            {
                                try
                                {
                                    while (true)
                                    {
                                        Thread.Sleep(500);
                                        if ((DateTime.UtcNow - md._muteTime).TotalSeconds >= 1.5)
                                            break;
                                    }
                                    // unmute the app
                                    VolumeMixer.SetApplicationMute(0, false);
                                }
                                catch { }
                            });
                        thread.Start();
                    }
                }
                catch { }
            }

            md.Owner = owner;
            md.TimeoutMillis = timeoutMillis;
            md.ButtonText = buttonText == null ? new string[0] : ((string[])buttonText.Clone());
            md.MessageTimedOut = false;
            md.timerStarted = false;
            md.threadId = GetCurrentThreadId();
            md._hHook = SetWindowsHookEx(WH_CALLWNDPROCRET, md._hookProc, IntPtr.Zero, md.threadId);

            lock (dictHook)
            {
                dictHook[md._hHook] = md;
            }

            MData.StartDoubleCheckThread(md);

            return md;
        }

        private static IEnumerable<IntPtr> EnumerateProcessWindowHandles(int threadId)
        {
            var handles = new List<IntPtr>();

            EnumThreadWindows(threadId, (hWnd, lParam) =>
            {
                handles.Add(hWnd);
                return true;
            }, IntPtr.Zero);

            return handles;
        }

        private static List<IntPtr> GetChildWindows(IntPtr parent)
        {
            List<IntPtr> l = new List<IntPtr>();
            GCHandle gch = GCHandle.Alloc(l);
            try
            {
                EnumChildWindows(parent, enumProc, GCHandle.ToIntPtr(gch));
            }
            finally
            {
                if (gch.IsAllocated)
                    gch.Free();
            }
            return l;
        }

        private static bool MessageBoxEnumProc(IntPtr hWnd, IntPtr lParam)
        {
            StringBuilder sb = new StringBuilder(10);
            GetClassName(hWnd, sb, sb.Capacity);

            if (String.Compare(sb.ToString(), "Button") == 0)
            {
                GCHandle gch = GCHandle.FromIntPtr(lParam);
                List<IntPtr> l = gch.Target as List<IntPtr>;
                if (l == null)
                    throw new InvalidCastException("GCHandle Target could not be cast as List<IntPtr>");
                l.Add(hWnd);
            }

            return true;
        }

        private static void CenterOn(IntPtr hChildWnd, Rectangle recParent)
        {
            RECT r = new RECT();
            GetWindowRect(hChildWnd, ref r);
            int childWidth = r.Width;
            int childHeight = r.Height;
            Point pt = new Point();
            pt.X = recParent.X + ((recParent.Width - childWidth) / 2);
            pt.Y = recParent.Y + ((recParent.Height - childHeight) / 2);

            pt = Fit(pt, childWidth, childHeight);

            MoveWindow(hChildWnd, pt.X, pt.Y, childWidth, childHeight, false);
        }

        private static Point Fit(Point pt, int w, int h)
        {
            Point p = ScreenUtils.FitOnScreen(pt.X, pt.Y, w, h);
            pt.X += p.X;
            pt.Y += p.Y;
            return pt;
        }

        private static void DoPlacement(MessageBoxCustomControls customControls, IntPtr hWnd, MessageBoxButtons buttons, bool heightOnly)
        {
            if (customControls == null || customControls.Count == 0)
                return;

            RECT r = new RECT();
            GetWindowRect(hWnd, ref r);

            if (heightOnly)
            {
                int heightDelta = customControls.WindowHeightDelta;
                customControls.handles = new MessageBoxHandles(hWnd, buttons);
                if (heightDelta != 0)
                {
                    RECT wr = new RECT();
                    if (heightDelta > 0)
                        GetClientRect(hWnd, ref wr);

                    MoveWindow(hWnd, r.X, r.Y, r.Width, r.Height + heightDelta, false);
                    if (heightDelta > 0)
                    {
                        // make the baseboard
                        var baseBoard = new DControl();
                        baseBoard.BackColor = customControls.BaseBoardColor;
                        SetParent(baseBoard.Handle, hWnd);
                        MoveWindow(baseBoard.Handle, 0, wr.Height, r.Width, heightDelta, true);
                        customControls.BaseBoardControl = baseBoard;
                    }
                }
                for (int ix = customControls.Count - 1; ix >= 0; ix--)
                    SetParent(customControls[ix].Item.Handle, hWnd);
            }
            else
            {
                var handles = customControls.handles;

                if (customControls.LayoutDone || handles.GetHandle(MBElement.LeftmostButton) == IntPtr.Zero)
                    return;

                customControls.BeforeCustomControlLayout(handles);

                Point[] points = new Point[customControls.Count];
                Control invokeTarget = null;
                Point clientScreenLocation = Point.Empty;
                ClientToScreen(hWnd, ref clientScreenLocation);

                RECT rClient = new RECT();
                GetClientRect(hWnd, ref rClient);

                rClient.Location = clientScreenLocation;

                for (int ix = 0; ix < points.Length; ix++)
                {
                    var cc = customControls[ix];

                    RECT ra = new RECT();
                    RECT rh = new RECT();
                    var va = cc.VAnchor;
                    if (va == MBElement.ClientArea)
                        ra = rClient;
                    else
                    {
                        var ha = handles.GetHandle(va);
                        GetWindowRect(ha, ref ra);
                    }

                    if (cc.HAnchor == va)
                        rh = ra;
                    else
                    {
                        var ha = cc.HAnchor;

                        if (ha == MBElement.ClientArea)
                            rh = rClient;
                        else
                        {
                            var h = handles.GetHandle(ha);
                            GetWindowRect(h, ref rh);
                        }
                    }

                    int tx = 0;

                    tx = clientScreenLocation.X;

                    // compensate/expand
                    int ty = clientScreenLocation.Y;
                    if (va == MBElement.MessageText)
                        ty -= customControls.TranslateYMessageText;
                    else if (va == MBElement.Icon)
                        ty -= customControls.TranslateYIcon;
                    else if (IsButton(va))
                        ty -= customControls.TranslateYButtons;

                    var c = cc.Item;
                    var margin = c.Margin;
                    var size = c.Size;

                    int cx = 0;
                    int cy = 0;

                    // horizontal
                    if (cc.HAlign == MBHAlign.Center)
                        cx = rh.Left + ((rh.Width - size.Width) / 2);
                    else if (cc.HAlign == MBHAlign.Left)
                        cx = margin.Left + rh.Left;
                    else
                        cx = rh.Right - size.Width - margin.Right;

                    // vertical
                    var vp = cc.VPlacement;
                    if (vp == MBVPlacement.Above)
                        cy = ra.Y - (size.Height + margin.Bottom);
                    else if (vp == MBVPlacement.Below)
                        cy = ra.Bottom + margin.Top;
                    else if (vp == MBVPlacement.InlineTop)
                        cy = ra.Y + margin.Top;
                    else if (vp == MBVPlacement.InlineBottom)
                        cy = ra.Bottom - (size.Height + margin.Bottom);
                    else if (vp == MBVPlacement.InlineCenter)
                        cy = ra.Y + ((ra.Height - size.Height) / 2);

                    cx -= tx;
                    cy -= ty;

                    if (c.InvokeRequired)
                        invokeTarget = c;

                    points[ix] = new Point(cx, cy);
                }

                if (invokeTarget != null)
                {
                    invokeTarget.BeginInvoke((Action<object>)(o =>
                    {
                        object[] parameters = (object[])o;
                        Point[] pointArray = (Point[])parameters[0];
                        MessageBoxCustomControls cc = (MessageBoxCustomControls)parameters[1];
                        LayoutCustomControls(cc, pointArray, r);
                    }), new object[] { new object[] { points, customControls } });
                }
                else
                {
                    LayoutCustomControls(customControls, points, r);
                }
            }
        }

        private static void LayoutCustomControls(MessageBoxCustomControls controls, Point[] points, RECT r)
        {
            controls.BeforeCustomControlLayout(controls.handles);
            controls.TranslateInternal(r, new[] { MBElement.Button1, MBElement.Button2, MBElement.Button3 }, controls.TranslateXButtons, controls.TranslateYButtons);
            controls.TranslateInternal(r, new[] { MBElement.MessageText }, controls.TranslateXMessageText, controls.TranslateYMessageText);
            controls.TranslateInternal(r, new[] { MBElement.Icon }, controls.TranslateXIcon, controls.TranslateYIcon);
            for (int ix = 0; ix < points.Length; ix++)
            {
                var pt = points[ix];
                var c = controls[ix].Item;
                Size size = c.Size;
                MoveWindow(c.Handle, pt.X, pt.Y, size.Width, size.Height, true);
                c.Refresh();
            }
            controls.AfterCustomControlLayout(controls.handles);
            controls.SetFocusInternal();
        }

        private static bool IsButton(MBElement e)
        {
            return e == MBElement.Button1 || e == MBElement.Button2 || e == MBElement.Button3
                    || e == MBElement.CenterButton || e == MBElement.LeftmostButton || e == MBElement.RightmostButton;
        }

        /// <summary>A simple Control without selection.  Some users complained about the cursor getting placed
        /// in the baseboard.  This control prevents that.  Use this control for the baseboard.</summary>
        class DControl : Control
        {
            public DControl() : base()
            {
                this.SetStyle(ControlStyles.Selectable, false);
                this.TabStop = false;
            }

            protected override void WndProc(ref Message m)
            {
                const int WM_NCHITTEST = 0x84;
                const int HTTRANSPARENT = -1;

                if (m.Msg == WM_NCHITTEST)
                {
                    // Return HTTRANSPARENT so the control passes mouse events to its parent window.
                    m.Result = (IntPtr)HTTRANSPARENT;
                }
                else
                {
                    // Call the base WndProc for other messages.
                    base.WndProc(ref m);
                }
            }
        }
    }
}
