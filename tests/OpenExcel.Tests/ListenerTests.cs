/*
 * Drives OpenExcelListener with requests given straight to MessageReceived or sent through
 * NamedPipeServer, and checks what it asks of Excel by reading the lines the Excel class prints to
 * Console.Out. Send captures that output while one request runs and hands back the exit code and
 * message. The tests cover the options passed to Workbooks.Open, the timed close of CloseSeconds,
 * a refused file that is logged, folders for relative files, the count-down box shown on a form's
 * UI thread, and the form's buttons that show and hide Excel.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Quarelix.Core.Interop.Excel;
using Quarelix.Core.IO;
using Quarelix.Core.Net;
using Xunit;

// the Excel stand-in's calls are read from Console.Out, which all tests share
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OpenExcel.Tests
{
    // Runs the listener's jobs with the Excel stand-in (stubs/Excel), which prints each call it gets.
    public class ListenerTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder named with a
        /// new GUID and files of different tests never meet.
        /// </summary>
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "OpenExcelTests_" + Guid.NewGuid().ToString("N"))).FullName;

        string NewFile(string name)
        {
            string path = Path.Combine(folder, name);
            // Makes the subfolder when the name holds one, as the Folder test needs.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The content is a small CSV; the opening only needs the file to exist.
            File.WriteAllText(path, "a,b\n1,2\n");
            return path;
        }

        static string Capture(Action action)
        {
            TextWriter old = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            // Console.Out is put back in finally, so a failing action does not leave later tests
            // writing into this StringWriter.
            try { action(); } finally { Console.SetOut(old); }
            return output.ToString();
        }

        static string Send(OpenExcelListener listener, out int exitCode, out string message, params string[] args)
        {
            // A lambda cannot capture out parameters, so locals take the results inside Capture
            // and are copied out after it returns.
            int code = 0;
            string text = null;
            string output = Capture(() => listener.MessageReceived(args, out code, out text));
            exitCode = code;
            message = text;
            return output;
        }

        [Fact]
        public void PipeRoundTrip_ClientGetsTheListenersResult()
        {
            // The space in the name checks that the quoted "-File:..." part of the command line
            // reaches the listener as one argument.
            string a = NewFile("a b.csv");
            int exitCode = -99;
            string message = null;
            using (var listener = new OpenExcelListener(null, new Excel(), null))
            {
                NamedPipeServer.StartServer(listener);
                string output = Capture(() => NamedPipeServer.SendArgsToNamedPipeServerAndWaitForResult(
                    "\"-File:" + a + "\" -CloseSeconds:1", false, out exitCode, out message, 5000));

                // Code 0 with an empty message is what a successful request is expected to send
                // back through the pipe.
                Assert.Equal(0, exitCode);
                Assert.Equal("", message);
                Assert.Contains("Excel: Open " + a, output);
                Assert.Contains("Excel: Close " + a, output);
            }
        }

        [Fact]
        public void OpenFiles_PassesTheOptionsAndLeavesThemOpenWithoutCloseSeconds()
        {
            string a = NewFile("a.csv"), b = NewFile("b.xls");
            var excel = new Excel();
            using (var listener = new OpenExcelListener(null, excel, null))
            {
                string output = Send(listener, out int exitCode, out string message, "-File:" + a + "|" + b, "-ReadOnly", "-Delimiter:;", "-Password:pw",
                    "-WritePassword:wp", "-IgnoreReadOnlyRecommended:false", "-Editable", "-AddToMenu", "-Visible", "-DisplayAlerts:false");

                Assert.Equal(0, exitCode);
                // Only the options that were given appear, in the order of Open's parameters, so
                // the expected text follows that order; -WritePassword arrives as WriteResPassword
                // and -AddToMenu as AddToMru.
                Assert.Contains("Excel: Open " + a + " ReadOnly=True Password=pw WriteResPassword=wp IgnoreReadOnlyRecommended=False Delimiter=; Editable=True AddToMru=True", output);
                Assert.Contains("Excel: Open " + b + " ReadOnly=True", output);
                Assert.DoesNotContain("Excel: Close", output);
                Assert.True(excel.Visible);
                Assert.False(excel.DisplayAlerts);
            }
        }

        [Fact]
        public void CloseSeconds_ClosesJustThoseWorkbooksAfterTheWait_AndHideOnCloseHidesExcel()
        {
            string a = NewFile("a.csv"), b = NewFile("b.csv");
            var excel = new Excel();
            using (var listener = new OpenExcelListener(null, excel, null))
            {
                // The first request opens a with no CloseSeconds; the second must close only its
                // own workbook b and leave a open and Excel running.
                Send(listener, out int first, out string message, "-File:" + a);
                var watch = Stopwatch.StartNew();
                string output = Send(listener, out int exitCode, out message, "-File:" + b, "-CloseSeconds:1", "-Visible", "-HideOnClose");

                Assert.Equal(0, exitCode);
                // The request does not return until the one-second wait has passed.
                Assert.True(watch.ElapsedMilliseconds >= 1000);
                Assert.Contains("Excel: Close " + b + " SaveChanges=False", output);
                Assert.DoesNotContain("Excel: Close " + a, output);
                Assert.DoesNotContain("Excel: Quit", output);
                // -Visible set Excel visible in the same request, so false here comes from
                // -HideOnClose.
                Assert.False(excel.Visible);
            }
        }

        [Fact]
        public void RefusedFile_GivesMinusOneItsMessageAndALogLine()
        {
            string missing = Path.Combine(folder, "missing.csv");
            // The log goes in a "log" subfolder that no test code made, so reading it below also
            // expects the folder to have been created.
            string log = Path.Combine(folder, "log", "OpenExcel_log.txt");
            using (var listener = new OpenExcelListener(null, new Excel(), new LogFile(log)))
            {
                Send(listener, out int exitCode, out string message, "-File:" + missing, "-CloseSeconds:1");

                Assert.Equal(-1, exitCode);
                Assert.NotEmpty(message);
                // The message Open raised for the missing file is expected in the log.
                Assert.Contains("'" + missing + "' could not be found", File.ReadAllText(log));
            }
        }

        [Fact]
        public void Folder_RelativeFilesAreOpenedAtTheCombinedPaths()
        {
            string one = NewFile(Path.Combine("sub1", "one.csv")), two = NewFile(Path.Combine("sub2", "two.csv"));
            using (var listener = new OpenExcelListener(null, new Excel(), null))
            {
                string output = Send(listener, out int exitCode, out string message,
                    "-Folder:" + Path.GetDirectoryName(one), "-File:one.csv", "-Folder:" + Path.GetDirectoryName(two), "-File:two.csv", "-CloseSeconds:1");

                Assert.Equal(0, exitCode);
                // The trailing space ends the expected path, so a different, longer file name
                // would not match.
                Assert.Contains("Excel: Open " + one + " ", output);
                Assert.Contains("Excel: Open " + two + " ", output);
            }
        }

        [Fact]
        public void ShowCountDown_TheListenerWaitsForTheBox_AndCancelKeepsTheWorkbooksOpen()
        {
            string a = NewFile("a.csv");
            var excel = new Excel();
            OpenExcelForm form = null;
            var shown = new ManualResetEvent(false);
            // The form runs on its own STA thread with a message loop, as Windows Forms needs;
            // waiting for Shown makes sure its handle exists before Invoke is called on it.
            var ui = new Thread(() => { form = new OpenExcelForm(excel, false); form.Shown += (s, e) => shown.Set(); Application.Run(form); });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            shown.WaitOne();
            using (var listener = new OpenExcelListener(form, excel, null))
            {
                int exitCode = -99;
                string output = null;
                // The request runs on another thread because MessageReceived does not return while
                // the count-down box is up.
                var request = new Thread(() => output = Send(listener, out exitCode, out string message, "-File:" + a, "-CloseSeconds:1", "-ShowCountDown"));
                request.Start();

                // the user32 stand-in does not close the box at its timeout, so the box is still up after CloseSeconds
                Thread.Sleep(2000);
                // The box is the one open form other than the main form; its Cancel button is
                // clicked on the UI thread.
                form.Invoke((Action)(() => Application.OpenForms.Cast<Form>().Single(f => f != form)
                    .Controls.OfType<Button>().Single(b => b.Text == "Cancel").PerformClick()));
                request.Join();
                // ExitThread ends the UI thread's message loop so that ui.Join can return.
                form.Invoke((Action)Application.ExitThread);
                ui.Join();

                Assert.Equal(0, exitCode);
                Assert.Contains("Excel: Open " + a, output);
                // After Cancel the workbook stays open although CloseSeconds has passed, and the
                // exit code is still 0.
                Assert.DoesNotContain("Excel: Close", output);
            }
        }

        [Fact]
        public void ShowAndHideExcelButtons_SetExcelsVisible()
        {
            var excel = new Excel();
            using (var form = new OpenExcelForm(excel, false))
            using (var listener = new OpenExcelListener(form, excel, null))
            {
                // The listener is made with the form, so the form's link back to the listener can
                // only be set after both exist.
                form.Listener = listener;
                form.Show();
                // The buttons are looked up by their text among the children of the form's first
                // control.
                var buttons = form.Controls[0].Controls.OfType<Button>().ToList();

                buttons.Single(b => b.Text == "Show Excel").PerformClick();
                Assert.True(excel.Visible);
                buttons.Single(b => b.Text == "Hide Excel").PerformClick();
                Assert.False(excel.Visible);
            }
        }
    }
}
