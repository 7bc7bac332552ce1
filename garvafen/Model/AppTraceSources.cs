/*
 * Provides one process-wide logging hub that hands out named System.Diagnostics TraceSource
 * objects, plus a set of TraceSource extension helpers. The singleton is built lazily through the
 * nested holder class. Its constructor creates the per-user log folder, fixes one timestamped log
 * file path for the whole run and picks the switch level. GetTraceSource, the indexer, Source and
 * AppSource all funnel into the same lookup, which attaches an append-mode file listener and
 * caches the source only when IsDebugFileExist is true. The WriteLine variants prefix a timestamp
 * and the caller's file and line, then flush at once.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace garvafen.Model
{
    public class AppTraceSources : DefaultTraceListener
    {
        /// <summary>
        /// Private so that Nested.instance is the only instance; every member that reads dic or
        /// LogName relies on this constructor having run.
        /// </summary>
        private AppTraceSources()
        {
            // The cache must exist before any GetTraceSource call, since the lookup reads it
            // first.
            dic = new ConcurrentDictionary<string, TraceSource>();
            string umLogsPath;

            //使用者的路徑
            umLogsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\BeamOp\\logs";

            //log folder
            if (!Directory.Exists(umLogsPath))
            {
                // CreateDirectory also creates any missing parent folders, so the BeamOp folder
                // need not exist beforehand.
                Directory.CreateDirectory(umLogsPath);
            }

            //log file name
            string _date = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
            // The timestamp has second resolution, so separate launches normally write separate
            // files. The path is stored in a static and stays fixed for the process; it is what
            // GetLogFileName returns.
            LogName = umLogsPath + "\\ClientLog-" + _date + ".log";

            //change log level
            if (IsDebugFileExist())
            {
                // Because IsDebugFileExist returns false, this branch never runs and logLevel
                // stays Off.
                logLevel = SourceLevels.All;
            }
            else
            {
                logLevel = SourceLevels.Off;
            }
        }

        public TraceSource Source(string name)
        {
            return GetTraceSource(name);
        }

        public TraceSource AppSource
        {
            get { return GetTraceSource("GarvaFen"); }
        }

        /// <summary>
        /// Static, yet assigned in the instance constructor, so it is set exactly once, when the
        /// singleton is first created.
        /// </summary>
        private static string LogName;
        /// <summary>
        /// Returns false unconditionally, so GetTraceSource never attaches a file listener and
        /// never caches a source.
        /// </summary>
        public static bool IsDebugFileExist()
        {
            return false;
        }

        /// <summary>
        /// Looks for a marker file named astros.multi in the running executable's folder and
        /// reports whether at least one match exists; the file's content is never read. The
        /// Debug.WriteLine calls compile away in release builds.
        /// </summary>
        public static bool IsMultiInstanceFileExist()
        {
            // MainModule.FileName is the full path of the host executable, so the search does not
            // depend on the current working directory.
            string exePath = Process.GetCurrentProcess().MainModule.FileName;
            System.Diagnostics.Debug.WriteLine("IsMultiInstanceFileExist " + exePath);
            string processPath = Path.GetDirectoryName(exePath);
            DirectoryInfo dir = new DirectoryInfo(processPath);
            FileInfo[] fileInfo = dir.GetFiles("astros.multi");
            if (fileInfo.Length == 0)
            {
                System.Diagnostics.Debug.WriteLine("IsMultiInstanceFileExist false");
                return false;
            }
            System.Diagnostics.Debug.WriteLine("IsMultiInstanceFileExist true");
            return true;
        }

        /// <summary>
        /// Same marker-file check as IsMultiInstanceFileExist, here for wiviaRplus.otatest next to
        /// the executable.
        /// </summary>
        public static bool IsOtaTestFileExist()
        {
            string exePath = Process.GetCurrentProcess().MainModule.FileName;
            System.Diagnostics.Debug.WriteLine("IsOtaTestFileExist " + exePath);
            string processPath = Path.GetDirectoryName(exePath);
            DirectoryInfo dir = new DirectoryInfo(processPath);
            FileInfo[] fileInfo = dir.GetFiles("wiviaRplus.otatest");
            if (fileInfo.Length == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same marker-file check, here for wiviaRplus.otatestlocal next to the executable.
        /// </summary>
        public static bool IsOtaTestLocalFileExist()
        {
            string exePath = Process.GetCurrentProcess().MainModule.FileName;
            System.Diagnostics.Debug.WriteLine("IsOtaTestLocalFileExist " + exePath);
            string processPath = Path.GetDirectoryName(exePath);
            DirectoryInfo dir = new DirectoryInfo(processPath);
            FileInfo[] fileInfo = dir.GetFiles("wiviaRplus.otatestlocal");
            if (fileInfo.Length == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the cached source for name if one exists; otherwise it builds a new TraceSource.
        /// A source created this way keeps its switch at SourceLevels.Off unless the application
        /// configuration defines a source of that name. Without the branch below, the returned
        /// source therefore writes nothing to the log file.
        /// </summary>
        public TraceSource GetTraceSource(string name)
        {
            TraceSource traceSource;
            if (dic.TryGetValue(name, out traceSource)) return traceSource;

            traceSource = new TraceSource(name);
            if (IsDebugFileExist())
            {
                // FileShare.ReadWrite lets every source open its own stream on the same log file
                // at the same time; FileMode.Append creates the file if needed and starts writing
                // at its end.
                FileStream filestream = new FileStream(LogName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                // The listener writes through this stream and closes it when the listener is
                // closed or disposed.
                TextWriterTraceListener tr = new TextWriterTraceListener(filestream, name = "TextListener");
                traceSource.Listeners.Add(tr);

                //change log level
                {
                    // Applies the level chosen in the constructor instead of the switch's default.
                    traceSource.Switch.Level = logLevel;
                }

                // TryAdd leaves an existing entry in place if one was stored first, while this
                // call still returns its own new source.
                dic.TryAdd(name, traceSource);
            }

            return traceSource;
        }

        /// <summary>
        /// Returns the path even when nothing has been written to it. It is null until Instance has
        /// been read, because the constructor is what sets it.
        /// </summary>
        public static string GetLogFileName()
        {
            return LogName;
        }

        /// <summary>
        /// Keyed cache of created sources; a ConcurrentDictionary, so lookups and inserts from
        /// several threads need no lock.
        /// </summary>
        private ConcurrentDictionary<string, TraceSource> dic;

        /// <summary>
        /// Indexer form of GetTraceSource, e.g. AppTraceSources.Instance["Net"] behaves exactly
        /// like GetTraceSource("Net").
        /// </summary>
        public TraceSource this[string name]
        {
            get { return GetTraceSource(name); }
        }

        /// <summary>
        /// The CLR runs this holder's type initializer once, thread-safely, on first access to
        /// instance, which makes the singleton lazy without explicit locking.
        /// </summary>
        private static class Nested
        {
            // Explicit static constructor to tell C# compiler
            // not to mark type as beforefieldinit
            static Nested()
            {
            }

            internal static readonly AppTraceSources instance = new AppTraceSources();
        }

        /// <summary>
        /// Reading Instance for the first time triggers construction, and with it creation of the
        /// log folder.
        /// </summary>
        public static AppTraceSources Instance
        {
            get { return Nested.instance; }
        }

        /// <summary>
        /// Starts at Off; the constructor reassigns it before any source is created.
        /// </summary>
        private static SourceLevels logLevel = SourceLevels.Off;
    }

    /// <summary>
    /// Extension helpers for TraceSource. Where a helper has the same signature as a TraceSource
    /// instance method, C# binds calls to the instance method, so the forwarding calls below reach
    /// TraceSource itself rather than recursing.
    /// </summary>
    public static class AppTraceSourceExtension
    {
        /// <summary>
        /// TraceSource has no TraceWarning of its own, so this adds one that emits a Warning event
        /// with id 0.
        /// </summary>
        public static void TraceWarning(this TraceSource traceSource, string message)
        {
            traceSource.TraceEvent(TraceEventType.Warning, 0, message);
        }

        public static void TraceWarning(this TraceSource traceSource, string format, params object[] args)
        {
            traceSource.TraceEvent(TraceEventType.Warning, 0, format, args);
        }

        /// <summary>
        /// 寫入有異常發生的日誌訊息，等同於 <see cref="TraceEvent(System.Diagnostics.TraceSource, System.Diagnostics.TraceEventType, int, string)"/> 方法加入 <paramref name="message"/> 參數，以及以 <seealso cref="TraceEventType.Error"/> 做為 <paramref name="eventType"/> 參數。
        /// </summary>
        /// <param name="message">要寫入的訊息。</param>
        public static void TraceError(this TraceSource traceSource, string message)
        {
            traceSource.TraceEvent(TraceEventType.Error, 0, message);
        }

        /// <summary>
        /// 寫入有異常發生的日誌格式化訊息，等同於 <see cref="TraceEvent(System.Diagnostics.TraceSource, System.Diagnostics.TraceEventType, int, string, object[])"/> 方法加入 <paramref name="format"/> 以及 <paramref name="args"/> 參數，以及以 <seealso cref="TraceEventType.Error"/> 做為 <paramref name="eventType"/> 參數。
        /// </summary>
        /// <param name="format">String.Format(IFormatProvider, String, Object[]) 格式化的物件。</param>
        /// <param name="args">要寫入的陣列物件。</param>
        public static void TraceError(this TraceSource traceSource, string format, params object[] args)
        {
            traceSource.TraceEvent(TraceEventType.Error, 0, format, args);
        }

        /// <summary>
        /// 使用已知清單中的註冊。 此方法會向所有接聽程式發出已知事件。
        /// </summary>
        /// <param name="traceSource">將聽眾集合，以格式化集合和列印它使用 String.Concat。</param>
        /// <param name="format">要寫入的自訂標記。</param>
        /// <param name="args">字串範本的參數。</param>
        public static void TraceInformation(this TraceSource traceSource, string format, params object[] args)
        {
            // Binds to TraceSource.TraceInformation(string, object[]), not to this extension, so
            // there is no recursion.
            traceSource.TraceInformation(format, args);
        }

        /// <summary>
        /// (TraceInformation) 寫入資訊訊息。
        /// </summary>
        /// <param name="message">要寫入的訊息。</param>
        public static void TraceInformation(this TraceSource traceSource, string message)
        {
            traceSource.TraceInformation(message);
        }
        /// <summary>
        /// Logs message prefixed with a millisecond timestamp and, when available, the caller's
        /// file name and line number, then flushes.
        /// </summary>
        public static void WriteLine(this TraceSource traceSource, string message)
        {
            // Passing true captures file and line information; frame 0 is this method and frame 1
            // is its direct caller.
            var st = new StackTrace(true);
            var sf = st.GetFrame(1);
            if (sf != null)
            {
                var date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                string output = $"[{date}] [{Path.GetFileName(sf.GetFileName())}:{sf.GetFileLineNumber()}]{message}";
                traceSource.TraceInformation(output);

                // Flushing after every entry makes the line reach the listeners' output right away
                // rather than only at shutdown.
                traceSource.Flush();
            }
            else
            {
                var date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                string output = $"[{date}] {message}";
                traceSource.TraceInformation(output);

                traceSource.Flush();
            }
        }

        /// <summary>
        /// Writes the message as is, with no timestamp or caller prefix, and flushes.
        /// </summary>
        public static void WriteWrapperLine(this TraceSource traceSource, string message)
        {
            traceSource.TraceInformation(message);
            traceSource.Flush();
        }

        /// <summary>
        /// Formatted variant: the prefix is built around format first, and the combined string then
        /// goes through OptionalFormat with args.
        /// </summary>
        public static void WriteLine(this TraceSource traceSource, string format, params object[] args)
        {
            var st = new StackTrace(true);
            var sf = st.GetFrame(1);
            // Unlike the single-argument overload, this one also requires a file name; a frame
            // without symbols falls back to the timestamp-only form.
            if (sf != null && sf.GetFileName() != null)
            {
                string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                string output = $"[{date}] [{Path.GetFileName(sf.GetFileName())}:{sf.GetFileLineNumber()}]{format}";
                // Placeholders are filled only here, after the prefix has been added; placeholders
                // without a matching argument become empty strings.
                traceSource.TraceInformation(OptionalFormat(output, args));

                traceSource.Flush();
            }
            else
            {
                var date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                string output = $"[{date}] {format}";
                traceSource.TraceInformation(OptionalFormat(output, args));

                traceSource.Flush();
            }
        }

        /// <summary>
        /// Formats like string.Format but tolerates too few arguments: it finds the highest brace
        /// group index and pads args with empty strings up to it. Example: "{0} of {1}" with args
        /// [3] needs two arguments, extraCount 1, so args becomes [3, ""] and the result is "3 of ".
        /// </summary>
        static string OptionalFormat(string formatString, params object[] args)
        {
            // Counts up to the highest placeholder index, so "{2}" with one argument is padded to
            // three; surplus padding does no harm because string.Format ignores unused arguments.
            var numArguments = curlyBracketRegex.Matches(formatString).Cast<Match>()
                .Select(m => int.TryParse(m.Groups[1].Value.Split(',', ':')[0], out int index) ? index + 1 : 0)
                .DefaultIfEmpty(0).Max();
            var extraCount = numArguments - args.Length;
            if (extraCount > 0)
            {
                args = args.Concat(Enumerable.Range(0, extraCount).Select(_ => string.Empty)).ToArray();
            }
            return string.Format(formatString, args);
        }

        /// <summary>
        /// Non-greedy, and it needs at least one character between the braces, so "{}" is not
        /// counted while "{0}{1}" gives two matches.
        /// </summary>
        private static Regex curlyBracketRegex = new Regex(@"\{(.+?)\}");

        /// <summary>
        /// 寫入事件類型之後面接每個元素的逗號分隔記錄檔訊息，在陣列中，並套用其後分隔字元的輸出，使用的來源層級特定的描述檔。
        /// </summary>
        /// <param name="traceSource"></param>
        /// <param name="eventType">其中一個 <seealso cref="TraceEventType"/> 值，這是指定事件。</param>
        /// <param name="id">追蹤的應用程式。</param>
        /// <param name="data">要寫入的記錄檔資料物件。</param>
        public static void TraceData(this TraceSource traceSource, TraceEventType eventType, int id, params object[] data)
        {
            // Binds to TraceSource.TraceData(TraceEventType, int, params object[]); the event is
            // written only if the source's switch allows eventType.
            traceSource.TraceData(eventType, id, data);
        }

        /// <summary>
        /// 寫入之後面接記錄檔資料物件的 String.Empty 的事件類型，並套用使用來源特定層級的規格檔案輸出後分隔字元。
        /// </summary>
        /// <param name="traceSource"></param>
        /// <param name="eventType">其中一個 <seealso cref="TraceEventType"/> 值，這是指定事件。</param>
        /// <param name="id">追蹤的應用程式。</param>
        /// <param name="data">要寫入的記錄檔資料物件。</param>
        public static void TraceData(this TraceSource traceSource, TraceEventType eventType, int id, object data)
        {
            traceSource.TraceData(eventType, id, data);
        }

        /// <summary>
        /// 事件類型之後面接文字讀取的指定字串僅含事件類型和事件識別碼寫入。
        /// </summary>
        /// <param name="traceSource"></param>
        /// <param name="eventType">其中一個 <seealso cref="TraceEventType"/> 值，這是指定事件。</param>
        /// <param name="id">事件類型識別碼。</param>
        public static void TraceEvent(this TraceSource traceSource, TraceEventType eventType, int id)
        {
            // Resolves to the instance method with the same parameters; this extension form runs
            // only when it is called as a static method.
            traceSource.TraceEvent(eventType, id);
        }

        /// <summary>
        /// 寫入無格式化的輸出，並追蹤每個接聽程式會呼叫 <seealso cref="State.MessageEvent"/> 方法的訊息。
        /// </summary>
        /// <param name="traceSource"></param>
        /// <param name="eventType">其中一個 <seealso cref="TraceEventType"/> 值，這是指定事件。</param>
        /// <param name="id">事件類型識別碼。</param>
        /// <param name="message">除了將會寫入的文字執行此動作識別碼類型。</param>
        public static void TraceEvent(this TraceSource traceSource, TraceEventType eventType, int id, string message)
        {
            traceSource.TraceEvent(eventType, id, message);
        }
            
        /// <summary>
        /// 寫入格式化文字和事件類型之後面接事件格式化的訊息。
        /// </summary>
        /// <param name="traceSource"></param>
        /// <param name="eventType">其中一個 <seealso cref="TraceEventType"/> 值，這是指定事件。</param>
        /// <param name="id">事件類型識別碼。</param>
        /// <param name="format">String.Format(IFormatProvider, String, Object[])要寫入的格式物件。</param>
        /// <param name="args">應用程式識別碼。</param>
        public static void TraceEvent(this TraceSource traceSource, TraceEventType eventType, int id, string format, params object[] args)
        {
            traceSource.TraceEvent(eventType, id, format, args);
        }

        /// <summary>
        /// 寫入的識別碼，相關的活動識別碼指示執行端到端的事件相關的活動前面給定訊息。 若使用此方法時 TraceSource 這個執行個體有一個 TraceOptions 否 TraceOptions.LogicalOperationStack，然後使用 TraceEvent 而不是傳回呼叫堆疊。
        /// </summary>
        /// <param name="traceSource"></param>
        /// <param name="id">事件類型識別碼。</param>
        /// <param name="message">輸出資料，指定一個執行端到端的事件的訊息。</param>
        /// <param name="relatedActivityId">執行之後，這個呼叫之後的一個端對端的相依工作的相關識別碼變更的相關變數值為其裡。</param>
        public static void TraceTransfer(this TraceSource traceSource, int id, string message, Guid relatedActivityId)
        {
            // Forwards to TraceSource.TraceTransfer, which records a transfer to relatedActivityId
            // under the given id.
            traceSource.TraceTransfer(id, message, relatedActivityId);
        }
    }
}
