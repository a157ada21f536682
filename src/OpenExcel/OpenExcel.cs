/*
 * Runs a tray-resident window and a listener that together open Excel workbooks on request.
 * OpenExcelForm shows the usage text in a read-only box, offers buttons that toggle the visibility
 * of the Excel instance held by its Listener, and hides itself on a normal close, so it ends only
 * after Exit from the tray menu is confirmed. OpenExcelListener receives argument arrays through
 * MessageReceived, parses them and hands them to Program.OpenFile along with a shared Excel
 * reference, reporting an exit code and message back. The form's Listener field must be assigned
 * before either Excel button is clicked.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

using Quarelix.Core.IO;
using Quarelix.Core.Net;
using Quarelix.Core.UI;
using Quarelix.Core.Interop.Excel;
using Quarelix.Core.Utils;

namespace OpenExcel
{
	public class OpenExcelForm: Form
	{
		/// <summary>
		/// Usage text shown as the body of the main window's rich text box.
		/// </summary>
		const string COMMANDS = @"About OpenExcel

OpenExcel provides the ability to open one or multiple Excel files, wait a specified number of seconds, and then close the workbooks. An alternative option is to use TASKKILL, however that approach closes all instances of Excel. The advantage of OpenExcel is that it only closes the specific workbooks.


OpenExcel is useful for Excel files that implement VBA scripts with the events Workbook_Open and Workbook_BeforeClose. For example, the Workbook_Open event may use a third party add-on to download data. The Workbook_BeforeClose event saves the downloaded data values (not formulas) to a separate file. The data download may take minutes to complete. However, trying to use VBA to perform the wait results in blocking the download operation.


Running OpenExcel

Double-clicking or running OpenExcel.exe by itself without args, starts the single instance process that listens for OpenFile.exe -File: requests. The main window minimizes to the icon tray area. To close the program, right-click on the tray-icon and then click Exit.

All command line arguments are optional:

-File:<full path to xls filename>
-File:<relative path to filename>
-Folder:<current folder for relative filename>
Multiple -File commands can be used, or a single -File command with the pipe character separating files. Relative filenames are combined with the preceding -Folder value. The -Folder option is for convenience when opening multiple files in the same folder. Note: If no files are specified and OpenExcel is already running, then nothing is done.
E.g. OpenExcel.exe -Folder:C:\Data\ -File:Data1.xls|Data2.xls -Folder:C:\DataOther\ -File:Data3.xls


-CloseSeconds:integer default is 0, which means do not close.
E.g. OpenExcel.exe -File:C:\Data\Data1.xls -CloseSeconds:60
The specified files will be opened and then automatically closed after the specified number of seconds. The value must be greater than zero for auto-close to work.


-ShowCountDown:[true/false]
E.g. OpenExcel.exe -File:C:\Data\Data1.xls -CloseSeconds:60 -ShowCountDown
Displays a popup dialog box with a countdown until the workbooks are closed. The dialog box gives the option to close the workbooks immediately (by clicking the OK button) or to cancel closing the workbooks (by clicking the Cancel button).


-Visible:[true/false] default is false.
E.g. OpenExcel.exe -File:C:\Data\Data1.xls -CloseSeconds:60 -Visible
Displays the main window of the MS-Excel process. There are also buttons in this program's main window that allow the user to toggle the visibility of the Excel process main window.


-HideOnClose:[true/false] default is unspecified.
E.g. OpenExcel.exe -File:C:\Data\Data1.xls -CloseSeconds:60 -Visible -HideOnClose
Hides the main window of the MS-Excel process after the timeout is done. If unspecified then the window's visible state remains unchanged.


-DisplayAlerts:[true/false] default is false.
This option is passed to the Excel COM object. Set this property to False to suppress prompts and alert messages while a macro is running. If a prompt requires user input, Excel will choose the default option. If False, Excel will set this property to True after the code is finished, unless running cross-process code.


-ReadOnly:[true/false] default is false.
This option is passed to the Excel COM object. True to open the workbook in read-only mode.


-Password:text
This option is passed to the Excel COM object. The password required to decrypt the Excel file. Note: if opening multiple files, currently only one password is supported.


-WritePassword:text
This option is passed to the Excel COM object. This is required if planning on saving the workbook to the same filename.


-IgnoreReadOnlyRecommended:[true/false] default is true.
This option is passed to the Excel COM object. True to have Microsoft Excel not display the read-only recommended message (if the workbook was saved with the Read-Only Recommended option).


-Delimiter:char
This option is passed to the Excel COM object. If the file is a text file and the Format argument is 6, this argument is a string that specifies the character to be used as the delimiter. For example, use Chr(9) for tabs, use ',' for commas, use ';' for semicolons, or use a custom character. Only the first character of the string is used.


-AddToMenu:[true/false] default is false.
This option is passed to the Excel COM object. True to add this workbook to the list of recently used files.


-Editable:[true/false] default is false.
This option is passed to the Excel COM object. If the file is a Microsoft Excel 4.0 add-in, this argument is True to open the add-in so that it’s a visible window. If this argument is False or omitted, the add-in is opened as hidden, and it cannot be unhidden. This option doesn't apply to add-ins created in Microsoft Excel 5.0 or later. If the file is an Excel template, use True to open the specified template for editing or False to open a new workbook based on the specified template.


-Direct:[true/false] default is false.
E.g. OpenExcel.exe -File:C:\Data\Data1.xls -Direct
Direct opens the files using completely separate Excel.exe and OpenExcel processes. It will take longer to open the file(s) since a new Excel.exe instance must be started. In Direct mode, this program's main window and listener are not created. Direct is generally not needed, but could be used to ensure a fresh Excel process is started.


 -Log:[path to log file] default is unspecified.
 E.g. OpenExcel.exe -Log
 Option to log any exceptions to a text file. If unspecified then the default log file is: \Users\username\AppData\Local\Quarelix\OpenExcel\OpenExcel_<yyyyMMdd>_log.txt
";

		/// <summary>
		/// Assigned from outside the constructor; both Excel buttons dereference it without a null
		/// check.
		/// </summary>
		public OpenExcelListener Listener = null;

		Button btnShowExcel = new Button() { Text = "Show Excel", AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
		Button btnHideExcel = new Button() { Text = "Hide Excel", AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
		ToolTip tips = new ToolTip();
		NotifyIcon notifyIcon = new NotifyIcon();
		ToolStripMenuItem miExit = new ToolStripMenuItem("E&xit");
		/// <summary>
		/// Stays true until Exit is confirmed, so ordinary close requests only hide the window.
		/// </summary>
		bool cancelExit = true;

		/// <summary>
		/// Owned by the form and released in Dispose.
		/// </summary>
		System.Drawing.Font font = new System.Drawing.Font(FontFamily.GenericMonospace, 8F);
		RichTextBox rtb = new RichTextBox() { Dock = DockStyle.Fill, ReadOnly = true, DetectUrls = false,
			BorderStyle = BorderStyle.None, WordWrap = true, Text = COMMANDS };

		ContextMenuStrip menu = new ContextMenuStrip();
		Icon icon = null;

		/// <summary>
		/// Lays out the two buttons in the top row with the text box spanning both columns below,
		/// then wires up the tray icon and picks an icon. A hideOnStart of true leaves the form
		/// shown but fully transparent instead of unshown.
		/// </summary>
		public OpenExcelForm(Excel excel, bool hideOnStart)
		{
			rtb.Font = font;

			TableLayoutPanel tlp = new TableLayoutPanel() { Dock = DockStyle.Fill } ;
			tlp.Padding = new Padding(5);
			tlp.Controls.Add(btnShowExcel, 0, 0);
			tlp.Controls.Add(btnHideExcel, 1, 0);
			tlp.Controls.Add(rtb, 0, 1);
			tlp.SetColumnSpan(rtb, 2);
			this.Controls.Add(tlp);

			// events
			btnShowExcel.Click += new EventHandler(btnShowExcel_Click);
			btnHideExcel.Click += new EventHandler(btnHideExcel_Click);

			tips.SetToolTip(btnShowExcel, "Makes the Excel process running in the background visible.");
			tips.SetToolTip(btnHideExcel, "Hides the main window of the Excel process.");

			StartPosition = FormStartPosition.CenterScreen;
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			ShowIcon = false;
			ShowInTaskbar = false;
			TopMost = true;

			MinimizeBox = false;
			MaximizeBox = false;

			// Opacity 0 is what notifyIcon_MouseClick later checks to decide the window needs
			// restoring.
			if (hideOnStart)
				Opacity = 0.0;

			menu.Items.Add(miExit);
			menu.ItemClicked += new ToolStripItemClickedEventHandler(menu_ItemClicked);

			notifyIcon.ContextMenuStrip = menu;
			notifyIcon.Visible = true;
			notifyIcon.Text = "Quarelix Open Excel";
			notifyIcon.MouseClick += new MouseEventHandler(notifyIcon_MouseClick);

			string excelExe;
			try
			{
				// Any failure here, such as a null path or an unreadable executable, is swallowed
				// and the bundled icon is used instead.
				excelExe = Path.Combine(excel.Path, "excel.exe");
				if (File.Exists(excelExe))
					icon = IconIO.ExtractAssociatedIcon(excelExe);
			}
			catch { }

			if (icon == null)
				icon = Properties.Resources.OpenExcel;

			notifyIcon.Icon = icon;
			// The same Icon instance serves both the tray and the form, and Dispose releases it
			// once.
			Icon = icon;
		}

		/// <summary>
		/// Cancelling the confirmation leaves cancelExit true, so the window keeps running.
		/// </summary>
		void menu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			if (e.ClickedItem == miExit)
			{
				DialogResult result = MessageBox2.Show(this, "Are you sure you want to exit OpenExcel?", "Confirm Exit", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
				if (result != DialogResult.OK)
					return;

				// Must be cleared before Close so OnFormClosing lets this close through rather
				// than hiding.
				cancelExit = false;
				Close();
			}
		}

		void notifyIcon_MouseClick(object sender, MouseEventArgs e)
		{
			// Only a left click toggles the window, while the right-click menu is left to the
			// context menu strip.
			if (e.Button == MouseButtons.Left)
			{
				// Checks both states because a hidden start uses Opacity 0 while a later hide uses
				// Visible false. For example, after a hidden start the first click sets Opacity to
				// 1, and the next click sets Visible to false with Opacity still 1.
				if (Opacity == 0 || !Visible)
				{
					this.Opacity = 1;
					FormEx.BringToFront2(this);
				}
				else
				{
					// keep opactiy where it is
					this.Visible = false;
				}
			}
		}

		void btnHideExcel_Click(object sender, EventArgs e)
		{
			// Acts on the listener's current Excel reference, which may differ from the instance
			// passed to the constructor.
			Listener.excel.Visible = false;
		}

		void btnShowExcel_Click(object sender, EventArgs e)
		{
			Listener.excel.Visible = true;
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			CloseReason reason = e.CloseReason;
			// Only a user close is intercepted, so closes for other reasons, such as a Windows
			// shutdown, proceed normally.
			if (reason == CloseReason.UserClosing && cancelExit)
			{
				e.Cancel = cancelExit;
				this.Hide();
			}
			
			base.OnFormClosing(e);
		}

		protected override void Dispose(bool disposing)
		{
			// Base disposal runs first, then the components the form created itself are released
			// and their fields cleared.
			base.Dispose(disposing);
			if (disposing)
			{
				if (tips != null)
					tips.Dispose();

				if (menu != null)
					menu.Dispose();

				if (notifyIcon != null)
					notifyIcon.Dispose();

				if (font != null)
					font.Dispose();

				if (icon != null)
					icon.Dispose();

				tips = null;
				notifyIcon = null;
				menu = null;
				font = null;
				icon = null;
			}
		}
	}

	/// <summary>
	/// Bridges incoming argument arrays to Program.OpenFile while keeping the Excel instance alive
	/// across requests.
	/// </summary>
	public class OpenExcelListener: IPipeServerListener, IDisposable
	{
		public LogFile logFile;
		public OpenExcelForm Form = null;
		/// <summary>
		/// Passed by ref to Program.OpenFile, so any replacement instance it creates is kept here
		/// for later requests and for Dispose.
		/// </summary>
		public Excel excel = null;

		public OpenExcelListener(OpenExcelForm form, Excel excel, LogFile logFile)
		{
			Form = form;
			this.excel = excel;
			this.logFile = logFile;
		}

		/// <summary>
		/// Never throws; failures are turned into a message and a logged entry.
		/// </summary>
		public void MessageReceived(string[] args, out int exitCode, out string message)
		{
			OpenExcelFileArgs oexlArgs = null;
			message = "";
			// The exit code marks how far the request got: -5 means parsing failed, -1 means
			// parsing succeeded but opening threw, and 0 means OpenFile returned normally.
			exitCode = -5;

			try
			{
				oexlArgs = CLArgs.ParseArgs<OpenExcelFileArgs>(args); // -File:, -Folder: -CloseSeconds:, -ShowCoundDown -Visible
				exitCode = -1;

				// Receives the form so opening can interact with the window, such as for a
				// countdown.
				Program.OpenFile(oexlArgs, Form, ref excel);

				exitCode = 0;
			}
			catch (Exception x)
			{
				// The caller gets only the top-level message, while the log records every nested
				// exception message.
				message = x.Message;
				LogFileEx.LogText(logFile, x.GetAllMessages());
			}
		}

		/// <summary>
		/// Quit and dispose are guarded separately so a failed quit still releases the wrapper.
		/// Clearing the field makes a second Dispose call do nothing.
		/// </summary>
		public void Dispose()
		{
			if (excel != null)
			{
				try { excel.Quit(false, null); } catch { }
				try { excel.Dispose(); } catch { }
				excel = null;
			}
		}
	}

}
