using System.Linq;
using System.Collections.Generic;

namespace Microsoft.Shell
{
    /// <summary>
    /// Implemented by the first running instance to receive arguments forwarded from a later
    /// launch.
    /// </summary>
    public interface ISingleInstanceApplication
    {
        /// <summary>
        /// Gets called when a new process is started that tries to signal the original process
        /// by means of the already open IPC channel.
        /// </summary>
        /// <param name="args">Command line arguments from the second instance</param>
        /// <returns>True to continue execution in the first instance, false to shutdown</returns>
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
