/*
 * Pairs an integer value with a name; a default instance has mVal 0 and mName null.
 */
namespace GlobalMapper.Types
{
    public struct GM_ValName_t
    {
        public int mVal;
        public string mName;
    }
}
