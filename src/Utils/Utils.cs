/*
 * Turns command-line tokens of the form -Name:Value into a typed settings object by reflecting
 * over the public fields and properties of T that carry ArgAttribute, and builds usage text from
 * the same attributes plus the defaults of a freshly constructed T. Parsing runs in two passes:
 * every token is first matched to a member and kept as an ArgEntry, then all entries for one
 * member are converted together, so repeated or delimited values can fill an array. The other
 * classes are independent extensions for dates, column letters and process exit codes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Threading;
using System.Net.Mail;
using Microsoft.Win32;

namespace Quarelix.Core.Utils
{
#region CLArgs

public static class CLArgs
{
  /// <param name="args">Pass in the value of the "args" argument from a Main method of a console app.</param>
  public static T ParseArgs<T>(string[] args) where T : class,new()
  {
    string commandLineArguments = null;
    T parsed = CLArgs.ParseArgs<T>(args, out commandLineArguments);
    if (parsed is CommandLineArgs)
    {
      CommandLineArgs cla = parsed as CommandLineArgs;
      cla.CommandLineArguments = commandLineArguments;
      cla.Validate();
    }
    return parsed;
  }

  public static bool PrintUsageRequired(string[] args)
  {
    // True for no arguments, or for a single argument containing '?' or "help" anywhere, ignoring
    // case, so "/?", "-help" and "--Help" all qualify.
    return args.Length == 0 || (args.Length == 1 && (args[0].IndexOf('?') >= 0 || args[0].IndexOf("help", StringComparison.OrdinalIgnoreCase) >= 0));
  }

  /// <param name="blurb">Explains what your program does.</param>
  public static string GetUsage<T>(string blurb) where T : class,new()
  {
    // A new instance supplies the default value shown for each argument, so defaults set in T's
    // constructor or initializers appear in the help.
    T obj = new T();

    Type type = typeof(T);

    List<MemberInfo> mis = new List<MemberInfo>();
    mis.AddRange(type.GetProperties(BindingFlags.Instance | BindingFlags.Public));
    mis.AddRange(type.GetFields(BindingFlags.Instance | BindingFlags.Public));

    StringBuilder requiredArgs = new StringBuilder();
    StringBuilder optionalArgs = new StringBuilder();

    string procName = null;
    using (Process proc = Process.GetCurrentProcess())
      procName = proc.ProcessName;

    if (!string.IsNullOrEmpty(blurb))
      requiredArgs.AppendLine(blurb).AppendLine();

    requiredArgs.AppendLine("Usage:");
    requiredArgs.AppendLine(procName + ".exe -ArgName1:ArgValue1 -ArgName2:ArgValue2 etc.");
    requiredArgs.AppendLine();

    foreach (MemberInfo mi in mis)
    {
      // Required arguments are written straight into requiredArgs after the header, and optional
      // ones are collected separately and appended at the end, so all required entries are listed
      // first.
      object[] attrs = mi.GetCustomAttributes(true);
      if (attrs == null)
        continue;

      string defaultValue = null;
      // The default is concatenated onto an empty string, so a null member value becomes empty and
      // its "Default value" line is omitted.
      if (mi is FieldInfo)
        defaultValue = "" + ((FieldInfo)mi).GetValue(obj);
      else if (mi is PropertyInfo)
        defaultValue = "" + ((PropertyInfo)mi).GetValue(obj, null);

      foreach (object attr in attrs)
      {
        if (attr is ArgAttribute)
        {
          ArgAttribute argAttr = (ArgAttribute)attr;

          string[] argNames = argAttr.Names;

          Hashtable argNameDict = new Hashtable(StringComparer.InvariantCultureIgnoreCase);
          if (argNames == null)
            argNames = new string[] { mi.Name };

          StringBuilder sb = argAttr.IsRequired ? requiredArgs : optionalArgs;
          // With no Names, the member name is the only argument name. Otherwise the first name is
          // the primary one, and any later names are listed as aliases.
          sb.AppendLine("Arg: -" + argNames[0] + ":<value> (" + (argAttr.IsRequired ? "Required" : "Optional") + ")");
          if (argNames.Length > 1)
            sb.AppendLine("Alias: " + String.Join(", ", argNames, 1, argNames.Length - 1));

          Type mtype = (mi is PropertyInfo ? ((PropertyInfo)mi).PropertyType : ((FieldInfo)mi).FieldType);

          if (mtype.IsEnum)
          {
            sb.AppendLine("Value options: " + String.Join(", ", Enum.GetNames(mtype)));

            // Checks FlagsAttribute on the member itself, not on the enum type.
            if (mi.GetCustomAttributes(typeof(FlagsAttribute), true).Length > 0)
              sb.AppendLine("Multiple values can be combined using the pipe character.");
          }
          else if (mtype != typeof(string) && mtype != typeof(DateTime))
          {
            // String and DateTime members get no type line. Other types show their full name with
            // "System." removed, e.g. Int32 or Nullable`1[...].
            sb.AppendLine("Value type: " + mtype.FullName.Replace("System.", ""));
          }
          if (!String.IsNullOrEmpty(defaultValue))
            sb.AppendLine("Default value: " + defaultValue);
          if (!String.IsNullOrEmpty(argAttr.Description))
            sb.AppendLine("Description: " + argAttr.Description);

          if (mtype == typeof(DateTime) && argAttr.DateFormats != null && argAttr.DateFormats.Length > 0)
            sb.AppendLine("Date Formats: " + String.Join(", ", argAttr.DateFormats));

          sb.AppendLine();
        }
      }
    }

    requiredArgs.Append(optionalArgs);

    return requiredArgs.ToString();
  }

  public static T ParseArgs<T>(string[] args, out string commandLineArguments) where T : class,new()
  {
    // Values are written onto this instance, so members with no matching token keep whatever
    // defaults T sets.
    T obj = new T();

    Type type = typeof(T);

    List<MemberInfo> mis = new List<MemberInfo>();
    mis.AddRange(type.GetProperties(BindingFlags.Instance | BindingFlags.Public));
    mis.AddRange(type.GetFields(BindingFlags.Instance | BindingFlags.Public));

    var argEntries = new List<ArgEntry>();
    // Maps every argument name and alias to its member, ignoring case. requiredProps holds one
    // name set per required member, and each set is removed once any of its names is seen.
    Hashtable nameToProp = new Hashtable(StringComparer.InvariantCultureIgnoreCase);
    var requiredProps = new List<Hashtable>();
    foreach (MemberInfo mi in mis)
    {
      object[] attrs = mi.GetCustomAttributes(true);
      if (attrs == null)
        continue;

      foreach (object attr in attrs)
      {
        if (attr is ArgAttribute)
        {
          ArgAttribute argAttr = (ArgAttribute)attr;

          string[] argNames = argAttr.Names;

          Hashtable argNameDict = new Hashtable(StringComparer.InvariantCultureIgnoreCase);
          if (argNames == null)
          {
            nameToProp[mi.Name] = mi;
            argNameDict[mi.Name] = "";
          }
          else
          {
            foreach (string argName in argNames)
            {
              // The duplicate check covers only explicit Names. A member-name entry added for an
              // attribute without Names can be silently overwritten.
              if (nameToProp.ContainsKey(argName))
                throw new ArgumentException("The argument name alias has already been used: " + argName);
              nameToProp[argName] = mi;
              argNameDict[argName] = "";
            }
          }

          if (argAttr.IsRequired)
            requiredProps.Add(argNameDict);
        }
      }
    }

    StringBuilder sb = new StringBuilder();
    string argName1 = null;
    try
    {
      for (int i = 0; i < args.Length; i++)
      {
        if (sb.Length > 0)
          sb.Append(" ");

        // Rebuilds a printable command line: inner quotes are doubled, and a token is wrapped in
        // quotes if it contains a space or quote. For example, the token say "hi" becomes "say
        // ""hi""".
        string escapedArg = args[i].Replace("\"", "\"\"");
        if (escapedArg.IndexOf(' ') >= 0 || escapedArg.IndexOf('"') >= 0)
          sb.Append('"').Append(escapedArg).Append('"');
        else
          sb.Append(escapedArg);

        // All leading dashes are removed and the name ends at the first colon. For example,
        // "--Out:c:\x" gives name Out and value c:\x. A token without a colon gets an empty value.
        argName1 = args[i].TrimStart('-');

        int argNameEndIndex = argName1.IndexOf(':');
        if (argNameEndIndex < 0)
          argNameEndIndex = argName1.Length;

        string textValue = argName1.Substring(argNameEndIndex).TrimStart(':');
        argName1 = argName1.Substring(0, argNameEndIndex);

        MemberInfo mi = (MemberInfo)nameToProp[argName1];
        if (mi == null)
          throw new ArgumentException("Unrecognized command line argument: " + argName1);

        var e = new ArgEntry();
        e.Member = mi;
        e.ArgName = argName1;
        e.TextValue = textValue;
        argEntries.Add(e);
      }

      // Groups entries by member while members preserves first-seen order. Aliases of one member
      // therefore share a group, e.g. "-n:1 -Num:2" when both names map to the same member.
      var mi2Entries = new Hashtable(StringComparer.OrdinalIgnoreCase);
      var members = new List<MemberInfo>();
      foreach (var e in argEntries)
      {
        var entries = (List<ArgEntry>)mi2Entries[e.Member];
        if (entries == null)
        {
          entries = new List<ArgEntry>();
          mi2Entries[e.Member] = entries;
          members.Add(e.Member);
        }
        entries.Add(e);
      }

      foreach (MemberInfo mi in members)
      {
        var entries = (List<ArgEntry>)mi2Entries[mi];

        // Removes the required set that contains the name used, which marks the member as supplied
        // whichever alias appeared.
        Hashtable htc = null;
        foreach (Hashtable ht in requiredProps)
          if (ht.ContainsKey(entries[0].ArgName))
          {
            htc = ht;
            break;
          }

        if (htc != null)
          requiredProps.Remove(htc);

        Type mtype;
        if (mi is PropertyInfo)
          mtype = ((PropertyInfo)mi).PropertyType;
        else
          mtype = ((FieldInfo)mi).FieldType;

        ArgAttribute argAttr = mi.GetCustomAttributes(typeof(ArgAttribute), true)[0] as ArgAttribute;

        bool isArray = false;

        string[] textValues;
        if (mtype.IsArray)
        {
          isArray = true;
          mtype = mtype.GetElementType();
          char delim = argAttr.Delim;

          bool isNullable = mtype.IsGenericType && (mtype.GetGenericTypeDefinition() == typeof(Nullable<>));
          // Element values are trimmed unless the element type is Nullable<>.
          bool trimTextValues = !isNullable;

          var textValueList = new List<string>();
          int valuesIndex = 0;
          foreach (ArgEntry e in entries)
          {
            // Each token may carry several delimited values. StartIndex and Length record which
            // slice of the flat textValues list came from this entry, e.g. "-x:1,2 -x:3" gives
            // slices 0–1 and 2, assuming the delimiter is a comma.
            string[] arr = StringEx.SplitAndTrim(e.TextValue, trimTextValues, delim);
            textValueList.AddRange(arr);
            e.StartIndex = valuesIndex;
            e.Length = arr.Length;
            valuesIndex += arr.Length;
          }
          textValues = textValueList.ToArray();
        }
        else
        {
          var textValueList = new List<string>();
          for (int i = 0; i < entries.Count; i++)
          {
            var e = entries[i];
            e.StartIndex = i;
            e.Length = 1;
            textValueList.Add(e.TextValue);
          }
          textValues = textValueList.ToArray();
        }

        // Nullable<> element types are unwrapped below so parsing uses the underlying type. An
        // empty text then yields null instead of a parse attempt.
        Array valuesAry = Array.CreateInstance(mtype, textValues.Length);
        bool isNullable2 = false;
        if (mtype.IsGenericType && (mtype.GetGenericTypeDefinition() == typeof(Nullable<>)))
        {
          isNullable2 = true;
          mtype = mtype.GetGenericArguments()[0];
        }

        for (int j = 0; j < textValues.Length; j++)
        {
          string textValue = textValues[j];
          argName1 = entries.First(x => j < x.StartIndex + x.Length).ArgName;

          if (mtype.IsValueType)
          {
            object value = null;

            if (mtype == typeof(DateTime))
            {
              if (textValue.Length == 0 && isNullable2)
              {
                value = null;
              }
              else
              {
                var dfsb = new StringBuilder();
                // Formats are tried in order and the first exact invariant-culture match wins. The
                // error lists every format tried, which is all of them when none matched.
                foreach (string df in argAttr.DateFormats)
                {
                  if (dfsb.Length > 0)
                    dfsb.Append(", ");
                  dfsb.Append(df);

                  DateTime dt;
                  if (DateTime.TryParseExact(textValue, df, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                  {
                    value = dt;
                    break;
                  }
                }

                if (value == null)
                  throw new ArgumentException("Date must be in one of the following formats: " + dfsb);
              }
            }
            else if (textValue.Length == 0 && mtype == typeof(bool))
            {
              // A bare switch such as "-Verbose" sets a bool or bool? member to true.
              value = true;
            }
            else if (mtype.IsEnum)
            {
              foreach (Enum n in Enum.GetValues(mtype))
              {
                string enumName = Enum.GetName(mtype, n);
                // Enum names match ignoring case. Numeric text is not accepted, and only single
                // names are compared.
                if (String.Compare(enumName, textValue, true) == 0)
                {
                  value = n;
                  break;
                }
              }
              if (value == null)
                throw new ArgumentException(StringEx.Format2(
                  "Argument {0} must be one of the following values: {1}", argName1, String.Join(", ", Enum.GetNames(mtype))));
            }
            else
            {
              // Any other value type is converted through its public static Parse(string), found
              // by reflection. Exceptions thrown by it are wrapped by the outer catch.
              MethodInfo parseMethod = null;
              MethodInfo[] methods = mtype.GetMethods(BindingFlags.Static | BindingFlags.Public);
              foreach (MethodInfo method in methods)
              {
                if (method.Name != "Parse")
                  continue;

                ParameterInfo[] pis = method.GetParameters();
                if (pis.Length == 1 && pis[0].ParameterType == typeof(string))
                {
                  parseMethod = method;
                  break;
                }
              }
              if (parseMethod == null)
                throw new ArgumentException("Could not find 'Parse' method for value type: " + mtype.Name);

              if (textValue.Length == 0 && isNullable2)
              {
                value = null;
              }
              else
                value = parseMethod.Invoke(null, new string[] { textValue });
            }

            valuesAry.SetValue(value, j);
          }
          else if (mtype == typeof(string))
          {
            valuesAry.SetValue(textValue, j);
          }
          else
            throw new ArgumentException("Unknown argument value type: " + mtype.Name);
        }

        // Hands the parsed values back to each ArgEntry using the slice lengths recorded earlier.
        // An entry with several values gets an object[], and an entry with one value gets that
        // value.
        int valuesIndex2 = 0;
        foreach (var e in entries)
        {
          if (e.Length > 1)
          {
            var newArr = new object[e.Length];
            for (int i = 0; i < newArr.Length; i++)
            {
              newArr[i] = valuesAry.GetValue(valuesIndex2);
              valuesIndex2++;
            }
            e.Value = newArr;
          }
          else if (e.Length == 1)
          {
            e.Value = valuesAry.GetValue(valuesIndex2);
            valuesIndex2++;
          }
          else if (e.Length == 0)
          {
            // default values
          }
        }

        // A non-array member receives only the first parsed value, so with "-n:1 -n:2" the member
        // becomes 1, although both texts must still parse.
        object memberValue = isArray ? (object)valuesAry : valuesAry.GetValue(0);
        CLArgs.SetValue(mi, obj, memberValue);
      }
    }
    catch (Exception e)
    {
      // ArgumentExceptions pass through unchanged. Anything else is wrapped with argName1, which
      // holds the name, as typed, of the argument whose value failed.
      if (e is ArgumentException)
        throw;
      throw new ArgumentException("There was a problem with one of the command line arguments: " + argName1, e);
    }

    // Reports only the first name of the first unmet required member.
    if (requiredProps.Count > 0)
    {
      Hashtable ht = requiredProps[0];
      string arg = ht.Keys.Cast<string>().ToArray()[0];
      throw new ArgumentException("Required argument missing: " + arg);
    }

    commandLineArguments = sb.ToString();
    if (obj is CommandLineArgs)
    {
      CommandLineArgs cla = obj as CommandLineArgs;
      cla.ArgEntries = argEntries;
    }
    return obj;
  }

  private static void SetValue(MemberInfo mi, object obj, object val)
  {
    if (mi is PropertyInfo)
      ((PropertyInfo)mi).SetValue(obj, val, null);
    else
      ((FieldInfo)mi).SetValue(obj, val);
  }
}

#endregion CLArgs

#region DateTimeEx

public static class DateTimeEx
{
  /// <summary>
  /// Unix-time output subtracts this Local-kind instant after shifting the date in ToString2.
  /// </summary>
  static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);

  public static string ToVersionString(this DateTime d)
  {
    // Produces "v" followed by the four-digit year, two-digit month and two-digit day, separated
    // by dots.
    return d.ToString("'v'yyyy'.'MM'.'dd");
  }

  /// <param name="format">Pass in null for the default format for the current culture. You can specify epoch or unix,
  /// optionally followed by ':' and a numeric format (default f0), to display the date as a Unix Epoch value.
  /// Note that Unix Epoch displays the date/time "as if" in UTC. So you must take the "offset from UTC" into account.</param>
  public static string ToString2(this DateTime date, string format)
  {
    if (!String.IsNullOrEmpty(format))
    {
      // Only the part before the first ':' is checked for epoch or unix. A format like "HH:mm"
      // splits to "HH", fails that test, and is passed whole to DateTime.ToString.
      string[] formatAry = StringEx.SplitAndTrim(format,':');

      if (string.Compare(formatAry[0], "epoch", true) == 0 || string.Compare(formatAry[0], "unix", true) == 0)
      {
        // Shifts the date by this machine's offset from UTC for that date, then counts seconds
        // from EPOCH. "unix:f3" prints three decimals, and the default f0 prints whole seconds.
        date = date.ToUniversalTime();  // need this when getting the timestamp "as if" in UTC
        TimeSpan span = date - EPOCH;
        double seconds = span.TotalSeconds;
        string format2 = (formatAry.Length > 1 ? formatAry[1] : "f0");
        return seconds.ToString(format2);
      }
    }
    return date.ToString(format);
  }
}

#endregion DateTimeEx

#region ExcelUtils

public static class ExcelUtils
{
  static readonly char[] Base26 = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();

  /// <summary>
  /// The letters of Excel's columns: 0 gives "A", 25 gives "Z", 26 gives "AA", 27 gives "AB", 701
  /// gives "ZZ" and 702 gives "AAA".
  /// </summary>
  public static string ToLetters(int colIndexBase0)
  {
    string letters = "";
    for (int n = colIndexBase0 + 1; n > 0; n = (n - 1) / Base26.Length)
      letters = Base26[(n - 1) % Base26.Length] + letters;
    return letters;
  }

  public static string IntToString(int value, char[] baseChars)
  {
    int radix = baseChars.Length;

    // The first loop counts the digits so the buffer can be filled from the right. The do-while
    // makes zero produce one digit, the first character. The value must not be negative.
    int count = 0;
    int rest = value;
    do
    {
      count++;
      rest /= radix;
    }
    while (rest > 0);

    char[] digits = new char[count];

    int j = digits.Length;
    do
    {
      digits[--j] = baseChars[value % radix];
      value /= radix;
    }
    while (value > 0);

    return new string(digits);
  }

  /// <summary>
  /// The inverse of ToLetters: "A" gives 0, "Z" gives 25, "AA" gives 26 and "AAA" gives 702.
  /// </summary>
  public static int ToIndex(string letters)
  {
    int index = 0;
    foreach (char c in letters)
      index = index * Base26.Length + StringToInt(c.ToString(), Base26) + 1;
    return index - 1;
  }

  /// <summary>
  /// Reads digits right to left, multiplying the place value by the base each step. For example,
  /// with A to Z as the digits, "BA" gives 0·1 + 1·26 = 26 (plain base 26, not Excel's column
  /// letters: see ToIndex). A character not in baseChars, including a lowercase letter, counts as
  /// the base length.
  /// </summary>
  public static int StringToInt(string letters, char[] baseChars)
  {
    int result = 0;
    int mult = 1;

    int radix = baseChars.Length;

    for (int i = letters.Length - 1; i >= 0; i--)
    {
      char c = letters[i];

      int j = 0;
      for ( ; j < radix; j++)
      {
        if (baseChars[j] == c)
          break;
      }

      result += mult * j;
      mult *= radix;
    }
    return result;
  }
}

#endregion ExcelUtils

#region FatalApplicationException

public class FatalApplicationException : Exception
{
  public FatalApplicationException(string message, Exception innerException) : base(message, innerException)
  {
  }
}

#endregion FatalApplicationException

#region ProcessEx

public static class ProcessEx
{
  /// <summary>
  /// Keeps reading ExitCode while it throws, for example before the process has exited. The timeout
  /// is measured from the first failure, and after it the last exception is rethrown.
  /// </summary>
  public static int ExitCode(this Process p, int timeoutMillis = 1000)
  {
    DateTime? firstCheck = null;
    int sleep = 5;

    while (true)
    {
      try
      {
        return p.ExitCode;
      }
      catch
      {
        // The first failure only starts the clock and sleeps 5 ms. Later waits grow by 5 ms each
        // (10, 15, 20…) and are capped at 100 ms.
        if (firstCheck == null)
          firstCheck = DateTime.UtcNow;
        else
        {
          double ms = (DateTime.UtcNow - firstCheck.Value).TotalMilliseconds;
          if (ms >= timeoutMillis)
            throw;
          sleep += 5;
          if (sleep > 100)
            sleep = 100;
        }

        System.Threading.Thread.Sleep(sleep);
      }
    }
  }
}

#endregion ProcessEx

}
