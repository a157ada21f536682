/*
 * Checks CLArgs.ParseArgs against OpenExcelFileArgs: how file lists are merged, how each kind of
 * option is read, which defaults stay when an option is missing, and which bad input raises an
 * ArgumentException whose message names the argument.
 */
using System;
using Quarelix.Core.Utils;
using Xunit;

namespace OpenExcel.Tests
{
    public class ArgsTests
    {
        [Fact]
        public void ParseArgs_SplitsFilesAndReadsEachKindOfOption()
        {
            // Files come from both -File and -Files, each value split on '|', and are expected in
            // the order given: a and b from the first, then c, then d.
            var args = CLArgs.ParseArgs<OpenExcelFileArgs>(new[] { "-File:/d/a.csv|/d/b.xls", "-Files:/d/c.csv", "-File:/d/d.csv",
                "-Log:/tmp/x.txt", "-ReadOnly", "-CloseSeconds:5", "-Visible:false", "-Delimiter:;" });

            Assert.Equal(new[] { "/d/a.csv", "/d/b.xls", "/d/c.csv", "/d/d.csv" }, args.Files);
            Assert.Equal("/tmp/x.txt", args.LogFile);
            Assert.True(args.ReadOnly);
            Assert.Equal(5, args.CloseSeconds);
            Assert.False(args.Visible.Value);
            Assert.Equal(";", args.Delimiter);
            // options that were not given keep their defaults, the nullable ones null
            Assert.Null(args.HideOnClose);
            Assert.Null(args.DisplayAlerts);
            Assert.Null(args.Editable);
            Assert.Null(args.Minimized);
            // IgnoreReadOnlyRecommended was not given, yet it is expected true, so its default is
            // true, unlike the nullable switches above.
            Assert.True(args.IgnoreReadOnlyRecommended);
            Assert.False(args.Direct);
        }

        [Fact]
        public void ParseArgs_BareSwitchIsTrueAndBareLogIsEmpty()
        {
            var args = CLArgs.ParseArgs<OpenExcelFileArgs>(new[] { "-Log", "-Visible", "-HideOnClose", "-Direct" });

            // Program takes the default log path for an empty value, and no log at all for null
            Assert.Equal("", args.LogFile);
            Assert.True(args.Visible.Value);
            Assert.True(args.HideOnClose.Value);
            Assert.True(args.Direct);
        }

        [Fact]
        public void ParseArgs_BadArgumentsRaiseArgumentException()
        {
            var unknown = Assert.Throws<ArgumentException>(() => CLArgs.ParseArgs<OpenExcelFileArgs>(new[] { "-File:a.csv", "-Nope:1" }));
            Assert.Contains("Nope", unknown.Message);

            var notANumber = Assert.Throws<ArgumentException>(() => CLArgs.ParseArgs<OpenExcelFileArgs>(new[] { "-CloseSeconds:soon" }));
            Assert.Contains("CloseSeconds", notANumber.Message);
        }

        [Fact]
        public void ParseArgs_ABadValueIsBlamedOnItsOwnArgument()
        {
            // The bad value is followed by a valid -Direct, and the message must name the failing
            // argument exactly as typed, in lower case, not the one after it.
            var e = Assert.Throws<ArgumentException>(() => CLArgs.ParseArgs<OpenExcelFileArgs>(new[] { "-closeseconds:soon", "-Direct" }));
            Assert.Equal("There was a problem with one of the command line arguments: closeseconds", e.Message);
        }

        [Fact]
        public void Folder_AppliesToTheRelativeFilesAfterIt()
        {
            // The first file comes before any -Folder and stays relative; later relative names
            // take the latest folder, while rooted, drive and UNC paths are kept as they are, even
            // inside a list split on '|'.
            var args = CLArgs.ParseArgs<OpenExcelFileArgs>(new[] { "-File:first.csv", "-Folder:/d1", "-File:a.csv|/abs/b.csv",
                "-Folder:/d2", @"-File:C:\Data\c.xls", @"-File:\\server\share\d.xls|e.csv" });

            Assert.Equal(new[] { "first.csv", "/d1/a.csv", "/abs/b.csv", @"C:\Data\c.xls", @"\\server\share\d.xls", "/d2/e.csv" }, args.Files);
        }
    }
}
