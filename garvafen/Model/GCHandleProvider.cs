/*
 * Pins a reference to an object in a GCHandle for as long as the provider lives, and gives the
 * handle's pointer for a NotificationMessage. Dispose frees the handle.
 */
using System;
using System.Runtime.InteropServices;

namespace garvafen.Model
{
    public class GCHandleProvider : IDisposable
    {
        private GCHandle handle;

        public GCHandleProvider(object target)
        {
            handle = GCHandle.Alloc(target);
        }

        public IntPtr Pointer => GCHandle.ToIntPtr(handle);

        public void Dispose()
        {
            if (handle.IsAllocated)
            {
                handle.Free();
            }
        }
    }
}
