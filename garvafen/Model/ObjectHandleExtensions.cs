/*
 * Turns managed objects into opaque IntPtr values for native callers by allocating weak GCHandles
 * and converting them with GCHandle.ToIntPtr. A weak handle does not keep its target alive: once
 * the object is collected, the handle's Target reads null. Each handle stays allocated until Free
 * is called on it, and GCHandle.FromIntPtr recovers the handle from the pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace garvafen.Model
{
    /// <summary>Utility extensions for working with GCHandles</summary>
    public static class ObjectHandleExtensions
    {
        /// <summary>Allocates a weak GCHandle for the target and returns an IntPtr for the allocated handle</summary>
        /// <param name="target">The instance for which to allocate a handle</param>
        /// <returns>
        /// An IntPtr representing the allocated GCHandle. Note that this IS NOT a pointer to the object,
        /// but an opaque representation of the allocated handle instance itself
        /// </returns>
        public static IntPtr ToIntPtr(this object target)
        {
            // Allocates and converts in one step; the new handle can afterwards be reached only
            // through the returned value.
            return ToIntPtr(GCHandle.Alloc(target, GCHandleType.Weak));
        }

        /// <summary>Allocates a weak GCHandle for the target and returns the allocated handle</summary>
        /// <param name="target">The instance for which to allocate a handle</param>
        /// <returns>The GCHandle representing the target</returns>
        public static GCHandle ToGcHandle(this object target)
        {
            return GCHandle.Alloc(target, GCHandleType.Weak);
        }

        /// <summary>
        /// Convert the handle into an IntPtr representing the allocated GCHandle.
        /// Note that this IS NOT a pointer to the object, but an opaque representation of the allocated handle instance itself
        /// </summary>
        /// <param name="target">The GCHandle to turn into a balanced IntPtr</param>
        /// <returns>
        /// An IntPtr representing the GCHANdle itself (strictly speaking, it's just the agnostic memory
        /// representation of the target GCHandle instance)
        /// </returns>
        public static IntPtr ToIntPtr(this GCHandle target)
        {
            // Returns the handle's own value, so converting the same handle twice gives the same
            // IntPtr and allocates nothing.
            return GCHandle.ToIntPtr(target);
        }
    }
}
