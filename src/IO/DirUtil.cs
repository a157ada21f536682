/*
 * Finds folders that match wildcard path patterns, compares and converts local paths to UNC form,
 * maps files from one root folder onto another, and filters file names by wildcard patterns.
 * GetFoldersByPattern splits its input into separate patterns and expands each one, one path
 * segment at a time, with Directory.GetDirectories. AreEqual, GetCommonSubpath and FindUNCPaths
 * all rely on GetUNCPath, which asks WMI about the drive and then rebuilds the folder names below
 * the root with Recombine. GetFiles turns each '|'-separated pattern into a regex through
 * FindFilesPatternToRegex and yields the names that match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Management;
using Quarelix.Core.Interop.Excel;
using Quarelix.Core.Utils;

namespace Quarelix.Core.IO
{
    /// <summary>
    /// Holds a check that throws a plain Exception when two spellings of a recursive pattern
    /// disagree.
    /// </summary>
    public class DirUtilUnitTest
    {
        public static void TestGetFoldersByPattern()
        {
            // This pattern ends in "png**", so the last segment contains "**" but is not equal to
            // it.
            var s1 = DirUtil.GetFoldersByPattern(@"C:\\temp\\i?ages*\png**\");
            // This pattern ends in "png\**", so "**" is its own last segment.
            var s2 = DirUtil.GetFoldersByPattern(@"C:\\temp\\i?ages*\png\**\");
            // The two lists must have the same length and the same entries in the same order.
            if (s1.Count != s2.Count) throw new Exception();

            for (int i=0; i < s1.Count; i++)
                if (s1[i] != s2[i]) throw new Exception();
        }
    }

    public static class DirUtil
    {
        /// <summary>
        /// The first of these characters marks where the fixed directory prefix of a pattern ends.
        /// </summary>
        private static readonly char[] wildcards = new char[] { '*', '?' };
        private static readonly char[] seps = new char[] { '\\', '/' };

        /// <param name="folder">search pattern that allows custom wildcards</param>
        public static List<string> GetFoldersByPattern(string folder, bool throwException = false)
        {
            List<string> folders = new List<string>();

            string pattern;
            string[] patns = folder.Split(new char[] { '|', '\r', '\n', }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string pat in patns)
            {
                pattern = pat;
                GetFoldersByPatternInternal(pattern, throwException, folders);
            }

            return folders;
        }

        private static void GetFoldersByPatternInternal(string folder, bool throwException, List<string> folders)
        {
            // The pattern is split into a fixed existing directory (dir) and the wildcard segments
            // after it (pattern).
            if (String.IsNullOrWhiteSpace(folder)) return;

            string dir = "";
            string pattern = "";
            int i = folder.IndexOfAny(wildcards);
            if (i >= 0)
            {
                // The search for a separator starts at the first wildcard and goes back, so dir is
                // everything before the segment holding that wildcard. For example
                // "C:\data\img*\png\**" gives dir "C:\data" and pattern "img*\png\**".
                int j = folder.LastIndexOfAny(seps, i);
                // With no separator before the wildcard, the search starts at the current
                // directory.
                dir = j < 0 ? "." : folder.Substring(0, j);
                pattern = folder.Substring(j + 1);
            }
            else
            {
                // A pattern without wildcards is kept only if that folder exists.
                try
                {
                    if (Directory.Exists(folder)) folders.Add(folder);
                }
                catch
                {
                    if (throwException) throw;
                }

                return;
            }

            List<string> parts = new List<string>();
            string subFolder;
            // Empty and blank segments are dropped, so doubled or trailing separators don't add
            // levels.
            foreach (string part in pattern.Split(seps, StringSplitOptions.RemoveEmptyEntries))
            {
                subFolder = part;
                if (String.IsNullOrWhiteSpace(subFolder)) continue;
                parts.Add(subFolder);
            }
            List<string> dirs = new List<string>();
            try
            {
                if (Directory.Exists(dir)) dirs.Add(dir);
            }
            catch
            {
                if (throwException) throw;
            }

            // Errors from Directory.GetDirectories below are not caught, so they reach the caller
            // whatever throwException says.
            if (dirs.Count == 0) return;

            for (i=0; i < parts.Count; i++)
            {
                subFolder = parts[i];
                // Segments before the last one narrow dirs one level at a time. With
                // "img*\png\**", dirs becomes every img* child, then each img*\png under them, and
                // then the "**" step runs.
                if (i == parts.Count - 1)
                {
                    // When the last segment is exactly "**", each remaining folder is added
                    // together with all of its descendants.
                    if (subFolder == "**")
                    {
                        foreach (string folder2 in dirs)
                        {
                            dir = folder2;
                            string[] subFolders = Directory.GetDirectories(dir, subFolder, SearchOption.AllDirectories);
                            folders.Add(dir);
                            folders.AddRange(subFolders);
                        }
                    }
                    else
                    {
                        // A last segment such as "png**" is matched against the direct children
                        // only, and each match is then added with every folder below it.
                        bool recursive = subFolder.IndexOf("**") >= 0;
                        foreach (string folder2 in dirs)
                        {
                            dir = folder2;
                            string[] subFolders = Directory.GetDirectories(dir, subFolder, SearchOption.TopDirectoryOnly);

                            if (recursive)
                            {
                                foreach (string folder3 in subFolders)
                                {
                                    folders.Add(folder3);
                                    folders.AddRange(Directory.GetDirectories(folder3, "*", SearchOption.AllDirectories));
                                }
                            }
                            else
                                folders.AddRange(subFolders);
                        }
                    }
                }
                else
                {
                    List<string> dirs2 = new List<string>();
                    foreach (string folder2 in dirs)
                    {
                        dir = folder2;
                        string[] subFolders = Directory.GetDirectories(dir, subFolder, SearchOption.TopDirectoryOnly);
                        dirs2.AddRange(subFolders);
                    }
                    // If no child matches a segment, dirs becomes empty and no folders are added.
                    dirs = dirs2;
                }
            }
        }

        /// <returns></returns>
        public static bool AreEqual(string path1, string path2)
        {
            string path1a = path1.TrimEnd('\\', '/');
            string path2a = path2.TrimEnd('\\', '/');
            bool equals = string.Compare(path1a, path2a, true) == 0;
            if (equals) return equals;

            string path1U = GetUNCPath(path1).TrimEnd('\\', '/');
            string path2U = GetUNCPath(path2).TrimEnd('\\', '/');
            equals = string.Compare(path1U, path2U, true) == 0;
            if (equals) return equals;

            Uri uri1 = new Uri(path1U.ToLower());
            Uri uri2 = new Uri(path2U.ToLower());
            equals = uri1 == uri2;
            return equals;
        }

        /// <param name="root1">local root folder</param>
        /// <param name="root2">snapshot root folder</param>
        /// <param name="root1File">a file below root1</param>
        /// <returns>the matching file path below root2</returns>
        public static string GetSnapshotFile(string root1, string root2, string root1File)
        {
            DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(root1File));
            List<string> subfolders = new List<string>();
            subfolders.Add(Path.GetFileName(root1File));

            while (dir != null && !AreEqual(dir.FullName, root1))
            {
                string name = dir.Name;
                subfolders.Add(name);
                dir = dir.Parent;
            }

            string outFile = root2;
            for (int i=subfolders.Count-1; i >= 0; i--)
                outFile = Path.Combine(outFile, subfolders[i]);

            return outFile;
        }

        /// <summary>convert "C:\foo" to "\\serverName\c$\foo" // c:\foo\ --> \\serverName\c$\foo\  // c:\foo/ --> \\serverName\c$\foo/ //c:/foo --> \\serverName\c$\foo</summary>
        public static string GetUNCPath(string path)
        {
            // Records whether the input ended in a separator, so the result can keep or drop one
            // to match.
            char sep = Path.DirectorySeparatorChar;
            char last = path.Length > 0 ? path[path.Length-1] : ' ';
            bool trailingSep = last=='\\' || last=='/';
            // A single trailing separator makes DirectoryInfo treat the last name as a folder.
            path = path.TrimEnd('\\', '/') + sep;

            DirectoryInfo dirInfo = new DirectoryInfo(path);
            string rootPath = dirInfo.Root.FullName.TrimEnd('\\');

            // A root that already starts with "\\" is a UNC root and skips the WMI lookup.
            if (!rootPath.StartsWith(@"\\"))
            {

                ManagementObject root = new ManagementObject();
                try
                {
                    root.Path = new ManagementPath(string.Format("Win32_LogicalDisk='{0}'", rootPath));

                    // WMI DriveType 4 is a network drive, whose ProviderName is the mapped share.
                    // Any other drive becomes the administrative share on this machine, so "C:"
                    // turns into "\\<host>\C$\".
                    if (Convert.ToUInt32(root["DriveType"]) == 4)
                        rootPath = Convert.ToString(root["ProviderName"]);
                    else
                        rootPath = @"\\" + Dns.GetHostName() + @"\" + rootPath.TrimEnd(':') + "$\\";
                }
                finally
                {
                    if (root != null) root.Dispose();
                }
            }
            
            
            // Rebuilds the path from the new root and the folder names below the original root.
            string ret = Recombine(rootPath, dirInfo);
            if (trailingSep)
            {
                if (ret[ret.Length-1] != sep)
                    ret += sep;
            }
            else
                ret = ret.TrimEnd('\\', '/');
            
            return ret;
        }

        /// <param name="unc">If true call GetUNCPath on both path1 and path2</param>
        /// <returns></returns>
        public static string GetCommonSubpath(string path1, string path2, bool unc=true)
        {
            if (unc)
            {
                path1 = GetUNCPath(path1);
                path2 = GetUNCPath(path2);
            }
            string[] p1parts = path1.Split('\\', '/');
            string[] p2parts = path2.Split('\\', '/');

            int n = Math.Min(p1parts.Length, p2parts.Length);
            string common = null;
            for (int i=0; i < n; i++)
            {
                bool equal = String.Compare(p1parts[i], p2parts[i], true) == 0;
                if (equal)
                {
                    if (common == null)
                    {
                        common = p1parts[i];
                        // A drive segment "C:" becomes "C:\" so that Path.Combine makes "C:\x" and
                        // not the drive-relative "C:x".
                        if (common.EndsWith(":")) common = common + "\\";
                    }
                    else if (common.Trim('\\', '/').Length == 0)
                        common += Path.DirectorySeparatorChar + p1parts[i]; // keeps the leading separators of a network or rooted path
                    else
                        common = Path.Combine(common, p1parts[i]);
                }
                else
                {
                    break;
                }
            }
            return common;
        }
        
        private static string Recombine(string root, DirectoryInfo d)
        {
            // The stack reverses the bottom-up walk, so names are added from the top down. The
            // root itself has no parent, so it is never pushed.
            Stack stack = new Stack();
            while (d.Parent != null)
            {
                stack.Push(d.Name);
                d = d.Parent;
            }

            while (stack.Count > 0)
            {
                root = Path.Combine(root, (string)stack.Pop());
            }
            return root;
        }
        /// <summary>
        /// For each network drive, takes the two-character drive name such as "Z:" and maps it
        /// through GetUNCPath to the share path without a trailing separator.
        /// </summary>
        public static string[] FindUNCPaths()
        {
            DriveInfo[] ds = DriveInfo.GetDrives();
            List<string> paths = new List<string>();
            foreach (DriveInfo d in ds)
            {
                if (d.DriveType == DriveType.Network)
                {
                    DirectoryInfo dir = d.RootDirectory;
                    paths.Add(GetUNCPath(dir.FullName.Substring(0, 2)));
                }
            }
            return paths.ToArray();
        }

        /// <summary>
        /// Turns a file wildcard pattern into an anchored regex that ignores case.
        /// </summary>
        internal static class FindFilesPatternToRegex
        {
            private static Regex HasQuestionMarkRegEx = new Regex(@"\?", RegexOptions.Compiled);
            private static Regex IllegalCharactersRegex = new Regex("[" + @"\/:<>|" + "\"]", RegexOptions.Compiled);
            private static Regex CatchExtensionRegex = new Regex(@"^\s*.+\.([^\.]+)\s*$", RegexOptions.Compiled);
            private static string NonDotCharacters = @"[^.]*";
            public static Regex Convert(string pattern)
            {
                if (pattern == null)
                {
                    throw new ArgumentNullException();
                }
                pattern = pattern.Trim();
                if (pattern.Length == 0)
                {
                    throw new ArgumentException("Pattern is empty.");
                }
                if (IllegalCharactersRegex.IsMatch(pattern))
                {
                    throw new ArgumentException("Patterns contains ilegal characters.");
                }
                // A three-letter extension with no '?' gets [^.]* appended. So "*.txt" becomes
                // "^.*\.txt[^.]*$", which matches "a.txt" and "a.txt1" but not "a.txt.bak".
                // "*.json" stays exact as "^.*\.json$".
                bool hasExtension = CatchExtensionRegex.IsMatch(pattern);
                bool matchExact = false;
                if (HasQuestionMarkRegEx.IsMatch(pattern))
                    matchExact = true;
                else if (hasExtension)
                    matchExact = CatchExtensionRegex.Match(pattern).Groups[1].Length != 3;
                string regexString = Regex.Escape(pattern);
                // Regex.Escape turns '*' into "\*" and '?' into "\?", and these two replaces turn
                // them back into ".*" and ".".
                regexString = "^" + Regex.Replace(regexString, @"\\\*", ".*");
                regexString = Regex.Replace(regexString, @"\\\?", ".");
                if (!matchExact && hasExtension)
                {
                    regexString += NonDotCharacters;
                }
                regexString += "$";
                Regex regex = new Regex(regexString, RegexOptions.Compiled | RegexOptions.IgnoreCase);
                return regex;
            }
        }

        public static IEnumerable<string> GetFiles(string searchPatterns, IList<string> names)
        {
            var patternsArray = searchPatterns.Split(new char[] { '|' },
                StringSplitOptions.RemoveEmptyEntries);
            var regexList = new List<Regex>();
            foreach (var item in patternsArray)
            {
                regexList.Add(DirUtil.FindFilesPatternToRegex.Convert(item));
            }
            foreach (string item in names)
            {
                // Each name is yielded at most once, at the first pattern it matches, and names
                // keep the order of the input list.
                for (int i = 0; i < regexList.Count; i++)
                {
                    if (regexList[i].IsMatch(item))
                    {
                        yield return item;
                        break;
                    }
                }
            }
        }
    }
}
