/*
 * Passes the key and func to StringLocker.InLock and returns whatever func returns.
 */
using System;
using Apewer;

namespace One.Wms.Web
{
    /// <summary>按键串行执行：同一个键的调用依次执行，不同的键并行。</summary>
    public static class LockerService
    {
        public static T Lock<T>(string key, Func<T> func) => StringLocker.InLock(key, func);
    }
}
