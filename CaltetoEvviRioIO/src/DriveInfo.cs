using System;
using System.Runtime.InteropServices;

namespace Calteto.EvviRio.IO
{
    /// <summary>
    /// Free space of the disk that holds a folder.
    /// </summary>
    public sealed class DriveInfo
    {
        private DriveInfo()
        {
        }

        [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetDiskFreeSpaceEx(string lpDirectoryName,
            ref long lpFreeBytesAvailable,
            ref long lpTotalNumberOfBytes,
            ref long lpTotalNumberOfFreeBytes);
    }
}
