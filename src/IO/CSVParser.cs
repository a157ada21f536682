using System;
using System.Collections;
using System.Text;
using System.IO;

namespace Quarelix.Core.IO
{
    /// <summary>
    /// <p>This is a csv parser made in C#.</p>
    /// <p>Examples are :
    /// <list type="bullet">
    /// <item>
    /// <code>
    /// CSVParser.parse(s); (where s is a string)
    /// </code>
    /// </item>
    /// <item>
    /// <code>
    /// CSVParser.parse(f); (where f is a FileInfo object that contains the full path to the file)
    /// </code>
    /// </item>
    /// </list>
    /// </p>
    /// </summary>
    /// 
    public static class CSVParser
    {
        /// <summary>
        ///This method returns a jagged array of strings parsed from a CSV file assuming that a comma is the delimiter and encoding is UTF8
        /// </summary>
        /// <param name="file">This is the csv file to parse</param>
        /// <returns></returns>
        public static string[][] parse(FileInfo file)
        {
            return parse(file, ',');
        }

        /// <summary>
        /// This method returns a jagged array of strings parsed from a string assuming that a comma is the delimiter and double quote the text qualifier
        /// </summary>
        /// <param name="s">This is the string to parse</param>
        /// <returns></returns>
        public static string[][] parse(string s)
        {
            return parse(s, ',', '"');
        }

        /// <summary>
        /// This method returns a jagged array of strings parsed from a CSV file using provided delimiter and specified file encoding
        /// </summary>
        /// <param name="file">This is the csv file to parse</param>
        /// <param name="delim">This is the delimiting character</param>
        /// <param name="enc">This is the csv file text encoding</param>
        /// <returns></returns>
        public static string[][] parse(FileInfo file, char delim, System.Text.Encoding enc=null)
        {
        	if (enc == null) enc = Encoding.UTF8;
            using (var fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (StreamReader sr = new StreamReader(fs, enc))
            {
                string text = sr.ReadToEnd().Trim('\n');
                sr.Close();
                return parse(text, delim, '"');
            }
        }

        /// <summary>
        /// This method returns a jagged array of strings parsed from a string using specified delimiting character from args 
        /// </summary>
        /// <param name="s">This is the string to parse</param>
        /// <param name="delim">This is the delimiting character</param>
        /// <param name="quote">This is the character for the text qualifier</param>
        /// <returns></returns>
        public static string[][] parse(string s, char delim, char quote = '"')
        {
            if (s.Length == 0) return new string[][] { } ;

            StringBuilder buff = new StringBuilder();
            ArrayList lines=new ArrayList();
            ArrayList words=new ArrayList();

            bool quoted = false;
            char last = '\n';

            for (int i=0; i <= s.Length; i++) 
            {
				char c = '\n';
				if (i == s.Length)
				{
				    // could have stray empty last line
				    if (last == '\n')
				    {
				        break;
				    }
				}
				else
					c = s[i];

                if (c == '\r')
                {
                    continue;
                }

                last = c;

                if (c == quote) 
                {
                    int n = i+1;
					char nextChar = n < s.Length ? s[n]:'x';

                    if (quoted) 
                    {
                        if (nextChar == quote) 
                        {
                            buff.Append(c); i++;
                        } 
                        else 
                        {
                            quoted = false;
                        }
                    } 
                    else 
                    {
                        if (buff.Length == 0) 
                        {
                            quoted = true;
                        } 
                        else 
                        {
                            buff.Append(c);
                            if (nextChar == quote) i++;
                        }
                    }
                } 
                else if (c == '\n') 
                {
                    if (quoted) 
                    {   
                        buff.Append(c);
                    } 
                    else 
                    {
                        string word = buff.ToString();
                        words.Add(word);

                        lines.Add(words);
                        buff=new StringBuilder();
                        words = new ArrayList();
                    }
                } 
                else if (c==delim) 
                {
                    if (quoted) 
                    {
                        buff.Append(c);
                    } 
                    else 
                    {
                        string word =buff.ToString();
                        words.Add(word);
                        buff=new StringBuilder();
                    }
                } 
                else 
                {
                    // ignore leading blanks
                    if (buff.Length!=0 || (c!=' ' && c!='\t')) buff.Append(c);
                }
            }

            if (buff.Length>0) 
            {
                words.Add(buff.ToString());
                lines.Add(words);
            }

            // convert from array lists to arrays
            string[][] result = new string[lines.Count][];

            for (int i=0; i < lines.Count; i++) 
            {
                words = (ArrayList)lines[i];
                string[] temp = new string[words.Count];
                for (int j=0;j<words.Count;j++) 
                {
                    temp[j]=((string) words[j]).Trim();
                }
                result[i]=temp;
            }

            return result;
        }
    }
}
