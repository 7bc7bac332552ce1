/*
 * Verbosity levels of the SDK's log, passed as an int to ManagedLogOp; mbDebug is the most
 * detailed one (7, the debug level of the syslog scale the SDK's log levels follow).
 */
namespace garvafen.BeamLog
{
    public class BeamLog
    {
        public enum LogVerbosity
        {
            mbDebug = 7
        }
    }
}
