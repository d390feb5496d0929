// Replacement for the helpers of the Lic3Lib library, which can't be had: the library's own plain
// logic, done for real.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web.Script.Serialization;

namespace Lic3Lib
{
    public static class Support
    {
        /// <summary>
        /// Upper case, without '-' and white space; null gives an empty key.
        /// </summary>
        public static string normalizeProductKey(string key)
        {
            return new string((key ?? string.Empty).Where(c => c != '-' && !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();
        }
    }

    public static class TraceHelper
    {
        public static void Event_aString(TraceEventType type, string text)
        {
            Trace.WriteLine(text, type.ToString());
        }
    }

    public static class ObjectDumpOption
    {
        private static int counter;
        public static bool IsEnable { get; set; }
        public static string TimeString { get { return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff "); } }
        public static int Counter() { return Interlocked.Increment(ref counter); }
    }

    public static class ObjectDumperJs
    {
        /// <summary>
        /// Appends the object as JSON under the method's name to the dump file in the temp folder.
        /// </summary>
        public static void DumpToFile(object obj, MethodBase method)
        {
            string json = new JavaScriptSerializer().Serialize(obj);
            File.AppendAllText(Path.Combine(Path.GetTempPath(), "Lic3Conf.dump.txt"),
                method.DeclaringType.Name + "." + method.Name + ": " + json + Environment.NewLine);
        }
    }
}
