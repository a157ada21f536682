/*
 * Extension and static helpers for display text and for normalizing text. The helpers cover
 * byte-size labels, readable column titles, plural-aware message formatting, case and whitespace
 * cleanup, diacritic removal, ASCII and punycode conversion, and minimal HTML escaping. Most
 * methods are independent of each other. UnescapeHtml builds on the culture-aware Replace
 * overload, and ToSuperscript builds on Reverse. Pluralize first splits a format string into
 * literal and placeholder segments. It then rewrites the literal text that follows each numeric
 * placeholder, and only then passes the whole string to string.Format. The only shared state is
 * the constant thresholds and the urlChars array, and neither is ever modified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;          // for MethodBase
using System.Runtime.InteropServices;
using System.IO;
using System.Globalization;

namespace Quarelix.Core.Utils
{
    public static class StringEx
    {
        /// <summary>
        /// Binary units of 1024, 1024² and 1024³ bytes, which HumanReadableBytes uses as its
        /// thresholds.
        /// </summary>
        private const int BYTES_PER_KB = 1024;
        private const int BYTES_PER_MB = 1048576;
        private const int BYTES_PER_GB = 1073741824;

        /// <summary>
        /// Chooses the largest unit that the value reaches. For example, 1536 gives 1536/1024 =
        /// 1.5, shown as "1.5 KB", and 500 gives "500 bytes". Negative values are always below
        /// 1024, so they fall into the bytes branch.
        /// </summary>
        public static string HumanReadableBytes(long bytes)
        {
            if (bytes < BYTES_PER_KB) return bytes.ToString("n0") + " bytes";
            if (bytes < BYTES_PER_MB) return (1.0 * bytes / BYTES_PER_KB).ToString("n1") + " KB";
            if (bytes < BYTES_PER_GB) return (1.0 * bytes / BYTES_PER_MB).ToString("n1") + " MB";
            double d = 1.0 * bytes / BYTES_PER_GB;
            // In GB the number of decimals shrinks as the value grows, so the label stays short: 5
            // GB gives "5.00 GB", 50 GB gives "50.0 GB" and 500 GB gives "500 GB".
            return d.ToString(d < 10 ? "n2" : (d < 100 ? "n1" : "n0")) + " GB";           
        }

        /// <summary>
        /// Strips accents by decomposing each character into a base letter plus combining marks,
        /// then dropping those marks. For example, "é" becomes "e" followed by a non-spacing acute
        /// accent, and only the "e" is kept.
        /// </summary>
        public static string RemoveDiacritics(this string text)
        {
            string formD = text.Normalize(NormalizationForm.FormD);
            StringBuilder sb = new StringBuilder();
            foreach (char ch in formD)
            {
                UnicodeCategory uc = CharUnicodeInfo.GetUnicodeCategory(ch);
                if (uc != UnicodeCategory.NonSpacingMark) sb.Append(ch);
            }
            // Recomposes the result so that any remaining sequences are returned in composed form.
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        // from http://stackoverflow.com/questions/1879395/c-sharp-how-to-turn-a-string-into-a-stream
        // this simplies doing CopyStream(str.ToStream(), someStream)
        // because CopyStream takes a Stream argument, not a string argument
        public static Stream ToStream(this string s, Encoding encoding = null)
        {
            // Passing no encoding gives UTF-8. StreamWriter writes the encoding's preamble first,
            // so with this default the stream starts with a byte order mark.
            if (encoding == null) encoding = Encoding.UTF8;
            MemoryStream memStream = new MemoryStream();
            // The writer is flushed but never disposed, because disposing it would also close the
            // MemoryStream that is returned.
            StreamWriter strWriter = new StreamWriter(memStream, encoding);
            strWriter.Write(s);
            strWriter.Flush();
            // Rewinds the stream so that the caller reads from the first byte rather than from the
            // end of what was just written.
            memStream.Position = 0;
            return memStream;
        }

        /// <summary>
        /// Returns true when s is null, or when s matches value under the given comparison. By
        /// default the comparison ignores case and uses invariant-culture rules.
        /// </summary>
        public static bool IsNullOrEqual(this string s, string value, StringComparison sc = StringComparison.InvariantCultureIgnoreCase)
        {
            return null == s || 0 == string.Compare(s, value, sc);
        }

        /// <summary>
        /// Turns an identifier into a title by inserting spaces at case and digit boundaries,
        /// capitalizing the first character and turning underscores into spaces. For example,
        /// "NumberOfItems" becomes "Number Of Items", which the later replacement changes to
        /// "Number of Items".
        /// </summary>
        public static string PrettyText(this string colName)
        {
            if (null == colName) return null;

            StringBuilder strb = new StringBuilder();
            for (int x = 0; x < colName.Length; x++)
            {
                char ch = colName[x];
                // Past the end of the string, '?' stands in for the next characters. It is neither
                // a letter nor a digit, so no boundary test can fire at the end.
                char nextCh = x + 1 < colName.Length ? colName[x + 1] : '?';
                char afterNextCh = x + 2 < colName.Length ? colName[x + 2] : '?';
                
                strb.Append(strb.Length == 0 ? char.ToUpper(ch) : ch);
                
                if (char.IsLower(ch) && char.IsUpper(nextCh))
                {
                    // GoLang ==> Go Lang
                    strb.Append(" ");
                }
                else if (char.IsUpper(ch) && char.IsUpper(nextCh) && char.IsLower(afterNextCh))
                {
                    // An uppercase run followed by a capitalized word is split before that word's
                    // first letter. For example, "HTMLParser" becomes "HTML Parser", because the
                    // space goes after "L" when the next two characters are "P" and "a".
                    strb.Append(" ");
                }
                else if (char.IsDigit(ch) && char.IsUpper(nextCh))
                {
                    // 2PointOh ==> 2 PointOh
                    strb.Append(" ");
                }
            }
            // Underscores are replaced only after the loop, so they never count as boundaries and
            // never cause a space to be inserted. For example, "first_name" becomes "First name".
            strb.Replace('_', ' ');
            // The leading and trailing spaces in these patterns make only whole inner words
            // lowercase. A word at the start or end of the title keeps its capital.
            strb.Replace(" Of ", " of ");
            strb.Replace(" The ", " the ");
            strb.Replace(" By ", " by ");
            return strb.ToString();
        }

        /// <summary>
        /// A self-check that throws on the first mismatch. It covers (s), (es) and (ies) suffixes,
        /// slash pairs, suffixes in the middle of a word, format specifiers, several placeholders
        /// and non-numeric arguments.
        /// </summary>
        public static void TestPluralize()
        {
            string input = "Had {0} child(ren)";
            string expectedOutput = "Had 1 child";
            TestPluralize(input, expectedOutput, 1);

            input = "Had {0:n2} child(ren)";
            expectedOutput = "Had 1.00 child";
            TestPluralize(input, expectedOutput, 1.0);

            input = "Had {0:r} child(ren)";
            expectedOutput = "Had 1.23 children";
            TestPluralize(input, expectedOutput, 1.23);

            input = "Had {0:n2} child(ren)";
            expectedOutput = "Had 1.00 child";
            TestPluralize(input, expectedOutput, 1M);

            input = "Had {0} file(s)";
            expectedOutput = "Had 1 file";
            TestPluralize(input, expectedOutput, 1);

            input = "Had {0} file(s)";
            expectedOutput = "Had 2 files";
            TestPluralize(input, expectedOutput, 2);

            input = "Had {0} sheep";
            expectedOutput = "Had 1 sheep";
            TestPluralize(input, expectedOutput, 1);

            input = "Had {0} sheep";
            expectedOutput = "Had 2 sheep";
            TestPluralize(input, expectedOutput, 2);

            input = "Had {0} business(es)";
            expectedOutput = "Had 1 business";
            TestPluralize(input, expectedOutput, 1);

            input = "Had {0} business(es)";
            expectedOutput = "Had 2 businesses";
            TestPluralize(input, expectedOutput, 2);

            input = "Had {0} cherry(ies)";
            expectedOutput = "Had 1 cherry";
            TestPluralize(input, expectedOutput, 1);

            input = "Had {0} cherry(ies)";
            expectedOutput = "Had 2 cherries";
            TestPluralize(input, expectedOutput, 2);

            input = "Had {0} calf/calves";
            expectedOutput = "Had 1 calf";
            TestPluralize(input, expectedOutput, 1);

            input = "Had {0} calf/calves";
            expectedOutput = "Had 2 calves";
            TestPluralize(input, expectedOutput, 2);

            input = "Had {0} son(s)-in-law";
            expectedOutput = "Had 1 son-in-law";
            TestPluralize(input, expectedOutput, 1);

            input = "Had {0} son(s)-in-law";
            expectedOutput = "Had 2 sons-in-law";
            TestPluralize(input, expectedOutput, 2);

            input = "Had {0} able seaman/seamen";
            expectedOutput = "Had 1 able seaman";
            TestPluralize(input, expectedOutput, 1);

            input = "Had {0} able seaman/seamen";
            expectedOutput = "Had 2 able seamen";
            TestPluralize(input, expectedOutput, 2);

            input = "Had {0} sheep, {1} goat(s)";
            expectedOutput = "Had 1 sheep, 2 goats";
            TestPluralize(input, expectedOutput, 1, 2);

            string input2 = "Downloading vendor files{0} had {1} error(s) on {2} file(s).";
            string expectedOutput2 = "Downloading vendor files XYZ had 1 error on 1 file.";
            string expectedOutput3 = "Downloading vendor files XYZ had 2 errors on 1 file.";
            string expectedOutput4 = "Downloading vendor files XYZ had 1 error on 2 files.";
            string expectedOutput5 = "Downloading vendor files XYZ had 2 errors on 2 files.";
            
            TestPluralize(input2, expectedOutput2, " XYZ", 1, 1);
            TestPluralize(input2, expectedOutput3, " XYZ", 2, 1);
            TestPluralize(input2, expectedOutput4, " XYZ", 1, 2);
            TestPluralize(input2, expectedOutput5, " XYZ", 2, 2);

            input = "file '{0}' had {1} error(s).";
            expectedOutput = "file 'ABC' had 5 errors.";
            TestPluralize(input, expectedOutput, "ABC", 5);
    
            input = "set '{0}' to SQL had {1} file(s) with a total of {2} error(s).";
            expectedOutput = "set 'ABC' to SQL had 3 files with a total of 4 errors.";
            TestPluralize(input, expectedOutput, "ABC", 3, 4);

            input = "file '{0}' had {1} error(s) loading to SQL table {2}.";
            expectedOutput = "file 'ABC' had 0 errors loading to SQL table DEF.";
            TestPluralize(input, expectedOutput, "ABC", 0, "DEF");

            input = "email failed with {0} error(s). First error message: {1}";
            expectedOutput = "email failed with 3 errors. First error message: ABC";
            TestPluralize(input, expectedOutput, 3, "ABC");
        }

        /// <summary>
        /// Throws with the input, the expected text and the actual text, so that a failing case can
        /// be identified from the message alone.
        /// </summary>
        private static void TestPluralize(string input, string expectedOutput, params object[] counts)
        {
            string output = input.Pluralize(counts);
            if (output != expectedOutput) throw new Exception("input: " + input + " expected: " + expectedOutput + " got: " + output);
        }

        /// <summary>
        /// Formats s with counts, choosing singular or plural word forms from the numeric argument
        /// of the placeholder that precedes them. For example, with "Had {0} file(s)" and 2, the
        /// segments are "Had ", "{0}" and " file(s)". Because 2 is not 1, "(s)" becomes "s", giving
        /// "Had {0} files", and string.Format then yields "Had 2 files".
        /// </summary>
        public static string Pluralize(this string s, params object[] counts)
        {
            List<string> strs = new List<string>();
            int numFormatChars = 0;
            {
                // Splits s into literal runs and brace-delimited placeholder tokens, keeping them
                // in their original order in strs.
                string buffer = "";
                for (int x = 0; x < s.Length; x++)
                {
                    char ch = s[x];
                    if (ch == '{')
                    {
                        int closeIndex = -1;
                        for (int y = x + 1; y < s.Length; y++)
                        {
                            char ch2 = s[y];
                            if (ch2 == '}')
                            {
                                closeIndex = y;
                                break;
                            }
                        }
                        if (closeIndex >= 0)
                        {
                            numFormatChars++;

                            if (buffer.Length > 0) strs.Add(buffer);
                            strs.Add(s.Substring(x, closeIndex - x + 1));
                            x = closeIndex;
                            buffer = "";
                        }
                        else
                        {
                            // A "{" with no later "}" is kept as literal text.
                            buffer += ch;
                        }
                    }
                    else
                    {
                        buffer += ch;
                    }
                }
                // Text with no placeholders is returned exactly as given, without calling
                // string.Format.
                if (numFormatChars == 0) return s;
                if (buffer.Length > 0) strs.Add(buffer);
            }

            for (int x2 = 0; x2 < strs.Count; x2++)
            {
                string str = strs[x2];                
                // Only placeholder tokens drive pluralization. Literal segments are skipped here
                // and edited only by the inner loop below.
                if (str.Length == 0 || str[0] != '{' || str[str.Length-1] != '}')
                    continue;

                int y2;
                int numDigits = 0;
                // Reads the leading index digits only, so "{0:n2}" yields index 0 and the format
                // part is ignored.
                for (y2=1; y2<str.Length; y2++)
                {
                    char ch = str[y2];
                    if (ch < '0' || ch > '9') 
                    {
                        break;
                    }
                    numDigits++;
                }
                if (numDigits == 0) 
                    continue;

                int placeHolderNum = int.Parse(str.Substring(1, numDigits));
                // Placeholders without a matching argument, or with a null argument, leave the
                // text around them unchanged.
                if (placeHolderNum >= counts.Length) 
                    continue;
                
                object count = counts[placeHolderNum];
                if (null == count) 
                    continue;

                bool ok = false;
                // ok is true when the count equals one, which selects the singular form. Arguments
                // that are not numeric, such as strings, skip the word rewrite entirely.
                if (count is int) ok = 1 == (int)count;
                else if (count is double) ok = 1.0 == (double)count;
                else if (count is float) ok = 1f == (float)count;
                else if (count is decimal) ok = 1.0M == (decimal)count;
                else if (count is byte) ok = 1 == (byte)count;
                else if (count is sbyte) ok = 1 == (sbyte)count;
                else if (count is short) ok = 1 == (short)count;
                else if (count is ushort) ok = 1 == (ushort)count;
                else if (count is uint) ok = 1 == (uint)count;
                else if (count is long) ok = 1 == (long)count;
                else if (count is ulong) ok = 1 == (ulong)count;
                else continue;

                // Rewrites the literal segments after this placeholder, up to the next segment
                // that contains "{". Each count therefore governs only the words before the next
                // placeholder, as in "{0} sheep, {1} goat(s)".
                for (int y3 = x2+1; y3<strs.Count; y3++)
                {
                    string next = strs[y3];
                    if (next.IndexOf('{') >= 0) break;

                    // Words are split on single spaces only. Joining them back with spaces keeps
                    // the original spacing.
                    string[] parts = next.Split(' ');
                    for (int y4=0; y4<parts.Length; y4++)
                    {
                        string word = parts[y4];
                        int openParenIndex = word.IndexOf('(');
                        int closeParenIndex = word.IndexOf(')', openParenIndex+1);
                        if (openParenIndex >= 0 && closeParenIndex >= 0)
                        {
                            string first = word.Substring(0, openParenIndex);
                            string second = word.Substring(closeParenIndex + 1);

                            char ch1 = first.Length > 0 ? first[first.Length-1] : ' ';                            
                            // For the singular form the parenthesized suffix is dropped, and for
                            // the plural form it is inserted: "son(s)-in-law" gives "son-in-law"
                            // or "sons-in-law".
                            string middle = ok ? "" : word.Substring(openParenIndex + 1, closeParenIndex - openParenIndex - 1);

                            // For the "y" to "ies" change, the trailing y is removed before the
                            // suffix is added: "cherry(ies)" with 2 gives "cherr" + "ies" =
                            // "cherries".
                            if ((ch1 == 'y' || ch1 == 'Y') && string.Compare(middle, "ies", true) == 0)
                            {
                                first = first.TrimEnd('y', 'Y');                                
                            }
                            parts[y4] = first + middle + second;
                        }
                        else
                        {
                            int slashIndex = word.IndexOf('/');
                            // Treats "singular/plural" as a pair unless the word contains ":", "<"
                            // or ">". For example, "calf/calves" gives "calf" for 1 and "calves"
                            // otherwise.
                            if (slashIndex >= 0 && word.IndexOfAny(urlChars) < 0)
                            {
                                // "calf/calves"
                                parts[y4] = ok ? word.Substring(0, slashIndex) : word.Substring(slashIndex + 1);
                            }                            
                        }                         
                    }
                    strs[y3] = string.Join(" ", parts);
                }
            }

            StringBuilder strb = new StringBuilder();
            for (int x3=0; x3<strs.Count; x3++) strb.Append(strs[x3]);
            s = strb.ToString();
            // The placeholders are still in the rebuilt string, so formatting happens only after
            // every word has been rewritten.
            s = string.Format(s, counts);
            return s;
        }

        /// <summary>
        /// Characters that mark a slashed word as something other than a singular/plural pair, and
        /// so leave it untouched.
        /// </summary>
        static char[] urlChars = new char[] { ':', '<', '>' };

        public static string Format2(this string s, params object[] args)
        {
            return string.Format(s, args);
        }

        /// <summary>
        /// Capitalizes every letter that comes first or follows any non-letter. For example,
        /// "o'neil-smith" becomes "O'Neil-Smith". Other letters keep their case, so "hELLO" becomes
        /// "HELLO".
        /// </summary>
        public static string ToProperCase(this string s)
        {
            // https://social.msdn.microsoft.com/Forums/en-US/17527c3c-15ed-4ba5-9b9e-14dfe91458cb/how-to-change-a-string-in-an-array-to-properr-case
            StringBuilder strb = new StringBuilder();
            bool nextUpper = true;
            foreach (char ch in s)
            {
                if (char.IsWhiteSpace(ch) || !char.IsLetter(ch))
                {
                    nextUpper = true;
                    strb.Append(ch);
                }
                else
                {
                    if (nextUpper)
                    {
                        strb.Append(char.ToUpper(ch));
                        nextUpper = false;
                    }
                    else strb.Append(ch);
                }
            }
            return strb.ToString();
        }

        /// <summary>
        /// Replaces every occurrence using the given comparison. The search resumes just past each
        /// match, so matches never overlap and the replacement text is never searched again.
        /// </summary>
        public static string Replace(this string str, string oldValue, string newValue, StringComparison comparison)
        {
            StringBuilder sb = new StringBuilder();

            int previousIndex = 0;
            int index = str.IndexOf(oldValue, comparison);
            while (index != -1)
            {
                sb.Append(str.Substring(previousIndex, index - previousIndex));
                sb.Append(newValue);
                index += oldValue.Length;

                previousIndex = index;
                index = str.IndexOf(oldValue, index, comparison);
            }
            sb.Append(str.Substring(previousIndex));

            return sb.ToString();
        }

        /// <summary>
        /// Replaces oldValue only where it is not bordered by word characters. For example, with
        /// "cat catalog", "cat" and "dog", and letters as word characters, the first match is
        /// replaced. The second match is followed by "a", so it is kept, giving "dog catalog".
        /// </summary>
        public static string ReplaceWholeWordsOnly(this string str, string oldValue, string newValue, StringComparison comparison, Func<char, bool> isWordChar)
        {
            StringBuilder sb = new StringBuilder();

            int previousIndex = 0;
            int index = str.IndexOf(oldValue, comparison);
            while (index != -1)
            {
                sb.Append(str.Substring(previousIndex, index - previousIndex));

                // The character before the match is read from the output built so far, so at the
                // start of the string the match always counts as bordered.
                bool replace = sb.Length == 0 || !isWordChar(sb[sb.Length - 1]);
                if (replace)
                {
                    int indexAfter = index + oldValue.Length;
                    replace = indexAfter == str.Length || !isWordChar(str[indexAfter]);
                }
                if (replace)
                {
                    sb.Append(newValue);
                    index += oldValue.Length;

                    previousIndex = index;
                } 
                else
                {
                    // For a rejected match, previousIndex stays at the match, so the next copy
                    // step writes the original text back out.
                    previousIndex = index;
                    index += oldValue.Length;
                }
                index = str.IndexOf(oldValue, index, comparison);
            }
            sb.Append(str.Substring(previousIndex));

            return sb.ToString();
        }

        /// <summary>
        /// Splits s and trims each part. With removeEmpties, Split already drops empty entries, but
        /// whitespace-only entries become empty only after trimming. For example, " a , ,b" on ","
        /// gives "a" and "b".
        /// </summary>
        public static string[] SplitAndTrim(this string s, bool removeEmpties, params char[] splitChars)
        {
            var splitOptions = removeEmpties ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None;
            string[] parts = s.Split(splitChars, splitOptions);

            int numEmpty = 0;
            for (int x = 0; x < parts.Length; x++)
            {
                string s2 = parts[x].Trim();
                parts[x] = s2;
                if (0 == s2.Length) numEmpty++;
            }

            // The pass that removes entries runs only if trimming produced empties, so the common
            // case returns the split array itself.
            if (numEmpty > 0 && removeEmpties)
            {
                string[] parts2 = new string[parts.Length - numEmpty];
                int y = 0;
                for (int x = 0; x < parts.Length; x++)
                {
                    string s2 = parts[x];
                    if (s2.Length > 0)
                        parts2[y++] = s2;
                }
                parts = parts2;
            }
            return parts;
        }

        /// <summary>
        /// Defaults to removing empty entries.
        /// </summary>
        public static string[] SplitAndTrim(this string s, params char[] splitChars)
        {
            return SplitAndTrim(s, true, splitChars);
        }


        /// <summary>
        /// Returns the character count of the longest line. "\r" is not counted, so "\r\n" and "\n"
        /// both end a line. For example, "ab\r\ncde" gives 3, and null gives 0.
        /// </summary>
        public static int LongestLine(this string s)
        {
            if (null == s) return 0;
            int longest = 0;
            int col = 0;
            foreach (char ch in s)
            {
                if (ch == '\r') 
                {
                }
                else if (ch == '\n') 
                { 
                    if (col > longest) longest = col;
                    col = 0;
                }
                else
                {
                    col++;
                }
            }
            // The last line has no terminator, so it is checked after the loop.
            if (col > longest) longest = col;

            return longest;
        }

        public static string Clean(this string s, string joinStr = " ", params char[] separators)
        {
            // remove leading and trailing whitespace
            // including newlines: note that many editors will not strip trailing newlines

            if (null == separators || 0 == separators.Length) separators = new char[] { ' ' };
            s = s.Trim();
            // Collapsing runs of separators happens here: "  a   b " with the defaults becomes "a
            // b".
            string[] parts = s.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            return string.Join(joinStr, parts);
        }

        /// <summary>
        /// Decomposes s, then either keeps only ASCII characters or removes only combining marks,
        /// depending on skipNonConvertibleChars. Null and empty input both return "".
        /// </summary>
        public static string ConvertToAscii(this string unicodeStr, bool skipNonConvertibleChars = true)
        {
            if (string.IsNullOrEmpty(unicodeStr)) return "";
            string normalized = unicodeStr.Normalize(NormalizationForm.FormD);
            if (skipNonConvertibleChars)
            {
                // Accented letters keep their ASCII base letter after decomposition, and every
                // other character above 127 is dropped.
                return new string(normalized.ToCharArray().Where(c => c <= 127).ToArray());
            }
            
            // In this branch only combining marks are removed, so non-ASCII base characters remain
            // in the result.
            return new string(normalized.Where(c =>
            {
                UnicodeCategory uc = CharUnicodeInfo.GetUnicodeCategory(c);
                return uc != UnicodeCategory.NonSpacingMark;
            }).
            ToArray());
        }

        /// <summary>
        /// When inserting values into a spreadsheet, APS cannot normalize text to ascii
        /// so use this function to normalize the text ourself and encode non-ascii as puny code
        /// </summary>
        /// <param name="normalizedStr">This should lower-cased</param>
        /// <returns>returns normalized ascii text</returns>        
        public static string ConvertToPunyCode(this string normalizedStr)
        {
            // Copies ASCII characters through, drops combining marks, and converts each run of
            // consecutive non-ASCII characters to punycode as a single unit. The input is not
            // normalized here, so precomposed accented characters are encoded rather than
            // stripped.
            StringBuilder strb = new StringBuilder();
            StringBuilder untranslated = new StringBuilder();

            foreach (char ch in normalizedStr)
            {
                UnicodeCategory uc = CharUnicodeInfo.GetUnicodeCategory(ch);
                if (uc == UnicodeCategory.NonSpacingMark)
                {
                    continue;
                }
                if (ch <= 127)
                {
                    // A pending non-ASCII run is flushed before the ASCII character that ends it,
                    // so the output keeps its original order.
                    if (untranslated.Length > 0) {                             
                        strb.Append(ToPunyCode(untranslated.ToString()));
                        untranslated.Length = 0;
                    }
                    strb.Append(ch);
                }
                else
                {
                    untranslated.Append(ch);
                }
            }
            // Flushes a trailing non-ASCII run. When none is pending, ToPunyCode returns "" for
            // the empty buffer.
            strb.Append(ToPunyCode(untranslated.ToString()));
            return strb.ToString();
        }

        /// <summary>
        /// Encodes s with IdnMapping.GetAscii. Null and empty input return "".
        /// </summary>
        public static string ToPunyCode(this string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            try
            {
                IdnMapping mapping = new IdnMapping();
                return mapping.GetAscii(s);
            }
            catch (Exception ex)
            {                
                // Wraps the mapping failure, keeping it as the inner exception and naming the text
                // that could not be encoded.
                throw new Exception(string.Format("Cannot convert {0} to punycode.", s), ex);
            }
        }

        /// <summary>
        /// Escapes only angle brackets. Ampersands and quotes pass through unchanged.
        /// </summary>
        public static string EscapeHtml(this string s)
        {
            s = s.Replace("<", "&lt;");
            s = s.Replace(">", "&gt;");
            return s;
        }

        /// <summary>
        /// Converts HTML entities into characters.
        /// Supports: &nbsp;, &quot;, &amp;, &gt;, &lt; and character codes.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string UnescapeHtml(this string s)
        {
            // The named entities are matched regardless of case, so "&LT;" is also decoded.
            var comparison = StringComparison.InvariantCultureIgnoreCase;
            s = Replace(s, "&nbsp;", " ", comparison);
            s = Replace(s, "&quot;", "\"", comparison);
            s = Replace(s, "&gt;", ">", comparison);
            s = Replace(s, "&lt;", "<", comparison);

            StringBuilder sb = new StringBuilder();
            int pos = 0;

            // Decodes decimal character references such as "&#65;" into "A". Text between
            // references is copied through from pos.
            for (int index = 0; (index = s.IndexOf("&#", index)) >= 0; )
            {
                int i = s.IndexOf(";", index);

                if (i < 0)
                {
                    break;
                }

                bool numeric = true;
                for (int j = index + 2; j < i; j++)
                {
                    char ch = s[j];
                    if (ch < '0' || ch > '9')
                    {
                        numeric = false;
                        break;
                    }
                }
                // At least one digit is required. "&#;" and non-decimal forms such as "&#x41;" are
                // copied through unchanged, up to and including the ";".
                if (numeric && i > index + 2)
                {
                    sb.Append(s.Substring(pos, index - pos));
                    string entity = s.Substring(index + 2, i - (index + 2));

                    // a code point above U+FFFF takes two chars; one that is no code point is copied through
                    int code;
                    bool valid = int.TryParse(entity, out code) && code <= 0x10FFFF && (code < 0xD800 || code > 0xDFFF);
                    sb.Append(valid ? char.ConvertFromUtf32(code) : "&#" + entity + ";");
                }
                else
                {
                    string htmlEntity = s.Substring(pos, i + 1 - pos);
                    sb.Append(htmlEntity);
                }
                pos = i + 1;
                index = i + 1;
            }

            sb.Append(s.Substring(pos));
            // "&amp;" comes last, so that what it gives is not decoded again
            return Replace(sb.ToString(), "&amp;", "&", comparison);
        }

        /// <summary>
        /// Reverses the UTF-16 code units of s.
        /// </summary>
        public static string Reverse(string s)
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        // http://stackoverflow.com/questions/3466585/char-with-unicode-number

        public static string ToSuperscript(int n)
        {
            // Builds the digits from least significant to most significant, then reverses them.
            // For example, 42 gives "²⁴", which reverses to "⁴²". Zero and negative values never
            // enter the loop and return "".
            string s = "";
            while (n > 0)
            {
                int k = n % 10;
                n = n / 10;
                char ch;
                if (k == 0) ch = '⁰';
                else if (k == 1) ch = '¹';
                else if (k == 2) ch = '²';
                else if (k == 3) ch = '³';
                else if (k == 4) ch = '⁴';
                else if (k == 5) ch = '⁵';
                else if (k == 6) ch = '⁶';
                else if (k == 7) ch = '⁷';
                else if (k == 8) ch = '⁸';
                else ch = '⁹';
                s += ch;
            }
            return StringEx.Reverse(s);
        }
    }
}
