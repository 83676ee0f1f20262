// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

namespace Apewer.Source
{

    /// <summary>Seconds to wait for a connection and for a command.</summary>
    public class Timeout
    {

        public Timeout(int connect = 5, int command = 3600)
        {
            Connect = connect;
            Command = command;
        }

        public int Connect { get; set; }

        public int Command { get; set; }

    }

}
