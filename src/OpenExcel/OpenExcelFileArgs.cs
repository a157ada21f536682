/*
 * Declares the command-line options for a tool that opens spreadsheet and CSV files. The options
 * cover which files or folder to open, window visibility, alerts, passwords, read-only and
 * editability, the CSV delimiter, the recent-files menu and auto-close timing. Each public field
 * carries an Arg attribute and holds the default that applies when its option is not given.
 */
using System;
using System.IO;
using Quarelix.Core.Utils;

namespace OpenExcel
{
    public class OpenExcelFileArgs : CommandLineArgs
    {
        // PARAM            : SAMPLE VALUE            : BEHAVIOR
        // ------------------------------------------------------------------------------------
        // Files            : =c:\abc.xls|z:\a\b.csv  : absolute paths must begin with X:\ or \\
        // Folder           : =z:\aps\qa 8.3.9.5\cur\output\pma : wildcard open all .csv and .xls files, case insensitive
        // CloseSeconds     : =10                     : wait before closing file when it is done, previously CloseWhenDone=true
        // ShowCountDown    : -                       : if true, then show the count down milliseconds, previously ShowCountdown
        // Visible          : =false                  : don't make Excel window visible
        // HideOnClose      : -                       : close the file but do not close Excel
        // DisplayAlerts    : =true                   : allow Excel pop-up alert/warning messages to show
        // ReadOnly         : -                       : open as read-only
        // Password         : =<password>             : provide a password that is required to open the file
        // WritePassword    : =<password>             : provide a password that is required to write 
        // IgnoreReadOnlyRecommended: =true           : also, auto-answer have you saved as read-only? yes to avoid popup
        // Delimiter        : ,                       : specify an input delimiter for CSV files, tab and comma are supported
        // AddToMenu        : =true                   : use Win32 API to insert the file into the File->Recent menu list
        // Editable         : =false                  : disable writing to existing cells, number/date formatting cells may stil be ok
        // Direct           : =true                   : direct insert; insert values into spreadsheet using DSO, affects CSV only
        // Minimized        : = true                  : Minimizes the Excel window before opening files.

        [Arg(new string[] { "File", "Files" }, false, '|', null)]
        public string[] Files = new string[] { };
        
        /// <summary>
        /// The table above describes the Folder option as opening all .csv and .xls files in the
        /// folder, matched without regard to case.
        /// </summary>
        [Arg(null, false, ',', null)]
        public string Folder = "";
        
        /// <summary>
        /// Zero is the default. The table describes this value as the wait before the file is
        /// closed once it is done.
        /// </summary>
        [Arg(null, false, ',', null)]
        public int CloseSeconds = 0;

        [Arg(null, false, ',', null)]
        public bool ShowCountDown = false;

        /// <summary>
        /// The nullable fields stay null when their option is not given, which keeps "not
        /// specified" distinct from an explicit false.
        /// </summary>
        [Arg(null, false, ',', null)]
        public bool? Visible = null;

        [Arg(null, false, ',', null)]
        public bool? HideOnClose = null;

        [Arg(null, false, ',', null)]
        public bool? DisplayAlerts = null;

        [Arg(null, false, ',', null)]
        public bool ReadOnly = false;

        [Arg(null, false, ',', null)]
        public string Password = null;

        [Arg(null, false, ',', null)]
        public string WritePassword = null;

        /// <summary>
        /// Unlike the other plain bool options, this one defaults to true.
        /// </summary>
        [Arg(null, false, ',', null)]
        public bool IgnoreReadOnlyRecommended = true;

        /// <summary>
        /// The table lists tab and comma as the supported delimiters for CSV input.
        /// </summary>
        [Arg(null, false, ',', null)]
        public string Delimiter = null;
        
        [Arg(null, false, ',', null)]
        public bool AddToMenu = false;

        [Arg(null, false, ',', null)]
        public bool? Editable = null;

        [Arg(null, false, ',', null)]
        public bool Direct = false;

        [Arg(null, false, ',', null)]
        public bool? Minimized = null;

        /// <summary>
        /// The attribute gives this field the name "Log", in the same way that Files is given
        /// "File" and "Files".
        /// </summary>
        [Arg(new string[] { "Log" }, false, ',', null)]
        public string LogFile = null;

        /// <summary>
        /// Combines each relative file with the -Folder value before it. ParseArgs calls this, so the
        /// client and the listener both open the combined paths.
        /// </summary>
        public override void Validate()
        {
            // resolve folder/file
            string folder = "";
            int iFile = 0;
            for (int i=0; i<ArgEntries.Count; i++)
            {
                ArgEntry entry = ArgEntries[i];
                if (string.Compare(entry.ArgName, "Folder", true) == 0)
                    folder = entry.TextValue;
                else if (String.Compare(entry.ArgName, "File", true) == 0 || String.Compare(entry.ArgName, "Files", true) == 0)
                {
                    for (int j = 0; j < entry.Length; j++)
                    {
                        string file = Files[iFile];
                        if (!String.IsNullOrWhiteSpace(folder) && file.IndexOf(':') == -1 && !file.StartsWith(@"\\"))
                            Files[iFile] = Path.Combine(folder, file);
                        iFile++;
                    }
                }
            }
        }
    }
}
