// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

using StackExchange.Redis;
using System;

namespace Apewer.Source
{

    /// <summary>Client of a Redis server, over StackExchange.Redis.</summary>
    public class Redis : IDisposable
    {

        readonly string _configuration;
        ConnectionMultiplexer _connection;
        IDatabase _db;

        public Redis(string address = "127.0.0.1:6379", string pass = null)
        {
            _configuration = string.IsNullOrEmpty(pass) ? address : address + ",password=" + pass;
        }

        /// <summary>An error text, empty on success.</summary>
        public string Connect()
        {
            try
            {
                if (_connection == null) _connection = ConnectionMultiplexer.Connect(_configuration);
                if (_db == null) _db = _connection.GetDatabase();
                return null;
            }
            catch (Exception ex) { return ex.Message; }
        }

        public void SelectDB(int db)
        {
            if (_connection != null) _db = _connection.GetDatabase(db);
        }

        public string GetText(string key) => _db?.StringGet(key);

        /// <summary>An error text, empty on success.</summary>
        public string SetText(string key, string value)
        {
            if (_db == null) return "Not connected.";
            try { return _db.StringSet(key, value) ? null : "The value was not set."; }
            catch (Exception ex) { return ex.Message; }
        }

        public bool Delete(string key) => _db != null && _db.KeyDelete(key);

        public void Dispose() => _connection?.Dispose();

    }

}
