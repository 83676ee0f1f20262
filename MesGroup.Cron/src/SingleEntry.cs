/*
 * A dictionary that holds one entry from construction, so it serializes as a one-member object.
 */
using System;
using System.Collections.Generic;

namespace One.Platform
{

    /// <summary>一个键值对，序列化为只有这一个属性的 JSON 对象，例如 {"M10":"焊接"}。</summary>
    [Serializable]
    public class SingleEntry<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public SingleEntry(TKey key, TValue value) { Add(key, value); }
    }

}
