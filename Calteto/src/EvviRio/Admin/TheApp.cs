/*
 * Holds per-user application state in static members: a registry key for settings, two per-user
 * folders, the group level and user type, the main window size and the last chosen paths. The
 * static constructor runs first and opens the writable registry key by trimming
 * Application.UserAppDataRegistry's name. If that fails, it falls back to the WinForms key itself.
 * All the registry-backed properties then read and write under whichever key was chosen.
 */
using System;
using Microsoft.Win32;
using System.Threading;
using System.Security.Principal;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Calteto.Diagnostics;

namespace Calteto.EvviRio.Admin
{
   public sealed class TheApp
   {
      /// <summary>
      /// Registry value names for the last chosen backup and program update paths.
      /// </summary>
      private const string LAST_BACKUP_PATH_SELECTED_VALUE = "LastPathSelected";
      private const string LAST_PROGRAM_UPDATE_PATH_SELECTED_VALUE = "LastProgramPathSelected";
      public const string LOOKUP_EXTENTION = ".lkp";
      public const string LOOKUP_FOLDER_NAME = "lookup.lkp";
      public const char LOOKUP_USER_TYPE = 'L';

      /// <summary>
      /// Stays null if the static constructor's try block fails before assigning it.
      /// </summary>
      private static readonly DirectoryInfo _UserAppRootFolderForDOS;
      private static readonly DirectoryInfo _UserAppRootFolderForWindows;
      private static ushort _GroupLevel;
      private static char _UserType;
      public static readonly RegistryKey UserAppKey;

      public static ushort GroupLevel
      {
         get { return _GroupLevel; }
         set { _GroupLevel = value; }
      }

      public static char UserType
      {
         get { return _UserType; }
         set { _UserType = value; }
      }

      public static Size MDISavedSize
      {
         get
         {
            // Each saved dimension is checked on its own against the primary screen's working
            // area, and an oversized one falls back to its default.
            int height = Screen.PrimaryScreen.WorkingArea.Height;
            int width = Screen.PrimaryScreen.WorkingArea.Width;
            int savedHeight = (int)UserAppKey.GetValue("MDIHeight", 566);
            int savedWidth = (int)UserAppKey.GetValue("MDIWidth", 346);

            // For example, a saved height of 900 on a 768-high working area gives 566, while a
            // saved 700 is kept.
            if (savedHeight > height)
               height = 566;
            else
               height = savedHeight;

            if (savedWidth > width)
               width = 346;
            else
               width = savedWidth;

            return new Size(width, height);
         }
         set
         {
            // No range check is done when saving; clamping only happens when the size is read
            // back.
            UserAppKey.SetValue("MDIWidth", value.Width);
            UserAppKey.SetValue("MDIHeight", value.Height);
         }
      }

      public static string LastBackupPathSelected
      {
         // Returns an empty string when the value was never saved.
         get { return UserAppKey.GetValue(LAST_BACKUP_PATH_SELECTED_VALUE, String.Empty).ToString(); }
         set { UserAppKey.SetValue(LAST_BACKUP_PATH_SELECTED_VALUE, value); }
      }

      public static string LastProgramUpdatePathSelected
      {
         get { return UserAppKey.GetValue(LAST_PROGRAM_UPDATE_PATH_SELECTED_VALUE, String.Empty).ToString(); }
         set { UserAppKey.SetValue(LAST_PROGRAM_UPDATE_PATH_SELECTED_VALUE, value); }
      }

      public static string GetNTUserName(bool ThrowExceptions)
      {
         string userName = String.Empty;
         try
         {
            AppDomain myDomain = Thread.GetDomain();
            // Setting the WindowsPrincipal policy makes Thread.CurrentPrincipal a
            // WindowsPrincipal, which the cast below needs.
            myDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
            userName = ((WindowsPrincipal)Thread.CurrentPrincipal).Identity.Name;
         }
         catch(Exception Ex)
         {
            // When ThrowExceptions is false, the returned text starts with "Unable to get user
            // name" instead of being an account name.
            if (ThrowExceptions)
               throw;
            userName = "Unable to get user name, reason: - " + Ex.Message;
         }
         return userName;
      }

      /// <summary>
      /// Same lookup without a try block, so any exception reaches the caller.
      /// </summary>
      public static string GetNTUserName()
      {
         string userName = String.Empty;
         AppDomain myDomain = Thread.GetDomain();
         myDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
         userName = ((WindowsPrincipal)Thread.CurrentPrincipal).Identity.Name;
         return userName;
      }

      public static string UserAppRootFolderForDOS
      {
         get { return _UserAppRootFolderForDOS.FullName; }
      }

      public static string UserAppRootFolderForWindows
      {
         get { return _UserAppRootFolderForWindows.FullName; }
      }

      static TheApp()
      {
         _GroupLevel = 0;
         _UserType = ' ';
         try
         {
            // For a name like "HKEY_CURRENT_USER\Co\Prod\1.0", the indices keep "Co\Prod",
            // dropping the hive prefix and the last segment.
            int startIndex = Application.UserAppDataRegistry.Name.IndexOf("\\") + 1;
            int endIndex = Application.UserAppDataRegistry.Name.LastIndexOf("\\");
            string keyPath = Application.UserAppDataRegistry.Name.Substring(0, endIndex);
            keyPath = keyPath.Substring(startIndex);

            // Opened writable so the property setters can call SetValue.
            UserAppKey = Registry.CurrentUser.OpenSubKey(keyPath, true);
            _UserAppRootFolderForWindows = new DirectoryInfo(Application.UserAppDataPath).Parent;
            _UserAppRootFolderForDOS = new DirectoryInfo(
               Path.Combine(Environment.GetEnvironmentVariable("userprofile"), Application.CompanyName));
         }
         catch(Exception Ex)
         {
            CaltetoDiag.ProcessTopLevelError(Ex);
            // The fallback is the WinForms per-user key, which still includes the last segment.
            UserAppKey = Application.UserAppDataRegistry;
         }
         // Logs a null path and exists=false when the DOS folder was never set.
         CaltetoDiag.TraceInfo(
            String.Format("UserAppFolder set to {0}, exists={1}", _UserAppRootFolderForDOS == null ? null : _UserAppRootFolderForDOS.FullName, _UserAppRootFolderForDOS != null && _UserAppRootFolderForDOS.Exists)
            );
      }

      /// <summary>
      /// The private constructor stops instances being created; only the static members are used.
      /// </summary>
      private TheApp()
      {
      }
   }
}
