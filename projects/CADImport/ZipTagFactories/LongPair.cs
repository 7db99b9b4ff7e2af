/*
 * Holds two private long values and declares no other members.
 */
namespace ZipTagFactories
{
    class LongPair
    {
        #region ATTRIBUTE
        private long first;
        private long second;
        #endregion
    }
}
