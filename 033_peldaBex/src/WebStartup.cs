/*
 * Reads web database settings at startup and reports failure through a shared static logger.
 */
using xEngine.Framework;
namespace peldaBex
{
    public class WebStartup
    {
        public static Logger m_log;

        //=========================================================================
        public WebStartup(Logger log_)
        {
            m_log = log_;
        }

        //=========================================================================
        public static bool Initialize()
        {
            // m_log is set only by the constructor, so construct a WebStartup before calling this,
            // or a failing Read throws here.
            if (!DatabaseXML.Read())
            {
                m_log.Error("Failed to open Web Database");
                return false;
            }

            return true;
        }
    }
}
