// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.Collections.Generic;

namespace Apewer
{

    /// <summary>Runs actions one at a time per text key.</summary>
    public static class StringLocker
    {

        static readonly Dictionary<string, object> Locks = new Dictionary<string, object>();

        static object Lock(string key)
        {
            lock (Locks)
            {
                key = key ?? "";
                if (!Locks.TryGetValue(key, out var value)) Locks[key] = value = new object();
                return value;
            }
        }

        public static void InLock(string key, Action action)
        {
            if (action == null) return;
            lock (Lock(key)) action();
        }

        public static T InLock<T>(string key, Func<T> func)
        {
            if (func == null) return default(T);
            lock (Lock(key)) return func();
        }

    }

}
