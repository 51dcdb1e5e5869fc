using System.Threading;

namespace Gsi.Framework.Factory
{
    /// <summary>Process-wide unique ids for canvases, shapes and layers.</summary>
    public static class IdFactory
    {
        private static int lastId;

        public static int GetUniqueId()
        {
            return Interlocked.Increment(ref lastId);
        }

        /// <summary>Keeps later ids above an id read back from a stream.</summary>
        internal static void Reserve(int id)
        {
            int seen;
            while ((seen = lastId) < id && Interlocked.CompareExchange(ref lastId, id, seen) != seen)
            {
            }
        }
    }
}
