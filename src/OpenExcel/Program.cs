/*
 * Opens Excel workbooks from the command line, either inside this process or by handing the
 * arguments to one long-lived server instance over a named pipe. Main parses the arguments,
 * installs the error handlers and the optional log, and then picks a path. With Direct it calls
 * OpenFile itself. Otherwise it probes for a server: with no files this process becomes the
 * server, and with files it first spawns a server child if none answers, then forwards the command
 * line to it. OpenFile opens the workbooks, waits as CloseSeconds and ShowCountDown dictate, and
 * closes them in its finally block.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Drawing;
using System.IO;

using Quarelix.Core.IO;
using Quarelix.Core.Utils;
using Quarelix.Core.UI;
using Quarelix.Core.Net;
using Quarelix.Core.Interop.Excel;

namespace OpenExcel
{

	/// <summary>
	/// Shared between the thread running OpenFile and the dialog callback posted to the form's UI
	/// thread. The callback sets Cancel from the dialog result and interrupts thread to wake the
	/// sleeping worker.
	/// </summary>
	class CancelObject
	{
		public bool Cancel = false;
		public System.Threading.Thread thread = null;
	}

	internal static class Program
	{
		/// <summary>
		/// Stays null unless a log argument was given; ShowError uses it, and Main hands it to the
		/// listener and the child-start error log.
		/// </summary>
		private static LogFile logFile = null;

		[STAThread]
		static int Main(string[] args)
		{
			OpenExcelFileArgs argsx;

			try
			{
				// A parse failure is reported before the error handlers below are installed, and
				// the exit code is -11.
				argsx = CLArgs.ParseArgs<OpenExcelFileArgs>(args);
			}
			catch (Exception err)
			{
				Application.EnableVisualStyles();
				MessageBox2.ShowError(null, err, String.Format("{0} Error: Bad Arguments", Application.ProductName));
				return -11;
			}

			// From here on, unhandled exceptions on the UI thread and in the app domain are routed
			// to ShowError, which logs them and shows a box.
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
			Application.ThreadException += Application_ThreadException;
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

			if (argsx.LogFile != null)
			{
				string sLogFilepath = argsx.LogFile;
				// An empty or whitespace log value falls back to this template path, which
				// FileUtil.toString then fills using the current time.
				if (string.IsNullOrWhiteSpace(sLogFilepath))
					sLogFilepath = @"<LocalAppDataRoot>\<Company>\<ExeName>\<ExeName>_<yyyyMMdd>_log.txt";
				sLogFilepath = FileUtil.toString(sLogFilepath, DateTime.Now);

				logFile = new LogFile(sLogFilepath);
			}

			// Only the first file is checked here; a missing file ends the run with exit code -1.
			if (argsx.Files.Length > 0 && !File.Exists(argsx.Files[0]))
			{
				MessageBox2.Show("File '" + argsx.Files[0] + "' does not exist.", Application.ProductName, 10000, "Close");
				return -1;
			}

			// Direct mode opens the files in this process with no form; xls starts null, so
			// OpenFile creates Excel and quits it afterwards.
			if (argsx.Files.Length > 0 && argsx.Direct)
			{
				Excel xls = null;
				OpenFile(argsx, null, ref xls);
				return 0;
			}

			// Determine if we are already running a server instance.
			var running = IsServerRunning();
			if (!running)
			{
				// With no files, this process becomes the server: the listener is attached to the
				// form and the pipe server is started before the message loop runs.
				if (argsx.Files.Length == 0)
				{
					Application.EnableVisualStyles();
					bool bMinimized = argsx.Minimized.HasValue ? argsx.Minimized.Value : false;
					Excel xls = new Excel();
					OpenExcelForm form = new OpenExcelForm(xls, bMinimized);
					using (OpenExcelListener listener = new OpenExcelListener(form, xls, logFile))
					{
						form.Listener = listener;
						NamedPipeServer.StartServer(listener);
						form.Size = new Size(400, 400);
						form.Text = Application.ProductName + " v" + AssemblyUtils.getProgramCompiledDate().ToString("yyyy'.'MM'.'dd");
						Application.Run(form);
					}
					return 0;
				}
				else
				{
					// iff there is no server running, we must spawn a process to be the server
					using (Process pMe = Process.GetCurrentProcess())
					{
						string arguments = "";
						// When not given on the command line, the spawned server is started
						// minimized, with Excel hidden and alerts off. The files are not passed to
						// it; they are forwarded over the pipe below.
						arguments += "-Minimized:" + (argsx.Minimized.HasValue ? argsx.Minimized.Value : true);
						arguments += " -Visible:" + (argsx.Visible.HasValue ? argsx.Visible.Value : false);
						arguments += " -DisplayAlerts:" + (argsx.DisplayAlerts.HasValue ? argsx.DisplayAlerts.Value : false);
						if (logFile != null)
							arguments += " \"-Log:" + logFile.file.FullName + "\"";
						ProcessStartInfo procStartInfo = new ProcessStartInfo(Application.ExecutablePath, arguments);
						procStartInfo.UseShellExecute = false;
						// Standard error is redirected so that a child that fails at startup can
						// report why.
						procStartInfo.RedirectStandardError = true;
						procStartInfo.StandardErrorEncoding = Encoding.UTF8;
						procStartInfo.UserName = pMe.StartInfo.UserName;
						procStartInfo.Password = pMe.StartInfo.Password;
						procStartInfo.WorkingDirectory = pMe.StartInfo.WorkingDirectory;
						using (Process process = new Process())
						{
							process.StartInfo = procStartInfo;
							process.Start();
							// After a fixed five-second wait, a child that is still running is
							// taken to be a working server. One that has exited has its stderr
							// logged, and its exit code becomes ours.
							System.Threading.Thread.Sleep(5000);

							if (process.HasExited)
							{
								// then we must have had an error trying to start, so read the error, log it and exit
								string err = process.StandardError.ReadToEnd();
								int exitCode = ProcessEx.ExitCode(process, 1000);
								LogFileEx.LogText(logFile, "The listener exited at startup with code " + exitCode + ".", err);
								return exitCode;
							}
						}
					}

					// allow the new process to run in the background
				}
			}
			
			if (argsx.Files.Length > 0)
			{
				int nExitCode = 0;
				string result = "";
				// Forwards the original command line to the server and returns the exit code it
				// reports, using a limit of 5000.
				NamedPipeServer.SendArgsToNamedPipeServerAndWaitForResult(argsx.CommandLineArguments, false, out nExitCode, out result, 5000);
				return nExitCode;
			}
			else
				return 0;
		}

		static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			ShowError(sender, e.ExceptionObject as Exception, "CurrentDomain");
		}

		static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			ShowError(sender, e.Exception, "Application");
		}

		/// <summary>
		/// A null exception is replaced so that something is always logged. The box is parented to
		/// the sender when it is a Control, otherwise to the active form.
		/// </summary>
		static void ShowError(object sender, Exception err, string source)
		{
			if (err == null)
				err = new Exception("Null error from: " + source);

			LogFileEx.LogText(logFile, err.GetAllMessages());

			Control parent = sender as Control ?? Form.ActiveForm;
			MessageBox2.ShowError(parent, err, "Open Excel Error: " + source);
		}

		/// <summary>
		/// excelCreated records ownership: only an instance created here is quit and disposed at
		/// the end. An instance passed in, such as the server's, is left running.
		/// </summary>
		public static void OpenFile(OpenExcelFileArgs args, OpenExcelForm form, ref Excel xls)
		{
			bool excelCreated = false;
			if (xls == null)
			{
				xls = new Excel();
				excelCreated = true;
			}

			CancelObject co = new CancelObject();

			List<Workbook> workbooks = new List<Workbook>();

			try
			{
				try
				{
					// Reading Visible probes the COM instance. If that throws, the instance is
					// replaced, but excelCreated is not set, so the finally block will not quit
					// the replacement.
					var visible = xls.Visible;
				}
				catch
				{
					// the Excel instance is no longer reachable, so replace it
					if (xls != null)
					{
						try
						{
							xls.Dispose();
						}
						catch {}
					}
					xls = new Excel();
				}

				if (args.Visible.HasValue)
					xls.Visible = args.Visible.Value;
				if (args.DisplayAlerts.HasValue)
					xls.DisplayAlerts = args.DisplayAlerts.Value;
				var wbs = xls.Workbooks;
				StringBuilder sb = new StringBuilder();
				if (args.CloseSeconds > 0)
					sb.Append((args.Files.Length > 1 ? "Files " : "File ") + "will automatically close after countdown:");
				else
					sb.Append("Click OK to close the " + (args.Files.Length > 1 ? "files:" : "file:"));
				foreach (string file in args.Files)
				{
					// Each workbook is recorded as soon as it opens. If a later Open throws, the
					// finally block can still close the ones already opened, because co.Cancel is
					// still false.
					Workbook wb = wbs.Open(file, null, args.ReadOnly, /* Format */ null, /* Password */ args.Password, /* WriteResPassword */ args.WritePassword, args.IgnoreReadOnlyRecommended, /* Origin */ null, /* Delimiter */ args.Delimiter, args.Editable, /* Notify */ null, /* Converter */ null, /* AddToMru */ args.AddToMenu, /* Local */ null, /* CorruptLoad */ null);
					workbooks.Add(wb);
					sb.AppendLine().Append(file);
				}

				if (args.CloseSeconds > 0)
				{
					if (args.ShowCountDown)
					{
						// Off the UI thread, the dialog is posted to the form and this worker
						// sleeps indefinitely. The callback's finally interrupts it, and the
						// resulting exception is swallowed. The timeout is in milliseconds: for
						// example, CloseSeconds 30 gives 30000.
						if (form != null && form.InvokeRequired)
						{
							co.thread = System.Threading.Thread.CurrentThread;
							form.BeginInvoke((System.Action<object>)(o =>
							{
								try
								{
									DialogResult dr = MessageBox2.Show(form, sb.ToString(), Application.ProductName,
										MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1,
										args.CloseSeconds * 1000);
									co.Cancel = dr == DialogResult.Cancel;
								}
								finally
								{
									co.thread.Interrupt();
								}
							}), co);

							// wait until the box is closed: by the user, by its timeout or by an error
							try
							{
								System.Threading.Thread.Sleep(Timeout.Infinite);
							}
							catch {}
						}
						else
						{
							DialogResult dr = MessageBox2.Show(form, sb.ToString(), Application.ProductName,
									MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1,
									args.CloseSeconds * 1000);
							co.Cancel = dr == DialogResult.Cancel;
						}
					}
					else
					{
						// With no countdown box, the worker just sleeps: CloseSeconds 10 sleeps
						// 10000 ms before closing.
						System.Threading.Thread.Sleep(1000 * args.CloseSeconds);
					}
				}
				else
				{
					// then the user didn't specify an explicit CloseSeconds value, thus we want to wait for
					// OK/Cancel.
					if (excelCreated)
					{
						if (form != null && form.InvokeRequired)
						{
							co.thread = System.Threading.Thread.CurrentThread;
							form.BeginInvoke((System.Action<object>)(o =>
							{
								Application.EnableVisualStyles();
								DialogResult dr = MessageBox2.Show(form, sb.ToString(), Application.ProductName,
									MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
								co.Cancel = dr == DialogResult.Cancel;
							}), co);
						}
						else
						{
							Application.EnableVisualStyles();
							DialogResult dr = MessageBox2.Show(form, sb.ToString(), Application.ProductName,
								MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
							co.Cancel = dr == DialogResult.Cancel;
						}
					}
				}
			}
			finally
			{
				// Workbooks are closed on a timed close, or when Excel was created here, unless
				// the user pressed Cancel. Cancel leaves the workbooks and Excel open.
				if ((args.CloseSeconds > 0 || excelCreated) && !co.Cancel)
				{
					foreach (Workbook wb in workbooks)
					{
						try
						{
							wb.Close(false);
						}
						catch {} // the user or Excel closed it already
					}

					if (excelCreated)
					{
						try
						{
							xls.Quit(false);
						}
						catch {}
						try
						{
							xls.Dispose();
						}
						catch {}
					}
					else
					{
						// For a shared instance, HideOnClose true hides Excel and false makes it
						// visible; when it is unset, visibility is left unchanged.
						if (args.HideOnClose.HasValue)
							xls.Visible = !(args.HideOnClose.Value);
					}
				}
			}
		}

		private static bool IsServerRunning()
		{
			// If there is a timeout, then NamedPipClientStream will wait for timeout * [ baseTimeout=20000 or connectionTimeoutDelay=250 ] to resolve.
			// See https://referencesource.microsoft.com/#system.core/System/IO/Pipes/NamedPipeClientStream.cs,8263442fc7062e70,references
			int exitCode = 0;
			string message = "";
			bool result;
			try
			{
				// Probes with empty arguments and a short limit of 100. Any exception, such as a
				// timeout with no server listening, counts as not running.
				NamedPipeServer.SendArgsToNamedPipeServerAndWaitForResult("", false, out exitCode, out message, 100);
				result = true;
			}
			catch
			{
				result = false;
			}
			
			return result;
		}

	}

}
