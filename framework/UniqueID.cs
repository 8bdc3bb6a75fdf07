#region Using
using System;
using System.Threading;
#endregion

namespace Welbeza
{
    /// <summary>
    /// Hands out unique 64-bit IDs for objects built on the client side (activities, OM entries)
    /// before the server stores them: increasing, seeded from the clock so that they differ between runs.
    /// </summary>
    public class UniqueID
    {
        #region Declarations
        private static long m_LastID = DateTime.UtcNow.Ticks / 10000;
        #endregion

        #region Methods
        /// <summary>Reads the next unique ID into NewID; null on success (an OMError otherwise).</summary>
        public static OMError Read(ref ulong NewID)
        {
            NewID = (ulong)Interlocked.Increment(ref m_LastID);
            return null;
        }
        #endregion
    }
}
