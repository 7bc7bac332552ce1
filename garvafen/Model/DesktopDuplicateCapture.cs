/*
 * Reads the identity of a graphics adapter from DXGI, for the SDK's capture: GetProperAdapter
 * creates a DXGI 1.1 factory, takes the adapter at the given index and fills its LUID, vendor,
 * device and subsystem ids. It returns false when DXGI or the adapter can't be had.
 */
using BeamOpWrapper;
using System;
using System.Runtime.InteropServices;

namespace garvafen.Model
{
    public class DesktopDuplicateCapture
    {
        private static readonly Guid IID_IDXGIFactory1 = new Guid("770aae78-f26f-4dba-a829-253c83d1b387");

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DXGI_ADAPTER_DESC1
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string Description;
            public uint VendorId;
            public uint DeviceId;
            public uint SubSysId;
            public uint Revision;
            public UIntPtr DedicatedVideoMemory;
            public UIntPtr DedicatedSystemMemory;
            public UIntPtr SharedSystemMemory;
            public uint AdapterLuidLowPart;
            public int AdapterLuidHighPart;
            public uint Flags;
        }

        // The methods of the base interfaces are listed only to keep the vtable order.
        [ComImport, Guid("770aae78-f26f-4dba-a829-253c83d1b387"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IDXGIFactory1
        {
            void SetPrivateData();
            void SetPrivateDataInterface();
            void GetPrivateData();
            void GetParent();
            void EnumAdapters();
            void MakeWindowAssociation();
            void GetWindowAssociation();
            void CreateSwapChain();
            void CreateSoftwareAdapter();
            [PreserveSig]
            int EnumAdapters1(uint adapter, out IDXGIAdapter1 ppAdapter);
        }

        [ComImport, Guid("29038f61-3839-4626-91fd-086879011a05"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IDXGIAdapter1
        {
            void SetPrivateData();
            void SetPrivateDataInterface();
            void GetPrivateData();
            void GetParent();
            void EnumOutputs();
            void GetDesc();
            void CheckInterfaceSupport();
            [PreserveSig]
            int GetDesc1(out DXGI_ADAPTER_DESC1 pDesc);
        }

        [DllImport("dxgi.dll")]
        private static extern int CreateDXGIFactory1(ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppFactory);

        public bool GetProperAdapter(int adapterIndex, out GetAdapterResult result)
        {
            result = default(GetAdapterResult);
            if (adapterIndex < 0)
            {
                return false;
            }

            object factoryObject = null;
            IDXGIAdapter1 adapter = null;
            try
            {
                Guid riid = IID_IDXGIFactory1;
                if (CreateDXGIFactory1(ref riid, out factoryObject) < 0)
                {
                    return false;
                }

                IDXGIFactory1 factory = (IDXGIFactory1)factoryObject;
                if (factory.EnumAdapters1((uint)adapterIndex, out adapter) < 0)
                {
                    return false;
                }

                if (adapter.GetDesc1(out DXGI_ADAPTER_DESC1 desc) < 0)
                {
                    return false;
                }

                result.adapterId.LowPart = desc.AdapterLuidLowPart;
                result.adapterId.HighPart = desc.AdapterLuidHighPart;
                result.vendorId = desc.VendorId;
                result.deviceId = desc.DeviceId;
                result.system_id = desc.SubSysId;
                return true;
            }
            catch (Exception)
            {
                // No dxgi.dll (not Windows) or no DXGI 1.1.
                return false;
            }
            finally
            {
                if (adapter != null)
                {
                    Marshal.ReleaseComObject(adapter);
                }
                if (factoryObject != null)
                {
                    Marshal.ReleaseComObject(factoryObject);
                }
            }
        }
    }
}
