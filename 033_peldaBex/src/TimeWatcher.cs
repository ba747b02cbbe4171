/*
 * Times stretches of work with a Stopwatch and writes each reading, with the current label, as a
 * debug line. The logger takes its caller name and log directory from this object. Start names the
 * stretch and starts the clock; ElapsedTime logs and keeps the clock running, while Dump logs and
 * resets it to zero.
 */
using System.Diagnostics;

using xEngine.Framework;

namespace peldaBex
{
    public class TimeWatcher : IProvideLoggerContext
    {
        public string CallerName { get { return caller; } }
        public string LogDirectory { get { return "TimeWatcher"; } }
        LL IProvideLoggerContext.MaxLogLevel { get { return LL.Max; } }

        public Stopwatch m_stopwatch = new Stopwatch();

        private string label { get; set; }
        private string caller { get; set; }

        public Logger m_log;

        public TimeWatcher(string caller_ = "")
        {
            // An empty caller name falls back to a fixed default.
            if (caller_ == "")
            {
                caller = "TimerWatch";
            }
            else
            {
                caller = caller_;
            }
            m_log = new Logger(this);
            m_stopwatch.Reset();
        }

        public void Initialize()
        {
            m_stopwatch.Reset();
        }

        public void Start(string label_)
        {
            label = label_;
            m_stopwatch.Start();
        }

        public void Dump(string msg = "")
        {
            m_stopwatch.Stop();
            m_log.Debug(msg + " Elapsed Time " + label + "= " + m_stopwatch.ElapsedMilliseconds);
            m_stopwatch.Reset();
        }

        public void ElapsedTime(string msg)
        {
            m_stopwatch.Stop();
            m_log.Debug(msg + " Elapsed Time " + label + "= " + m_stopwatch.ElapsedMilliseconds);
            m_stopwatch.Start();
        }
    }
}
