#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Quarelix.Core.Net;
using System.Collections;
using System.Net;
using System.Text;

#endregion

namespace Quarelix.Core.IO
{
    /// <summary>
    ///   File utilities
    /// </summary>
    public static class FileUtil
    {
        static Random random = new Random();

        /// <summary>
        ///   Create a folder named "T#######" with random number format to prevent conflicts with other sessions that are using /temp/ folder.
        /// </summary>
        /// <returns> 
        /// </returns>
        public static DirectoryInfo CreateRandomTempFolder(string tempRootFolder)
        {
            while(true)
            {
                try
                {
                    string foldername = "T" + random.Next(1000000, 9999999);
                    string folderfullname = Path.Combine(tempRootFolder, foldername);
                    if (!Directory.Exists(folderfullname))
                    {
                        Directory.CreateDirectory(folderfullname);
                        var tmpFolder = new DirectoryInfo(folderfullname);
                        return tmpFolder;
                    }
                }
                catch (IOException) when (Directory.Exists(tempRootFolder))
                { 
                    // a file of that name is in the way: try it again
                }
            }
        }
        static readonly FileTagReplacer fileTagReplacer;

        /// <summary>
        ///   Static constructor
        /// </summary>
        static FileUtil()
        {
            var htSpecialFolders = FileTagReplacer.GetDefaultSpecialFolders();
            htSpecialFolders["ProgramFilesx86"] = TrimSlash(ProgramFilesx86Path());
            htSpecialFolders["ComputerName"] = Dns.GetHostName();
            htSpecialFolders["IPAddress"] = get(() => NetUtils.LocalIPAddress().ToString());
            htSpecialFolders["Domain"] = get(() => NetUtils.DomainName());
            htSpecialFolders["FQDN"] = get(() => NetUtils.GetFQDN());

            FileInfo exeFile = new FileInfo(Application.ExecutablePath);
            htSpecialFolders["ExeFolder"] = TrimSlash(exeFile.Directory.FullName);
            htSpecialFolders["ExeName"] = Path.GetFileNameWithoutExtension(exeFile.Name); // exclude extension
            htSpecialFolders["StartupFolder"] = TrimSlash(Application.StartupPath);

            fileTagReplacer = new FileTagReplacer(htSpecialFolders);
        }

        static string get(Func<string> func)
        {
            string value;
            try
            {
                value = func();
            }
            catch
            {
                value = "";
            }
            return value;
        }

        static string TrimSlash(string path)
        {
            if (path == null)
                return path;
            return path.TrimEnd(Path.DirectorySeparatorChar);
        }

        /// <summary>
        ///   Gets the list of special folders that are actually present on the computer
        /// </summary>
        /// <typeparam name="T"> The formatter </typeparam>
        /// <returns> List of formatters of folders where folder exists </returns>
        public static List<T> GetSpecialFolders<T>() where T : SpecialFolder, new()
        {
            return fileTagReplacer.GetSpecialFolders<T>();
        }

        /// <summary>
        ///   Replaces any special folders into the appropriate tagged names
        /// </summary>
        /// <param name="filename"></param>
        /// <returns> Filename with a tagged (if possible) path </returns>
        public static string RevertPath(string filename)
        {
            return fileTagReplacer.RevertPath(filename);
        }

        /// <summary>
        ///   Any filenames that contain the pattern "_k." are modified to include the next available number.
        /// For instance test_k.txt becomes test.txt and if test.txt already exists then it will become test_0.txt, then test_1.txt and so on.
        /// </summary>
        /// <param name="filename"> </param>
        /// <returns> </returns>
        public static FileInfo replace_k(string filename)
        {
            return fileTagReplacer.Replace_k(filename);
        }

        /// <summary>
        /// Choose a number for * based on the format inbetween the first and the last * chars. 
        /// test_*d*.txt becomes test_0.txt then test_1.txt, etc.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="startAt"></param>
        /// <returns></returns>
        public static FileInfo replaceCustomFormat(string filename, int startAt)
        {
            return fileTagReplacer.ReplaceCustomFormat(filename, startAt);
        }

