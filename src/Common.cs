/*
 * Shared pieces the tool forms lean on: one shared instance per settings class, fixed English
 * texts, the data, session and log folders, a file logger, text and phone helpers and a random
 * number source. App.PathData is the root of the other paths, so NLogger writes under PathLogs and
 * session files live under PathSessions. The only state is in these static fields and the one
 * shared Random.
 */
using System;
using System.IO;
using System.Linq;

/// <summary>How the program hides its own strings. This build keeps them as stored: SERT returns its input.</summary>
public static class Module1
{
    public static string SERT(string value, int key) => value;
}

namespace Obsalin
{
    /// <summary>One shared instance of a settings or text class.</summary>
    public static class BaseConfig<TConfig> where TConfig : new()
    {
        /// <summary>
        /// A static field of a generic class exists once per closed type, so
        /// BaseConfig&lt;FormTextConfig&gt;.Current and BaseConfig&lt;AppSettings&gt;.Current are
        /// separate instances, each made once and shared by every caller.
        /// </summary>
        public static TConfig Current { get; } = new TConfig();
    }

    /// <summary>Translation of a text; the program ships English only.</summary>
    public static class T
    {
        public static string _(string text) => text;
    }

    public class FormTextConfig
    {
        public string Start { get; set; } = "Start";
        public string Stop { get; set; } = "Stop";
        public string StopByUser { get; set; } = "Stopped by user";
        public string ReadyToStart { get; set; } = "Ready to start";
        public string SessionNotCompleted { get; set; } = "The last session of this tool was not completed. Continue it?";
        public string GetDetail { get; set; } = "Get detail";
        public string DetailDataNotFound { get; set; } = "Detail data not found";
        public string LinkToUserNotFound { get; set; } = "Link to user not found";
        public string DuplicateData { get; set; } = "Duplicate data";
        /// <summary>
        /// Holds a {ToolName} placeholder that this class leaves as written; whoever shows the text
        /// has to replace it.
        /// </summary>
        public string Completed { get; set; } = "{ToolName} completed!";
        public string Category { get; set; } = "Category";
        public string LimitResults { get; set; } = "Limit results";
        public string Data { get; set; } = "Data";
        public string SaveToList { get; set; } = "Save to list";
        public string Options { get; set; } = "Options";
        public string IsDebug { get; set; } = "Debug";
        public string IsLoadImages { get; set; } = "Load images";
        public string Continue { get; set; } = "Continue";
        public string ExportToExcel { get; set; } = "Export to Excel";
        public string OtherOptions { get; set; } = "Other options";
        public string Actions { get; set; } = "Actions";
        public string ClearCache { get; set; } = "Clear cache";
        public string Test { get; set; } = "Test";
        public string Process { get; set; } = "Process";
        public string Results { get; set; } = "Results";
        public string Logs { get; set; } = "Logs";
    }

    public static class App
    {
        /// <summary>The program's data folder (localDB, sessions, logs), ending in a separator.</summary>
        public static string PathData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data") + Path.DirectorySeparatorChar;

        /// <summary>
        /// Built from PathData on every read, so reassigning PathData moves the sessions and logs
        /// folders too; a program folder C:\App\ gives C:\App\Data\Sessions\.
        /// </summary>
        public static string PathSessions => Path.Combine(PathData, "Sessions") + Path.DirectorySeparatorChar;

        public static string PathLogs => Path.Combine(PathData, "Logs") + Path.DirectorySeparatorChar;
    }

    public class NLogger
    {
        private readonly string _file;

        public NLogger(string name)
        {
            // The path is fixed here from PathLogs as it is at construction, one file per logger
            // name.
            _file = Path.Combine(App.PathLogs, name + ".log");
        }

        public void Write(string message, bool isError = false, bool isDebug = false)
        {
            Directory.CreateDirectory(App.PathLogs);
            // isError wins over isDebug: Write("x", true, true) is logged as ERROR.
            var level = isError ? "ERROR" : isDebug ? "DEBUG" : "INFO";
            File.AppendAllText(_file, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level} {message}{Environment.NewLine}");
        }
    }

    public static class StringHelper
    {
        public static bool IsNumber(string text) => text.Length > 0 && text.All(char.IsDigit);

        /// <summary>The text between start and end (an empty start means from the beginning); "" when either is missing.</summary>
        public static string GetBetween(string text, string start, string end)
        {
            var from = text.IndexOf(start, StringComparison.Ordinal);
            if (from < 0) return "";
            // Skips past the start marker so the end is searched only after it;
            // GetBetween("a[b]c", "[", "]") finds "[" at 1, starts at 2, finds "]" at 3 and
            // returns "b".
            from += start.Length;
            var to = text.IndexOf(end, from, StringComparison.Ordinal);
            return to < 0 ? "" : text.Substring(from, to - from);
        }

        /// <summary>The phone's digits without the leading filter digits, laid into the format's '#' places when a format is set.</summary>
        public static string FormatPhone(string phone, string format, string filterInitial)
        {
            var digits = new string(phone.Where(char.IsDigit).ToArray());
            // Drops a leading prefix such as a country code only when the digits begin with it.
            if (!string.IsNullOrEmpty(filterInitial) && digits.StartsWith(filterInitial))
                digits = digits.Substring(filterInitial.Length);
            if (string.IsNullOrEmpty(format))
                return digits;
            var next = 0;
            // Each '#' takes the next digit while digits remain; surplus '#' stay as they are and
            // surplus digits are appended after the format. With phone "+62 812-345",
            // filterInitial "62" and format "(###) ###", the digits 812345 give "(812) 345".
            var formatted = new string(format.Select(c => c == '#' && next < digits.Length ? digits[next++] : c).ToArray());
            return formatted + digits.Substring(next);
        }
    }

    public class RandomGenerator
    {
        private static readonly Random Random = new Random();

        /// <summary>
        /// Next excludes its upper bound, so adding 1 makes max reachable: RandomNumber(1, 3)
        /// returns 1, 2 or 3. max must stay below int.MaxValue, where the sum wraps.
        /// </summary>
        public int RandomNumber(int min, int max) => Random.Next(min, max + 1);
    }
}
