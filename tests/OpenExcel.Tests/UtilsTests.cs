/*
 * Tests helpers of Quarelix.Core: exception reports from ExceptionEx, folder tags and path
 * reverting in FileTagReplacer, path and file helpers in DirUtil and FileUtil, Excel column
 * letters, HTML unescaping, and the way LogFile keeps lines it could not yet write. Thrown returns
 * the exception an action raises, and NewFolder makes a fresh temp folder named with a new GUID
 * for a test's files.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Quarelix.Core.IO;
using Quarelix.Core.Utils;
using Xunit;

namespace OpenExcel.Tests
{
    public class UtilsTests
    {
        static Exception Thrown(Action action)
        {
            try { action(); } catch (Exception e) { return e; }
            // Throwing here when the action raised nothing fails the test, so a caller never gets
            // null back.
            throw new InvalidOperationException("nothing was thrown");
        }

        static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "OpenExcelTests_" + Guid.NewGuid().ToString("N"))).FullName;
        }

        [Fact]
        public void GetAllMessages_UnknownException_HasEveryMessageAndTheTrace()
        {
            // The exception is really thrown, not only made, so that its StackTrace is set and can
            // be looked for in the report.
            Exception ex = Thrown(() => { throw new InvalidOperationException("outer", new FormatException("inner")); });

            Assert.False(ExceptionEx.IsKnownException(ex));
            // IsKnownException compares the exact type, so InvalidOperationException is unknown
            // and YesIfUnknown appends the trace.
            string report = ExceptionEx.GetAllMessages(ex, true, AppendStackTrace.YesIfUnknown, true, null, 0);
            Assert.Contains("System.InvalidOperationException: outer", report);
            Assert.Contains("System.FormatException: inner", report);
            Assert.Contains(ex.StackTrace, report);

            // The defaults are type names, YesIfUnknown and inner exceptions, so this report also
            // holds the inner message and the trace.
            string logged = ex.GetAllMessages();
            Assert.Contains("inner", logged);
            Assert.Contains(ex.StackTrace, logged);

            Assert.DoesNotContain(ex.StackTrace, ExceptionEx.GetAllMessages(ex, false, AppendStackTrace.No));
        }

        [Fact]
        public void GetAllMessages_KnownException_HasNoTraceUnlessAsked()
        {
            // A value that is not a number makes ParseArgs raise an ArgumentException that wraps
            // an inner exception, so it counts as known.
            Exception ex = Thrown(() => CLArgs.ParseArgs<OpenExcelFileArgs>(new[] { "-CloseSeconds:soon" }));

            Assert.True(ExceptionEx.IsKnownException(ex));
            // Without type names the report starts with the outer message and the inner one
            // follows on the next line; being known, it gets no stack trace section.
            string report = ExceptionEx.GetAllMessages(ex, false, AppendStackTrace.YesIfUnknown, true, null, 0);
            Assert.StartsWith(ex.Message, report);
            Assert.Contains(ex.InnerException.Message, report);
            Assert.DoesNotContain("Stack trace", report);

            // Yes appends the trace even for a known exception.
            Assert.Contains(ex.StackTrace, ExceptionEx.GetAllMessages(ex, false, AppendStackTrace.Yes));
        }

        [Fact]
        public void GetAllMessages_AppendsTheCallingThreadFromStartFrame()
        {
            Exception ex = Thrown(() => { throw new InvalidOperationException("outer"); });
            // Taken in this method, the trace has this method as frame 0, so start index 0 lists
            // it and 1 skips it; each frame is written as DeclaringType + "." + Name, hence the
            // leading dot looked for below.
            var calling = new StackTrace();

            string report = ExceptionEx.GetAllMessages(ex, true, AppendStackTrace.YesIfUnknown, true, calling, 0);
            // Only the text from "Calling thread" on is searched, so the exception's own trace
            // cannot make the check pass.
            Assert.Contains("." + nameof(GetAllMessages_AppendsTheCallingThreadFromStartFrame), report.Substring(report.IndexOf("Calling thread")));

            string skipped = ExceptionEx.GetAllMessages(ex, true, AppendStackTrace.YesIfUnknown, true, calling, 1);
            Assert.DoesNotContain("." + nameof(GetAllMessages_AppendsTheCallingThreadFromStartFrame), skipped.Substring(skipped.IndexOf("Calling thread")));
        }

        [Fact]
        public void GetSpecialFolders_OnlyExistingFolders_InKeyOrder()
        {
            string temp = Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar);
            string other = NewFolder();
            // One existing folder, one missing and one empty path: only Alpha and Temp are
            // expected, sorted by key though added in another order; Temp is trimmed because
            // GetTempPath ends with a separator.
            var ht = new Hashtable { { "Temp", temp }, { "Missing", Path.Combine(other, "missing") }, { "Alpha", other }, { "Empty", "" } };

            var folders = new FileTagReplacer(ht).GetSpecialFolders<SpecialFolder>();

            Assert.Equal(new[] { "Alpha", "Temp" }, folders.Select(f => f.KeyName));
            Assert.Equal(new[] { other, temp }, folders.Select(f => f.FolderPath));
        }

        [Fact]
        public void RevertPath_AFolderWithNoPathTagsNothing()
        {
            string temp = Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar);
            var replacer = new FileTagReplacer(new Hashtable { { "Temp", temp }, { "Empty", "" } });

            // A path under Temp gets the <Temp> tag, while a path outside every folder, with the
            // empty entry also present, comes back unchanged.
            Assert.Equal("<Temp>" + Path.DirectorySeparatorChar + "a.txt", replacer.RevertPath(Path.Combine(temp, "a.txt")));
            Assert.Equal("/elsewhere/a.txt", replacer.RevertPath("/elsewhere/a.txt"));
        }

        [Fact]
        public void GetCommonSubpath_KeepsTheLeadingSeparatorsOfANetworkPath()
        {
            string server = new string(Path.DirectorySeparatorChar, 2) + "server";
            // The expected value is built with DirectorySeparatorChar, so the two leading
            // separators of \\server are checked on either platform.
            Assert.Equal(Path.Combine(server, "share"), DirUtil.GetCommonSubpath(@"\\server\share\a\x.csv", @"\\server\share\b", false));
        }

        [Fact]
        public void CreateRandomTempFolder_ReportsARootThatCannotBeMade()
        {
            string file = Path.Combine(NewFolder(), "file.txt");
            File.WriteAllText(file, "");

            // The root lies under an existing file, so it cannot be made; running in a Task bounds
            // the wait to 5000 ms, and the error surfaces from Wait wrapped in an
            // AggregateException, while a timeout would return false and fail the test.
            var create = Task.Run(() => FileUtil.CreateRandomTempFolder(Path.Combine(file, "temp")));
            Assert.Throws<AggregateException>(() => create.Wait(5000));
        }

        [Fact]
        public void ToString_ReplacesTheTagsOfTheDefaultLogPath()
        {
            // <yyyyMMdd> is filled from the given date, the folder tags from the machine, and no
            // tag may stay unreplaced.
            string path = FileUtil.toString(@"<LocalAppDataRoot>\<Company>\<ExeName>\<ExeName>_<yyyyMMdd>_log.txt", new DateTime(2026, 12, 18));

            string exeName = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
            Assert.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\", path);
            Assert.EndsWith(@"\" + exeName + @"\" + exeName + "_20261218_log.txt", path);
            Assert.DoesNotContain("<", path);
            Assert.Contains(FileUtil.GetSpecialFolders<SpecialFolder>(), f => f.KeyName == "TempFolder");
        }

        [Fact]
        public void ToString_UnixTagIsSecondsSinceTheEpochInUtc()
        {
            var utc = new DateTime(2026, 7, 1, 12, 0, 0, DateTimeKind.Utc);
            // The local time is passed in, yet <unix> must count seconds since the epoch in UTC,
            // so the expected text holds in any time zone.
            Assert.Equal("/logs/1782907200.txt", FileUtil.toString("/logs/<unix>.txt", utc.ToLocalTime()));
        }

        [Fact]
        public void ExcelColumnLetters_GoFromZToAAAndFromZZToAAA()
        {
            // Indexes start at 0: 26 one-letter and 676 two-letter names fill 0 to 701, so 701 is
            // ZZ and 702 the first three-letter name, AAA; each pair is checked both ways.
            foreach (var (index, letters) in new[] { (0, "A"), (25, "Z"), (26, "AA"), (27, "AB"), (701, "ZZ"), (702, "AAA") })
            {
                Assert.Equal(letters, ExcelUtils.ToLetters(index));
                Assert.Equal(index, ExcelUtils.ToIndex(letters));
            }
        }

        [Fact]
        public void UnescapeHtml_DecodesAnEscapedAmpersandOnce()
        {
            // "&amp;lt;" must become "&lt;" and not "<", so the text is decoded once; the
            // upper-case "&LT;" is decoded too.
            Assert.Equal("&lt; &#65; <A\"", "&amp;lt; &amp;#65; &LT;&#65;&quot;".UnescapeHtml());
        }

        [Fact]
        public void UnescapeHtml_DecodesCodePointsAboveFFFF_AndCopiesThroughWhatIsNoCodePoint()
        {
            // 128512 lies above FFFF and becomes a surrogate pair; a number too large for a code
            // point and 55296, a lone surrogate, are copied through as they are.
            Assert.Equal("\U0001F600 &#99999999999; &#55296;", "&#128512; &#99999999999; &#55296;".UnescapeHtml());
        }

        [Fact]
        public void FindFile_TheFirstFolderInTheListWins()
        {
            // The same name is written to the roaming app data folder and to the current
            // directory, and "missing.txt" exists in neither, so the roaming copy is expected.
            string roaming = (string)FileTagReplacer.GetDefaultSpecialFolders()[FileTagReplacer.UserRoamingAppData];
            string current = Directory.GetCurrentDirectory(), name = "OpenExcelTests_" + Guid.NewGuid().ToString("N") + ".txt";
            string other = NewFolder();
            Directory.CreateDirectory(roaming);
            File.WriteAllText(Path.Combine(roaming, name), "");
            File.WriteAllText(Path.Combine(other, name), "");
            // The current directory and the roaming file belong to the whole process and user, so
            // finally puts both back.
            Directory.SetCurrentDirectory(other);
            try
            {
                Assert.Equal(Path.Combine(roaming, name), FileUtil.FindFile(new[] { "missing.txt", name }).FullName);
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
                File.Delete(Path.Combine(roaming, name));
            }
        }

        [Fact]
        public void LogFile_KeepsWhatItQueuedUntilTheFileCanBeWritten()
        {
            string path = Path.Combine(NewFolder(), "log.txt");
            // A folder at the log's path makes each write fail; after a retry fails, the folder is
            // removed and the second line logged, and the first line must come before it in the
            // file.
            Directory.CreateDirectory(path);
            var log = new LogFile(path);
            log.log("first line");
            System.Threading.Thread.Sleep(1200); // a retry fails meanwhile
            Directory.Delete(path);
            log.log("second line");

            string text = "";
            // Polls for up to 50 × 100 ms, as the lines are written in the background.
            for (int i = 0; i < 50 && !text.Contains("second line"); i++)
            {
                System.Threading.Thread.Sleep(100);
                text = File.Exists(path) ? File.ReadAllText(path) : "";
            }
            Assert.Contains("first line", text);
            Assert.True(text.IndexOf("first line") < text.IndexOf("second line"));
        }
    }
}
