// Stand-in for the outside framework's unlock helper (namespace Seagull.Framework.Utility). The
// real one unlocks the imaging SDK's features; the stand-in SDK has no locked features, so this
// does nothing. It reads no environment variable.

namespace Seagull.Framework.Utility
{
    public static class UnlockSupport
    {
        /// <summary>
        /// Does nothing: the stand-in imaging SDK has nothing to unlock.
        /// </summary>
        public static void UnlockLeadToolsImageSupport()
        {
        }
    }
}
