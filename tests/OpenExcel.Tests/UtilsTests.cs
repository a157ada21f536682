using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
            throw new InvalidOperationException("nothing was thrown");
        }

        [Fact]
        public void GetAllMessages_UnknownException_HasEveryMessageAndTheTrace()
        {
            Exception ex = Thrown(() => { throw new InvalidOperationException("outer", new FormatException("inner")); });

            Assert.False(ExceptionEx.IsKnownException(ex));
            string report = ExceptionEx.GetAllMessages(ex, true, AppendStackTrace.YesIfUnknown, true, null, 0);
            Assert.Contains("System.InvalidOperationException: outer", report);
            Assert.Contains("System.FormatException: inner", report);
            Assert.Contains(ex.StackTrace, report);

            string logged = ex.GetAllMessages();
            Assert.Contains("inner", logged);
            Assert.Contains(ex.StackTrace, logged);

            Assert.DoesNotContain(ex.StackTrace, ExceptionEx.GetAllMessages(ex, false, AppendStackTrace.No));
        }

        [Fact]
        public void GetAllMessages_KnownException_HasNoTraceUnlessAsked()
        {
            Exception ex = Thrown(() => CLArgs.ParseArgs<OpenExcelFileArgs>(new[] { "-CloseSeconds:soon" }));

            Assert.True(ExceptionEx.IsKnownException(ex));
            string report = ExceptionEx.GetAllMessages(ex, false, AppendStackTrace.YesIfUnknown, true, null, 0);
            Assert.StartsWith(ex.Message, report);
            Assert.Contains(ex.InnerException.Message, report);
            Assert.DoesNotContain("Stack trace", report);

            Assert.Contains(ex.StackTrace, ExceptionEx.GetAllMessages(ex, false, AppendStackTrace.Yes));
        }

        [Fact]
        public void GetAllMessages_AppendsTheCallingThreadFromStartFrame()
        {
            Exception ex = Thrown(() => { throw new InvalidOperationException("outer"); });
            var calling = new StackTrace();

            string report = ExceptionEx.GetAllMessages(ex, true, AppendStackTrace.YesIfUnknown, true, calling, 0);
            Assert.Contains("." + nameof(GetAllMessages_AppendsTheCallingThreadFromStartFrame), report.Substring(report.IndexOf("Calling thread")));

            string skipped = ExceptionEx.GetAllMessages(ex, true, AppendStackTrace.YesIfUnknown, true, calling, 1);
            Assert.DoesNotContain("." + nameof(GetAllMessages_AppendsTheCallingThreadFromStartFrame), skipped.Substring(skipped.IndexOf("Calling thread")));
        }

        [Fact]
        public void GetSpecialFolders_OnlyExistingFolders_InKeyOrder()
        {
            string temp = Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar);
            string other = Directory.CreateDirectory(Path.Combine(temp, "OpenExcelTests_" + Guid.NewGuid().ToString("N"))).FullName;
            var ht = new Hashtable { { "Temp", temp }, { "Missing", Path.Combine(other, "missing") }, { "Alpha", other }, { "Empty", "" } };

            var folders = new FileTagReplacer(ht).GetSpecialFolders<SpecialFolder>();

            Assert.Equal(new[] { "Alpha", "Temp" }, folders.Select(f => f.KeyName));
            Assert.Equal(new[] { other, temp }, folders.Select(f => f.FolderPath));
        }

        [Fact]
        public void ToString_ReplacesTheTagsOfTheDefaultLogPath()
        {
            string path = FileUtil.toString(@"<LocalAppDataRoot>\<Company>\<ExeName>\<ExeName>_<yyyyMMdd>_log.txt", new DateTime(2026, 12, 18));

            string exeName = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
            Assert.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\", path);
            Assert.EndsWith(@"\" + exeName + @"\" + exeName + "_20261218_log.txt", path);
            Assert.DoesNotContain("<", path);
            Assert.Contains(FileUtil.GetSpecialFolders<SpecialFolder>(), f => f.KeyName == "TempFolder");
        }
    }
}
