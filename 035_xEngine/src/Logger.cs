using System;
using System.IO;

namespace xEngine.Framework
{
    /// <summary>
    /// Log levels, from the least to the most verbose. Info and Information are the same level.
    /// </summary>
    public enum LL
    {
        None = 0,
        Error = 1,
        Warning = 2,
        Info = 3,
        Information = Info,
        Debug = 4,
        Debug1 = 5,
        Debug2 = 6,
        Debug3 = 7,
        Debug4 = 8,
        Max = 9
    }

    /// <summary>
    /// What a logger needs from the object that owns it.
    /// </summary>
    public interface IProvideLoggerContext
    {
        string CallerName { get; }
        string LogDirectory { get; }
        LL MaxLogLevel { get; }
    }

    public interface ILogger
    {
        void Error(string msg_);
        void Warning(string msg_);
        void Info(string msg_);
        void Debug(string msg_);
    }

    /// <summary>
    /// Writes timestamped lines to &lt;LogDirectory&gt;/&lt;CallerName&gt;.log. A relative LogDirectory lies
    /// under &lt;CommonApplicationData&gt;/TorsaLor. Lines above the context's MaxLogLevel are dropped.
    /// </summary>
    public class Logger : ILogger
    {
        private static readonly object s_lock = new object();
        private readonly IProvideLoggerContext m_context;

        public Logger(IProvideLoggerContext context_)
        {
            m_context = context_;
        }

        public string LogFile
        {
            get
            {
                string dir = m_context.LogDirectory ?? "";
                if (!Path.IsPathRooted(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TorsaLor", dir);
                return Path.Combine(dir, (m_context.CallerName ?? "xEngine") + ".log");
            }
        }

        public void Error(string msg_) { Write(LL.Error, msg_); }
        public void Warning(string msg_) { Write(LL.Warning, msg_); }
        public void Info(string msg_) { Write(LL.Info, msg_); }
        public void Debug(string msg_) { Write(LL.Debug, msg_); }
        public void Debug(string msg_, int value_) { Write(LL.Debug, msg_ + value_); }
        public void Debug3(string msg_) { Write(LL.Debug3, msg_); }
        public void Debug4(string msg_) { Write(LL.Debug4, msg_); }

        private void Write(LL level_, string msg_)
        {
            try
            {
                if (level_ > m_context.MaxLogLevel)
                    return;
                string file = LogFile;
                lock (s_lock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.AppendAllText(file, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, level_, msg_, Environment.NewLine));
                }
            }
            catch (Exception)
            {
                // A log that can't be written must not stop the caller.
            }
        }
    }
}
