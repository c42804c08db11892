using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Dotnet_Desktop.Classes
{
    /// <summary>
    /// Gives the UNC form (\\server\share\...) of a path on a mapped network drive, through the
    /// Windows networking API. Throws for a path that is not on a network drive.
    /// </summary>
    public static class uncpath
    {
        const int UNIVERSAL_NAME_INFO_LEVEL = 1;
        const int ERROR_MORE_DATA = 234;

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        static extern int WNetGetUniversalName(string localPath, int infoLevel, IntPtr buffer, ref int bufferSize);

        public static string GetUniversalName(string localPath)
        {
            int size = 0;
            // The first call only asks for the buffer size.
            int result = WNetGetUniversalName(localPath, UNIVERSAL_NAME_INFO_LEVEL, IntPtr.Zero, ref size);
            if (result != ERROR_MORE_DATA) throw new Win32Exception(result);

            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                result = WNetGetUniversalName(localPath, UNIVERSAL_NAME_INFO_LEVEL, buffer, ref size);
                if (result != 0) throw new Win32Exception(result);
                // UNIVERSAL_NAME_INFO holds one pointer, to the name further on in the same buffer.
                return Marshal.PtrToStringUni(Marshal.ReadIntPtr(buffer));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
