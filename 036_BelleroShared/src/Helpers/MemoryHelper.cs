/*
 * Forces a full collection, runs pending finalizers, then collects again to reclaim what they
 * released.
 */
using System;

namespace Bellero.Shared.Helpers
{
    public static class MemoryHelper
    {
	    public static void PerformGarbageCollection()
	    {
            GC.Collect();
		    GC.WaitForPendingFinalizers();
		    GC.Collect();
	    }
    }
}
