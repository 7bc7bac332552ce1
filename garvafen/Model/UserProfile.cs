/*
 * Describes the field layout of a user profile passed to native code, with each text field
 * declared as a fixed-length inline character buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace garvafen.Model
{
    [StructLayout(LayoutKind.Sequential)]
    public class UserProfile
    {
	    /// <summary>
	    /// SizeConst gives each buffer's length in characters: 64 here, then 256, 4, 16, 128 and
	    /// 128 below.
	    /// </summary>
	    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
	    public string name;
	    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string organization;
	    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public string country_code;
	    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string locale;
	    public OperatingSystem os; 
	    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string os_details;
	    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string extra_field;
    }
}
