// A plain stand-in for Excel, the host program that OpenExcel drives; it is not rebuilt here.
// The program's Excel class takes Excel.Application from this assembly where it is loadable
// (MONO_PATH), and calls it late-bound, as it calls Excel's COM object on Windows. It holds only
// what the program's jobs call, and prints one line for each call, so that a run shows what was
// asked of Excel. It opens no workbook: Open only refuses a file that does not exist, as Excel does.
using System;
using System.IO;
using System.Text;

namespace Excel
{
    public class Application
    {
        bool visible = false;
        bool displayAlerts = true;
        readonly Workbooks workbooks = new Workbooks();

        public Application()
        {
            Log("Start");
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; Log("Visible=" + value); }
        }

        public bool DisplayAlerts
        {
            get { return displayAlerts; }
            set { displayAlerts = value; Log("DisplayAlerts=" + value); }
        }

        // the stand-in's own folder, which holds no excel.exe
        public string Path
        {
            get { return System.IO.Path.GetDirectoryName(typeof(Application).Assembly.Location); }
        }

        public Workbooks Workbooks
        {
            get { return workbooks; }
        }

        public void Quit()
        {
            Log("Quit");
        }

        internal static void Log(string text)
        {
            Console.WriteLine("Excel: " + text);
            Console.Out.Flush();
        }

        // the options that were given, as " Name=value", leaving out what the caller left out
        internal static string Options(string[] names, object[] values)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < names.Length; i++)
            {
                if (values[i] != null && values[i] != Type.Missing)
                    sb.Append(' ').Append(names[i]).Append('=').Append(values[i]);
            }
            return sb.ToString();
        }
    }

    public class Workbooks
    {
        static readonly string[] OpenNames = { "UpdateLinks", "ReadOnly", "Format", "Password", "WriteResPassword",
            "IgnoreReadOnlyRecommended", "Origin", "Delimiter", "Editable", "Notify", "Converter", "AddToMru", "Local", "CorruptLoad" };

        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null,
            object WriteResPassword = null, object IgnoreReadOnlyRecommended = null, object Origin = null, object Delimiter = null,
            object Editable = null, object Notify = null, object Converter = null, object AddToMru = null, object Local = null,
            object CorruptLoad = null)
        {
            Application.Log("Open " + Filename + Application.Options(OpenNames, new object[] { UpdateLinks, ReadOnly, Format, Password,
                WriteResPassword, IgnoreReadOnlyRecommended, Origin, Delimiter, Editable, Notify, Converter, AddToMru, Local, CorruptLoad }));
            if (!File.Exists(Filename))
                throw new FileNotFoundException("'" + Filename + "' could not be found. Check the spelling of the file name, and verify that the file location is correct.", Filename);
            return new Workbook(Filename);
        }
    }

    public class Workbook
    {
        readonly string path;

        internal Workbook(string path)
        {
            this.path = path;
        }

        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            Application.Log("Close " + path + Application.Options(new[] { "SaveChanges", "Filename", "RouteWorkbook" },
                new object[] { SaveChanges, Filename, RouteWorkbook }));
        }
    }
}