        /// <summary>
        ///   Any filenames that contain the pattern "_k." are modified to include the next available number.
        /// For instance test_k.txt becomes test.txt and if test.txt already exists then it will become test_0.txt, then test_1.txt and so on.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="startAt"></param>
        /// <returns></returns>
        public static FileInfo replace_k(string filename, int startAt)
        {
            return fileTagReplacer.Replace_k(filename, startAt);
        }

        public static FileInfo replace_k(string filename, int startAt, bool findExistingFileWithMaxK)
        {
            return fileTagReplacer.Replace_k(filename, startAt, findExistingFileWithMaxK);
        }

        public static string toString(string s, int k, DateTime date, DateTime? localTime = null)
        {
            return fileTagReplacer.ToString(s, k, date, localTime);
        }

        public static string toString(string s, DateTime date, DateTime? localTime = null)
        {
            return fileTagReplacer.ToString(s, date, localTime);
        }

        public static string toString(string s, DateTime date, Dictionary<char, DateTime> dict, Dictionary<string, string> tagMap = null)
        {
            return fileTagReplacer.ToString(s, date, dict, tagMap);
        }

        static readonly char[] ReservedChars = new char[] { '\\', '/', ':', '*', '?', '\"', '<', '>', '|' };
        static readonly char[] ReservedCharsFullname = new char[] { '*', '?', '\"', '<', '>', '|' };

        /// <summary>
        ///   Replaces any occurrences of special characters into a specific string
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="with"></param>
        /// <returns> Filename with special characters replaced with the specified contents </returns>
        public static string ReplaceReservedCharsWith(string filename, string with, bool fullname = false)
        {
            var reserved = fullname ? ReservedCharsFullname : ReservedChars;
            if (with.Length == 1) // no need to call Replace(string, string) if only a single char
            {
                char ch = with[0];
                for (int i = 0; i < reserved.Length; i++)
                    filename = filename.Replace(reserved[i], ch);
            }
            else
            {
                for (int i = 0; i < reserved.Length; i++)
                    filename = filename.Replace(reserved[i] + "", with);
            }
            return filename;
        }

        /// <summary>
        ///   Looks through several common folders for a specific file.
        /// Searched locations include: the user's roaming application data folder, its parent, the executable folder, that folder's parent, 
        ///     and the current directory.
        /// </summary>
        /// <param name="filenames"></param>
        /// <param name="throwException"></param>
        /// <param name="blurb"> message used in exception </param>
        /// <returns> A reference to the discovered file </returns>
        /// <exception cref="ArgumentException">Is thrown if file is not found and throwException is true </exception>
        public static FileInfo FindFile(IEnumerable<string> filenames, bool throwException = true, string blurb = null)
        {
            Hashtable ht = FileTagReplacer.GetDefaultSpecialFolders();
            string roaming = (string)ht[FileTagReplacer.UserRoamingAppData];

            // alternate locations bin, worspace, and debug for debugging mode
            FileInfo fi = new FileInfo(Application.ExecutablePath);
            string[] folders = new string[] { roaming, Path.GetDirectoryName(roaming), fi.Directory.FullName, fi.Directory.Parent.FullName, Directory.GetCurrentDirectory() };

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(blurb);
            FileInfo found = null;
            foreach (string folder in folders)
            {
                foreach (string filename in filenames)
                {
                    var file = new FileInfo(Path.Combine(folder, filename));
                    if (File.Exists(file.FullName))
                    {
                        found = file;
                        break;
                    }
                    sb.Append("\n" + file.FullName);
                }
                if (found != null)
                    break;
            }
            if (throwException && found == null)
                throw new ArgumentException(sb.ToString());
            return found;
        }

        public static string ProgramFilesx86Path()
        {
            if (IntPtr.Size == 8 || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)") + Path.DirectorySeparatorChar;
            }

            return Environment.GetEnvironmentVariable("ProgramFiles") + Path.DirectorySeparatorChar;
        }
    }
}
