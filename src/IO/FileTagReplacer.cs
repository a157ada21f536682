/*
 * Expands tagged filename patterns into real paths and reverts real paths back into tags. A single
 * key-to-value table drives both directions. By default it is the shared table that
 * GetDefaultSpecialFolders builds once, from the Environment special folders plus folders named
 * after the entry assembly's company and product; a caller can supply its own table instead.
 * ToString replaces each "<Tag>" with a caller tag-map value, a table value or a formatted date,
 * then expands path segments wrapped in '%'. RevertPath replaces the longest matching folder
 * prefix with its tag, and Replace_k and ReplaceCustomFormat probe the disk with rising numbers
 * for an unused filename.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Quarelix.Core.Utils;

#endregion

namespace Quarelix.Core.IO
{
    /// <summary>
    ///   Replaces system folder names with the appropriate tags
    /// </summary>
    public class FileTagReplacer
    {
        /// <summary>
        ///   Holds all the special folder paths
        /// </summary>
        private Hashtable htSpecialFolders = null; // key: name of folder, value: absolute folder path with no trailing slash
        /// <summary>
        /// Cache for GetDefaultSpecialFolders. After the first call the same Hashtable is returned
        /// each time, so entries a caller adds to it (as FileUtil's static constructor does) are
        /// seen by every instance built with the parameterless constructor.
        /// </summary>
        private static Hashtable htDefaultSpecialFolders = null;
        /// <summary>
        /// Keys written into the default table; ProgramData and CommonAppDataPath both map to the
        /// same company/product folder under CommonApplicationData.
        /// </summary>
        public const string UserRoamingAppData = "AppData";
        public const string UserLocalAppData = "LocalAppData";
        public const string CommonAppDataPath = "CommonAppDataPath";
        public const string ProgramData = "ProgramData";

        /// <summary>
        /// Shares the cached default table rather than copying it, so its lookups ignore case.
        /// </summary>
        public FileTagReplacer()
        {
            htSpecialFolders = GetDefaultSpecialFolders();
        }

        /// <summary>
        /// The supplied table is used as given, so its own comparer decides whether tag lookups
        /// ignore case; null becomes an empty table, so ToString's table lookups return null
        /// instead of throwing.
        /// </summary>
        public FileTagReplacer(Hashtable htSpecialFolders)
        {
            if (htSpecialFolders == null)
                this.htSpecialFolders = new Hashtable();
            else
                this.htSpecialFolders = htSpecialFolders;
        }

        /// <summary>
        ///   One T for each special folder that exists on this computer, in SpecialFolder's order
        /// </summary>
        public List<T> GetSpecialFolders<T>() where T : SpecialFolder, new()
        {
            // Only entries whose value is a non-empty string naming an existing directory are
            // kept, so values such as Company or Product and folders missing on this machine drop
            // out.
            List<T> list = new List<T>();
            foreach (DictionaryEntry de in htSpecialFolders)
            {
                string path = de.Value as string;
                if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                    list.Add(new T() { KeyName = (string)de.Key, FolderPath = path });
            }
            // The sort uses SpecialFolder.CompareTo, which orders by KeyName, so the result does
            // not depend on Hashtable iteration order.
            list.Sort();
            return list;
        }

        // substitute any special folder in this.htSpecialFolders with its tag ("<WorkingDir>")
        public string RevertPath(string filename) 
        {
            // Longest value first, so the most specific folder wins: a file under
            // AppDataRoot\Co\App becomes "<AppData>\file" rather than "<AppDataRoot>\Co\App\file".
            var folders = ((IEnumerable)htSpecialFolders).Cast<DictionaryEntry>().OrderByDescending((DictionaryEntry de) => ((string)de.Value).Length).ToList();
            foreach (DictionaryEntry de in folders)
            {
                // A path under this folder is therefore tagged by any other entry holding the same
                // folder text, or is left as it is.
                if (string.Compare(de.Key + "", "StartupFolder", true) == 0) // shortform of exe folder
                    continue;

                string path = (string)de.Value;
                // The prefix match ignores case. Stored values carry no trailing backslash, so the
                // remainder keeps its separator: with WorkingDir "C:\W", "C:\w\a.txt" becomes
                // "<WorkingDir>\a.txt".
                if (!string.IsNullOrEmpty(path) && filename.StartsWith(path, StringComparison.InvariantCultureIgnoreCase))
                {
                    return "<" + de.Key + ">" + filename.Substring(path.Length);
                }
            }
            // No entry matched, so the input comes back unchanged.
            return filename;
        }

        /// <summary>
        /// Numbers a filename through the .NET numeric format written between its first and last
        /// '*', starting at startAt and counting up until the candidate file does not exist.
        /// </summary>
        public FileInfo ReplaceCustomFormat(string filename, int startAt)
        {
            // This holds both when there is no '*' (both indexes are -1) and when there is exactly
            // one, and the name is then used as it is.
            if (filename.IndexOf("*") == filename.LastIndexOf("*")) // no format between two '*'
                return new FileInfo(filename);

            int startOf_ = filename.IndexOf("*");
            int endOf_ = filename.LastIndexOf("*");
            // For "log_*000*.txt" the format is "000".
            string fmt = filename.Substring(startOf_ + 1, endOf_ - startOf_ - 1);
            FileInfo file = null;

            int k = startAt;
            while (true)
            {
                // With format "000" and k = 7 this gives "007", so the candidate is "log_007.txt".
                string sk = k.ToString(fmt);
                string candidate = filename.Replace("*" + fmt + "*", sk);
                file = new FileInfo(candidate);
                // The returned FileInfo is the first candidate that did not exist when it was
                // checked.
                if (file.Exists == false)
                    break;
                k++;
            }
            return file;
        }

        /// <summary>
        /// The default mode returns a free name, trying the plain name first. With
        /// findExistingFileWithMaxK it returns the existing numbered file with the highest
        /// consecutive k.
        /// </summary>
        public FileInfo Replace_k(string filename, int startAt = 0, bool findExistingFileWithMaxK = false)
        {
            // Without the "_k." marker there is nothing to number, so the name is returned
            // unchanged.
            if (filename.IndexOf("_k.") < 0)
                return new FileInfo(filename);
            if (!findExistingFileWithMaxK)
            {
                // "test_k.txt" becomes "test.txt", and this is returned if that file is free.
                string plainFilename = filename.Replace("_k.", ".");

                if (!File.Exists(plainFilename))
                    return new FileInfo(plainFilename);
            }

            FileInfo file = null;
            FileInfo lastExistingFile = null;

            int k = startAt;
            while (true)
            {
                // Replace rewrites every "_k." in the name, so with startAt 0 the probes run
                // test_0.txt, test_1.txt and so on.
                string replacement = filename.Replace("_k.", "_" + k + ".");
                file = new FileInfo(replacement);
                if (file.Exists == false)
                    break;
                lastExistingFile = file;
                k++;
            }
            // If test_0.txt and test_1.txt exist, max mode gives test_1.txt and the default mode
            // gives test_2.txt. Max mode returns null when the startAt file itself is missing and
            // never considers the plain name.
            return findExistingFileWithMaxK ? lastExistingFile : file;
        }

        public string ToString(string s, int k, DateTime date, DateTime? localTime = null)
        {
            // k is put in without any check on disk, and any tags left in the text are then
            // expanded: "run_k.<HH>.log" with k = 3 becomes "run_3.<HH>.log" before tag expansion.
            string tmp = s.Replace("_k.", "_" + k + ".");
            return ToString(tmp, date, localTime);
        }

        public string ToString(string s, DateTime date, DateTime? localTime = null)
        {
            // The '@' prefix selects localTime when it is given. When it is not, the dictionary
            // overload fills '@' with DateTime.Now.
            var dict = new Dictionary<char, DateTime>();
            if (localTime != null)
                dict['@'] = localTime.Value;
            return ToString(s, date, dict);
        }

        /// <summary>
        /// Lists the tags that ToString would act on without expanding them: each "&lt;...&gt;"
        /// body, then each path segment wrapped in '%'. A '&gt;' with no open tag adds an empty
        /// name.
        /// </summary>
        static public List<string> GetTagNames(string pattern)
        {
            List<string> tagNames = new List<string>();

            // find all tags with the format <TAG>
            StringBuilder sb2 = new StringBuilder();
            bool startOfTag2 = false;
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                if (c == '<')
                {
                    startOfTag2 = true;
                }
                else if (c == '>')
                {
                    string tag = sb2.ToString();
                    tagNames.Add(tag);
                    sb2.Length = 0;
                    startOfTag2 = false;
                }
                else
                {
                    if (startOfTag2)
                        sb2.Append(c);
                }
            }

            // find all maximal paths of the format %(.*?)%
            int percentFrom = -1;
            // The loop runs one step past the end and treats that position as a backslash, so the
            // last segment is checked too.
            for (int i = 0; i <= pattern.Length; i++)
            {
                char c = i == pattern.Length ? '\\' : pattern[i]; // path terminators are backslash or end of string

                if (c == '\\' || c == '/') // path terminators
                {
                    int percentFromNext = percentFrom + 1;
                    int percentToCurrent = i - 1;
                    // A segment qualifies only if it starts and ends with '%' at different
                    // positions. In "%TEMP%\x" the backslash at index 6 checks indexes 0 to 5 and
                    // yields "%TEMP%"; a lone "%" segment is rejected.
                    if (percentFromNext != percentToCurrent && 
                        percentFromNext >= 0 && percentFromNext < pattern.Length &&
                        percentToCurrent >= 0 && percentToCurrent < pattern.Length &&
                        pattern[percentFromNext] == '%' && pattern[percentToCurrent] == '%')
                    {
                        string path = pattern.Substring(percentFromNext, percentToCurrent - percentFromNext + 1);
                        tagNames.Add(path);
                    }
                    percentFrom = i;
                }
            }

            return tagNames;
        }
        
        /// <summary>
        /// Runs two passes. The first replaces each "&lt;...&gt;" tag, trying tagMap, then the
        /// folder table, then a date format. The second expands '%'-wrapped path segments through
        /// environment variables.
        /// </summary>
        public string ToString(string s, DateTime date, Dictionary<char, DateTime> dict, Dictionary<string, string> tagMap = null)
        {
            if (s == null)
                return null;

            // When the caller's dictionary lacks '@', this adds '@' to that same dictionary.
            if (dict == null)
                dict = new Dictionary<char, DateTime>();

            if (!dict.ContainsKey('@'))
                dict['@'] = DateTime.Now;

            // find all tags with the format <TAG>
            StringBuilder sb = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            bool startOfTag = false;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '<')
                {
                    startOfTag = true;
                }
                else if (c == '>')
                {
                    string tag = sb2.ToString();
                    string tagParsed = null;
                    // Precedence: the caller's tagMap overrides the folder table, and the table
                    // overrides date formatting.
                    if (tagMap != null && tagMap.TryGetValue(tag, out tagParsed))
                    {
                        sb.Append(tagParsed);
                    }
                    else if (htSpecialFolders[tag] != null)
                        sb.Append(htSpecialFolders[tag]);
                    else
                    {
                        string str = sb2.ToString();
                        DateTime actualDate = date;
                        // If the tag's first character is a key of dict, that date is used and the
                        // character is stripped: "<@HH-mm>" formats the '@' time with "HH-mm",
                        // while "<yyyyMMdd>" formats date.
                        if (str.Length > 0 && dict.ContainsKey(str[0]))
                        {
                            actualDate = dict[str[0]];
                            str = str.Substring(1);
                        }
                        sb.Append(actualDate.ToString2(str));
                    }
                    sb2.Length = 0;
                    startOfTag = false;
                }
                else
                {
                    if (startOfTag)
                        sb2.Append(c);
                    else
                        sb.Append(c);
                }
            }

            string s2 = sb.ToString();

            if (s2.IndexOf('%') < 0) // expand environment variables
                return s2;

            // find all maximal paths of the format %(.*?)%
            int percentFrom = -1;
            StringBuilder sb3 = new StringBuilder();
            // Splits on '\' and '/'; the index one past the end acts as a closing backslash. A
            // segment wholly wrapped in '%' goes through Environment.ExpandEnvironmentVariables,
            // which leaves unknown names as they are; any other segment is copied verbatim. For
            // example "%TEMP%\a%b%c" expands only its first segment.
            for (int i = 0; i <= s2.Length; i++)
            {
                char c = i == s2.Length ? '\\' : s2[i]; // path terminators are backslash or end of string

                if (c == '\\' || c == '/') // path terminators
                {
                    int percentFromNext = percentFrom + 1;
                    int percentToCurrent = i - 1;
                    if (percentFromNext != percentToCurrent &&
                        percentFromNext >= 0 && percentFromNext < s2.Length &&
                        percentToCurrent >= 0 && percentToCurrent < s2.Length &&
                        s2[percentFromNext] == '%' && s2[percentToCurrent] == '%')
                    {
                        string path = s2.Substring(percentFromNext, percentToCurrent - percentFromNext + 1);
                        sb3.Append(Environment.ExpandEnvironmentVariables(path));
                    }
                    else
                    {
                        sb3.Append(s2.Substring(percentFrom + 1, i - percentFrom - 1));
                    }
                    if (i < s2.Length) // add the path terminator to the newly created path unless we have reached the end of s
                        sb3.Append(c);
                    percentFrom = i;
                }
            }

            return sb3.ToString();
        }

        public static Hashtable GetDefaultSpecialFolders()
        {
            if (htDefaultSpecialFolders != null)
                return htDefaultSpecialFolders;

            // Case-insensitive keys, so "<tempfolder>" finds TempFolder.
            Hashtable ht = new Hashtable(StringComparer.InvariantCultureIgnoreCase);
            foreach (Environment.SpecialFolder sf in Enum.GetValues(typeof(Environment.SpecialFolder)))
            {
                if (sf == Environment.SpecialFolder.MyComputer)
                    continue;

                // we don't want these ones
                if (sf == Environment.SpecialFolder.History || sf == Environment.SpecialFolder.InternetCache)
                    continue;

                if (sf == Environment.SpecialFolder.Cookies || sf == Environment.SpecialFolder.Recent)
                    continue;

                if (sf == Environment.SpecialFolder.SendTo || sf == Environment.SpecialFolder.StartMenu)
                    continue;

                if (sf == Environment.SpecialFolder.Programs || sf == Environment.SpecialFolder.Startup)
                    continue;

                if (sf == Environment.SpecialFolder.Templates || sf == Environment.SpecialFolder.DesktopDirectory)
                    continue;

                // These three roots take a "Root" suffix, leaving the plain names AppData,
                // LocalAppData and ProgramData for the company/product subfolders set below. Every
                // other folder is keyed by its enum name, and a later value for the same key
                // overwrites an earlier one.
                string key = "";
                if (sf == Environment.SpecialFolder.CommonApplicationData) key = "ProgramDataRoot";
                else if (sf == Environment.SpecialFolder.LocalApplicationData) key = "LocalAppDataRoot";
                else if (sf == Environment.SpecialFolder.ApplicationData) key = "AppDataRoot";
                else if (sf == Environment.SpecialFolder.Personal || sf == Environment.SpecialFolder.MyDocuments) key = "Documents";
                else if (sf == Environment.SpecialFolder.MyMusic) key = "Music";
                else if (sf == Environment.SpecialFolder.MyPictures) key = "Pictures";
                else key = "" + sf;

                // GetFolderPath returns an empty string for a folder missing on this machine; the
                // empty value is stored, and GetSpecialFolders and RevertPath skip it.
                ht[key] = TrimSlash(Environment.GetFolderPath(sf));
            }

            // If there is no entry assembly, each attribute lookup in AssemblyBio throws inside
            // its try block and the "Company"/"Product" defaults apply.
            AssemblyBio a = new AssemblyBio(Assembly.GetEntryAssembly());

            string localBase = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // With LocalApplicationData "C:\L", company "Co" and product "App", this is
            // "C:\L\Co\App".
            string userLocalAppData = Combine(localBase, a.CompanyName, a.ProductName);
            
            string roamingBase = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string userRoamingAppData = Combine(roamingBase, a.CompanyName, a.ProductName);

            string commonAppBase = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string commonAppDataPath = Combine(commonAppBase, a.CompanyName, a.ProductName);

            ht[UserLocalAppData] = userLocalAppData;
            ht[UserRoamingAppData] = userRoamingAppData;
            ht[CommonAppDataPath] = commonAppDataPath;
            ht[ProgramData] = commonAppDataPath;
            ht["Company"] = a.CompanyName;
            ht["Product"] = a.ProductName;
            ht["TempFolder"] = TrimSlash(Path.GetTempPath());
            // The root is a drive only: a system directory of "C:\Windows\system32" gives root
            // "C:\", stored as "C:".
            if (!string.IsNullOrEmpty(Environment.SystemDirectory))
                ht["SystemRoot"] = TrimSlash(Path.GetPathRoot(Environment.SystemDirectory));
            // Captured once, since the table is cached, so later changes of the current directory
            // are not reflected.
            ht["WorkingDir"] = TrimSlash(Directory.GetCurrentDirectory());

            htDefaultSpecialFolders = ht;
            return ht;
        }

        /// <summary>
        /// Reads the company, product and title attributes of an assembly, each in its own try so
        /// one failure does not stop the others. None of the three ends empty or with a trailing
        /// period: company defaults to "Company", title to "Product", and an empty product falls
        /// back to the title.
        /// </summary>
        private class AssemblyBio
        {
            public readonly string CompanyName;
            public readonly string ProductName;
            public readonly string Title;
            public AssemblyBio(Assembly a)
            {
                object[] attrs;
                try
                {
                    attrs = a.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                    if (attrs != null && attrs.Length > 0)
                        CompanyName = ((AssemblyCompanyAttribute)attrs[0]).Company;
                }
                catch { }
                try
                {
                    attrs = a.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                    if (attrs != null && attrs.Length > 0)
                        ProductName = ((AssemblyProductAttribute)attrs[0]).Product;
                }
                catch { }
                try
                {
                    attrs = a.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                    if (attrs != null && attrs.Length > 0)
                        Title = ((AssemblyTitleAttribute)attrs[0]).Title;
                }
                catch { }

                if (string.IsNullOrEmpty(CompanyName))
                    CompanyName = "Company";
                else 
                    CompanyName = CompanyName.TrimEnd('.');
                if (string.IsNullOrEmpty(Title))
                    Title = "Product";
                else
                    Title = Title.TrimEnd('.');
                if (string.IsNullOrEmpty(ProductName))
                    ProductName = Title;
                else
                    ProductName = ProductName.TrimEnd('.');
            }
        }

        /// <summary>
        /// Strips every trailing backslash but not '/': "C:\" becomes "C:", and null is returned as
        /// is.
        /// </summary>
        private static string TrimSlash(string path)
        {
            if (path == null)
                return path;
            if (path.Length > 0 && path[path.Length - 1] == '\\')
                return path.TrimEnd('\\');
            return path;
        }

        /// <summary>
        /// Joins the parts with Path.Combine, which throws on a null part; AssemblyBio ensures
        /// company and product are never null.
        /// </summary>
        private static string Combine(string path, params string[] paths)
        {
            for (int i = 0; i < paths.Length; i++)
                path = Path.Combine(path, paths[i]);
            return TrimSlash(path);
        }
    }
}
