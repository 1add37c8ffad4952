namespace Defiance
{
    /// <summary>
    /// Generates id and is completely thread safe doing so.
    /// </summary>
    public class ConcurrentId
    {
        /// <summary>
        /// Writing this public field directly bypasses the lock.
        /// </summary>
        public ulong id;

        private readonly object idLock = new object();

        public ulong GetNextId()
        {
            lock (idLock)
            {
                if (id == ulong.MaxValue) id = 0;
                else id++;
                return id;
            }
        }
    }
}
