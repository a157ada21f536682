using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.IO;

namespace Quarelix.Core.Utils {
    public static class AssemblyUtils {

        public static ResourceManager GetResourceManager() {

            Assembly assy = Assembly.GetEntryAssembly();
            if(assy == null)
                assy = Assembly.GetExecutingAssembly();

            string[] names = assy.GetManifestResourceNames();
            string rname = null;

            if (names.Length == 1)
                rname = Path.GetFileNameWithoutExtension(names[0]);
            else {
                foreach(string name in names) {
                    if(name.EndsWith(".Properties.Resources.resources")) {
                        rname = Path.GetFileNameWithoutExtension(name);
                        break;
                    }
                }
            }

            return new ResourceManager(rname, assy);
        }

        // the build number of the version counts days since 1/1/2000
        public static DateTime getProgramCompiledDate() {

            Assembly assy = Assembly.GetEntryAssembly();
            if(assy == null)
                assy = Assembly.GetExecutingAssembly();

            int days = 0;
            if (assy != null) {
                Version version = assy.GetName().Version;
                days = version.Build;
            }

            DateTime start = new DateTime(2000, 1, 1);
            return start.AddDays(days);
        }
    }

    public class ArgAttribute : Attribute {
        public string[] Names { get; set; }
        public bool IsRequired { get; set; }
        public char Delim { get; set; }
        public string[] DateFormats { get; set; }
        public string Description { get; set; }

        // if aliasName is null or empty the default is the field name
        public ArgAttribute(string[] aliasNames = null, bool required = false, char delim = ',', string[] dateFormats = null, string description = "") {
            Names = aliasNames;
            IsRequired = required;
            Delim = delim;
            if (dateFormats == null || dateFormats.Length == 0)
                DateFormats = new String[] { "yyyyMMdd", "yyyyMMddHHmmss" };
            else
                DateFormats = dateFormats;
            Description = description;
        }
    }

    public class ArgEntry {
        public MemberInfo Member;

        // the tag name the user wrote, ie -m:ReadOnly, this must always match a Name value in the ArgAttribute
        // or autoArgString is "" if the argument was autodetected
        public string ArgName;

        // the value the user wrote, ie, -m:ReadOnly or "" if the argument is a boolean
        public string TextValue;

        // the value it was converted to
        public Object Value;

        // index of where this argument was written in the args array
        public int StartIndex;
        // length of the whole string
        public int Length;

        public override string ToString() {
            return "-" + ArgName + (String.IsNullOrWhiteSpace(TextValue) ? "" : ":" + TextValue);
        }
    }

    public abstract class CommandLineArgs {

        public CommandLineArgs() {
            CommandLineArguments = "";
            ArgEntries = new List<ArgEntry>();
        }

        public virtual string CommandLineArguments { get; set; }

        public virtual List<ArgEntry> ArgEntries { get; set; }

        public virtual void Validate() {
        }

        public ArgEntry Find<T>(System.Linq.Expressions.Expression<Func<T, object>> expr) {
            List<ArgEntry> elist = ArgEntries;
            if (elist == null)
                return null;
            MemberInfo mi = Quarelix.Core.DB.ExpressionEx.GetMemberInfo<T>(expr);
            return elist.FirstOrDefault(e => e.Member.Name == mi.Name);
        }
    }
}
