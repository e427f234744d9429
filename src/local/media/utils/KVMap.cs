/*
 * KVMap is a mutable generic pair holding a key and a value, both of which can be replaced after
 * construction.
 */
namespace local.media.utils
{
    public class KVMap<TKey, TValue>
    {
        public TKey key { get; set; }
        public TValue value { get; set; }
        public KVMap(TKey key, TValue value)
        {
            this.key = key;
            this.value = value;
        }
    }
}
