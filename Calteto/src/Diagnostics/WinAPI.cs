/*
 * Wraps Win32 calls in static helpers: shell file operations move or recycle files, NetAPI calls
 * find a domain controller and list the current user's global and local groups, and kernel32 path
 * calls shorten or expand file names. The two group methods share ExtractGroups to walk the buffer
 * NetAPI fills. Each native buffer they or GetDomainControlInfo receive is released with
 * NetApiBufferFree in a finally block. GetGlobalGroups calls GetDomainControlInfo first to choose
 * the server it asks. The other kernel32 and user32 entry points are exposed unchanged for
 * callers.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Threading;

namespace Calteto.Diagnostics
{
   public class WinAPI
   {
      /// <summary>
      /// Operation codes for SHFILEOPSTRUCT.wFunc.
      /// </summary>
      private const int FO_DELETE = 3;
      private const int FO_COPY   = 2;
      private const int FO_MOVE   = 1;
      
      /// <summary>
      /// Bit flags, combined with | and stored in fFlags.
      /// </summary>
      private const int FOF_SILENT = 4;
      private const int FOF_ALLOWUNDO = 64;
      private const int FOF_NOCONFIRMATION = 16;
      private const int FOF_WANTMAPPINGHANDLE = 32;
      private const int FOF_RENAMEONCOLLISION = 8;

      /// <summary>
      /// Passed as PrefMaxLen so NetAPI allocates a buffer large enough for every entry instead of
      /// cutting the list at a size limit.
      /// </summary>
      private const int MAX_PREFERRED_LENGTH = -1;

      /// <summary>
      /// Field order and types mirror the native shell structure, and CharSet.Auto matches the
      /// string marshaling of the SHFileOperation import below.
      /// </summary>
      [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
      private struct SHFILEOPSTRUCT
      {
         public IntPtr hwnd;
         [MarshalAs(UnmanagedType.U4)]
         public int wFunc;
         public string pFrom;
         public string pTo;
         /// <summary>
         /// The native field is a 16-bit word, so the combined flags are cast to short before they
         /// are stored here.
         /// </summary>
         public short fFlags;
         [MarshalAs(UnmanagedType.Bool)]
         public bool fAnyOperationsAborted;
         public IntPtr hNameMappings;
         public string lpszProgressTitle;
      }

      /// <summary>
      /// Returns zero on success; with SetLastError set, Marshal.GetLastWin32Error can read the
      /// error after the call.
      /// </summary>
      [DllImport("shell32.dll", 
         CharSet=CharSet.Auto, 
         SetLastError=true)]
      private static extern int SHFileOperation(ref SHFILEOPSTRUCT FileOp);

      private WinAPI()
      {
      }

      /// <summary>
      /// Moves FromFile onto ToFile through the shell; FOF_NOCONFIRMATION answers any overwrite
      /// prompt for the user. Returns SHFileOperation's result, which is zero on success.
      /// </summary>
      public static int ReplaceFile(string FromFile, string ToFile)
      {
         int retVal = -1;
         SHFILEOPSTRUCT shFileOp;

         try
         {
            // pFrom and pTo are lists ended by an empty string. The marshaler adds one terminating
            // null, and this extra one closes the list, so without it the shell would read past
            // the name.
            FromFile += '\0';
            ToFile += '\0';

            shFileOp = new SHFILEOPSTRUCT();
            shFileOp.wFunc = FO_MOVE;
            shFileOp.fFlags =  (short)(FOF_NOCONFIRMATION | FOF_WANTMAPPINGHANDLE);
            shFileOp.pFrom = FromFile;
            shFileOp.pTo = ToFile;

            retVal = SHFileOperation(ref shFileOp);
         }
         catch(Exception)
         {
            throw;
         }
         return retVal;
      }

      /// <summary>
      /// Passing IntPtr.Zero releases the lock; only one window can be locked at a time.
      /// </summary>
      [DllImport("User32.dll")]
      public static extern bool LockWindowUpdate(IntPtr hWndLock);

      /// <summary>
      /// The A suffix binds the ANSI entry point, which matches the default ANSI string marshaling
      /// of DllImport; the three byte counts come back through the ref arguments, and a nonzero
      /// return means success.
      /// </summary>
      [DllImport("kernel32.dll")]
      public static extern int GetDiskFreeSpaceExA(string lpDirectoryName, ref ulong lpFreeBytesAvailable, ref ulong lpTotalNumberOfBytes, ref ulong lpTotalNumberOfFreeBytes);

      /// <summary>
      /// Before calling GlobalMemoryStatusEx the caller must set dwLength to Marshal.SizeOf of this
      /// struct, or the call fails.
      /// </summary>
      public struct MEMORYSTATUSEX
      {
         public UInt32 dwLength;
         public UInt32 dwMemoryLoad;
         public UInt64 ullTotalPhys;
         public UInt64 ullAvailPhys;
         public UInt64 ullTotalPageFile;
         public UInt64 ullAvailPageFile;
         public UInt64 ullTotalVirtual;
         public UInt64 ullAvailVirtual;
         public UInt64 ullAvailExtendedVirtual;
      }

      [DllImport("kernel32.dll")]
      public static extern int GlobalMemoryStatusEx(ref MEMORYSTATUSEX msex);

      /// <summary>
      /// Both calls return the characters written without the null, or the size needed with the
      /// null when the buffer is too small, or zero on failure.
      /// </summary>
      [DllImport("kernel32.dll", CharSet=CharSet.Auto, SetLastError=true)]
      [return: MarshalAs(UnmanagedType.U4)] 
      private static extern int GetLongPathName(
         [MarshalAs(UnmanagedType.LPTStr)] string lpszShortPath, 
         [MarshalAs(UnmanagedType.LPTStr)] StringBuilder lpszLongPath,
         [MarshalAs(UnmanagedType.U4)] int cchBuffer);

      [DllImport("kernel32.dll", CharSet=CharSet.Auto, SetLastError=true)]
      [return: MarshalAs(UnmanagedType.U4)] 
      private static extern int GetShortPathName(
         [MarshalAs(UnmanagedType.LPTStr)] string lpszLongPath, 
         [MarshalAs(UnmanagedType.LPTStr)] StringBuilder lpszShortPath,
         [MarshalAs(UnmanagedType.U4)] int cchBuffer);

      /// <summary>
      /// FOF_ALLOWUNDO sends the file to the Recycle Bin instead of deleting it, and FOF_SILENT
      /// with FOF_NOCONFIRMATION suppresses progress and prompts. Returns SHFileOperation's result,
      /// or -1 when the call throws; in that case a warning is traced and nothing is rethrown.
      /// </summary>
      public static int MoveFileToRecycleBin(string FilePath)
      {
         int retVal = -1;

         // Paired with ProgTraceLeave in the finally block, so the trace stays balanced on every
         // path.
         CaltetoDiag.ProgTraceEnter();
         try
         {
            FilePath += '\0';

            SHFILEOPSTRUCT shFileOp = new SHFILEOPSTRUCT();
            
            shFileOp = new SHFILEOPSTRUCT();
            shFileOp.wFunc = FO_DELETE;
            shFileOp.fFlags = (short)(FOF_ALLOWUNDO | FOF_NOCONFIRMATION | FOF_SILENT);
            shFileOp.pFrom = FilePath;

            retVal = SHFileOperation(ref shFileOp);
         }
         catch(Exception Ex)
         {
            CaltetoDiag.TraceWarning(
               String.Format("Could not move file {0} to recycle bin, reason {1}", FilePath, Ex.Message)
               );
         }
         finally
         {
            CaltetoDiag.ProgTraceLeave();
         }
         return retVal;
      }

      /// <summary>
      /// A class so the GUID argument of DsGetDcName can be passed as null, which a struct
      /// parameter cannot be.
      /// </summary>
      [StructLayout(LayoutKind.Sequential)]
      public class GuidAsClass
      {
         public Guid DomainGuid = new Guid();
      }

      /// <summary>
      /// Field order must match the native structure, because Marshal.PtrToStructure fills it
      /// straight from the buffer DsGetDcName returns.
      /// </summary>
      [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
      public struct DOMAIN_CONTROLLER_INFO
      {
         public string DomainControllerName ;
         public string DomainControllerAddress ;
         public int DomainControllerAddressType ;
         public Guid DomainGuid ;
         public string DomainName ;
         public string DnsForestName ;
         public int Flags ;
         public string DcSiteName ;
         public string ClientSiteName ;
      }
      
      [DllImport("netapi32.dll", CharSet=CharSet.Auto)]
      private static extern int DsGetDcName(string ComputerName, string DomainName, 
         [In] GuidAsClass DomainGuid, string SiteName, int Flags, out IntPtr pDCI ); 
      
      /// <summary>
      /// With null names, null GUID and zero flags, it asks for a controller of the computer's own
      /// domain. Any nonzero return gives a default struct whose string fields are null.
      /// </summary>
      public static DOMAIN_CONTROLLER_INFO GetDomainControlInfo()
      {
         IntPtr DomainPtr = IntPtr.Zero;
         try
         {
            if (DsGetDcName(null, null, null, null, 0, out DomainPtr) != 0)
               return new DOMAIN_CONTROLLER_INFO();
            // PtrToStructure copies the fields, strings included, into managed memory, so the
            // finally block can free the native buffer once the return value is built.
            return (DOMAIN_CONTROLLER_INFO) Marshal.PtrToStructure(DomainPtr, typeof(DOMAIN_CONTROLLER_INFO));
         }
         finally
         {
            if (DomainPtr != IntPtr.Zero)
               NetApiBufferFree(DomainPtr);
         }
      }

      private enum NetUserGroupsLevel
      {
         GROUP_USERS_INFO_0 = 0
      }

      [DllImport("Netapi32.dll")]
      private static extern int NetUserGetLocalGroups(
               [MarshalAs(UnmanagedType.LPWStr)] string ServerName,
               [MarshalAs(UnmanagedType.LPWStr)] string UserName,
               NetUserGroupsLevel Level,
               int Flags,
               out IntPtr BufPtr,
               int PrefMaxLen,
               out int EntriesRead,
               out int TotalEntries);

      [DllImport("Netapi32.dll")]
      private static extern int NetUserGetGroups(
         [MarshalAs(UnmanagedType.LPWStr)] string ServerName,
         [MarshalAs(UnmanagedType.LPWStr)] string UserName,
         NetUserGroupsLevel Level,
         out IntPtr BufPtr,
         int PrefMaxLen,
         out int EntriesRead,
         out int TotalEntries);

      [DllImport("Netapi32.dll")]
      private static extern int NetApiBufferFree(IntPtr Buffer);

      [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
      public struct LOCALGROUP_USERS_INFO_0
      {
         public string GroupName;
      } 

      /// <summary>
      /// Reads EntriesRead consecutive records, each one pointer wide because the struct holds only
      /// a string pointer; three entries in a 64-bit process are read at offsets 0, 8 and 16.
      /// Returns null, not an empty array, when EntriesRead is zero or less.
      /// </summary>
      private static string[] ExtractGroups(IntPtr bufPtr, int EntriesRead)
      {
         string[] GroupArray = null;
         if (EntriesRead > 0)
         {
            GroupArray = new string[EntriesRead];

            IntPtr iter = bufPtr;
            for (int i = 0; i < EntriesRead; i++)
            {
               LOCALGROUP_USERS_INFO_0 lui = (LOCALGROUP_USERS_INFO_0)
                  Marshal.PtrToStructure( iter, typeof(LOCALGROUP_USERS_INFO_0) );

               GroupArray[i] = lui.GroupName;
               // The pointer is cast through long, so the addition works in both 32- and 64-bit
               // processes.
               iter = (IntPtr) ((long) iter + Marshal.SizeOf( typeof(LOCALGROUP_USERS_INFO_0) ));
            }
         }
         return GroupArray;
      }

      /// <summary>
      /// Asks the domain controller found by GetDomainControlInfo for the logged-on user's groups;
      /// a failed lookup leaves the server name null, which NetUserGetGroups takes as the local
      /// computer. The names come from ExtractGroups, so the result is null when no entries are
      /// read.
      /// </summary>
      public static string[] GetGlobalGroups()
      {
         int EntriesRead, TotalEntries;
         IntPtr bufPtr = IntPtr.Zero;
         string[] GroupArray = null;
         try
         {
            AppDomain myDomain = Thread.GetDomain();
            // Makes Thread.CurrentPrincipal a WindowsPrincipal, which the cast on the next line
            // needs.
            myDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
            WindowsPrincipal myPrincipal = (WindowsPrincipal)Thread.CurrentPrincipal;

            NetUserGetGroups(
               GetDomainControlInfo().DomainControllerName,
               SystemInformation.UserName, 
               NetUserGroupsLevel.GROUP_USERS_INFO_0, 
               out bufPtr, MAX_PREFERRED_LENGTH, out EntriesRead, out TotalEntries);

            GroupArray = ExtractGroups(bufPtr, EntriesRead);
         }
         finally
         {
            // Frees the buffer only after ExtractGroups has copied the names out, and only when
            // NetAPI returned one.
            if (bufPtr != IntPtr.Zero)
               NetApiBufferFree(bufPtr);
         }
         return GroupArray;
      }

      /// <summary>
      /// Lists the local groups of the current Windows identity on this computer, passing the
      /// principal's Identity.Name. As with GetGlobalGroups, the result is null when no entries are
      /// read.
      /// </summary>
      public static string[] GetLocalGroups()
      {
         string[] GroupArray = null;
         IntPtr bufPtr = IntPtr.Zero;
         try
         {
            AppDomain myDomain = Thread.GetDomain();
            myDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
            WindowsPrincipal myPrincipal = (WindowsPrincipal)Thread.CurrentPrincipal;
            
            int EntriesRead, TotalEntries;
            NetUserGetLocalGroups(SystemInformation.ComputerName, myPrincipal.Identity.Name, 
               NetUserGroupsLevel.GROUP_USERS_INFO_0, 1, out bufPtr, MAX_PREFERRED_LENGTH,
               out EntriesRead, out TotalEntries);

            GroupArray = ExtractGroups(bufPtr, EntriesRead);
         }
         finally
         {
            if (bufPtr != IntPtr.Zero)
               NetApiBufferFree(bufPtr);
         }
         return GroupArray;
      }

      public static void GetAllGroups()
      {
      }

      /// <summary>
      /// A result of 0 is a failure and a result above 255 means the buffer was too small; in both
      /// cases Name comes back unchanged.
      /// </summary>
      public static string ToShortFileName(string Name)
      {
         StringBuilder ShortPath = new StringBuilder(255);
         int Length = WinAPI.GetShortPathName(Name, ShortPath, 255);
         return Length == 0 || Length > 255 ? Name : ShortPath.ToString();
      }

      /// <summary>
      /// Expands short 8.3 components into their long names, with the same fallback to Name as
      /// ToShortFileName.
      /// </summary>
      public static string ToLongFileName(string Name)
      {
         StringBuilder LongPath = new StringBuilder(255);
         int Length = WinAPI.GetLongPathName(Name, LongPath, 255);
         return Length == 0 || Length > 255 ? Name : LongPath.ToString();
      }

      /// <summary>
      /// Path.GetTempPath can return a short 8.3 path, so it is expanded here.
      /// </summary>
      public static string GetTempPath()
      {
         return ToLongFileName(Path.GetTempPath());
      }

      /// <summary>
      /// Path.GetTempFileName creates an empty file with a unique name; only the name returned for
      /// it is expanded.
      /// </summary>
      public static string GetTempFileName()
      {
         return ToLongFileName(Path.GetTempFileName());
      }
   }
}
