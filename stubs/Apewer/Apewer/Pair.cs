// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
namespace Apewer
{

    /// <summary>A key and a value.</summary>
    public class Pair<TKey, TValue>
    {

        public TKey Key { get; set; }

        public TValue Value { get; set; }

        public Pair(TKey key, TValue value) { Key = key; Value = value; }

    }

}
