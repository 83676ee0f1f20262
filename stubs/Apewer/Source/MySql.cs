// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

namespace Apewer.Source
{

    /// <summary>Client of a MySQL store, over MySqlConnector with the server's default mode.</summary>
    public class MySql : DbClient
    {

        public MySql(string address, string store, string user, string pass, Timeout timeout = null) : base(address, store, user, pass, timeout) { }

    }

}
