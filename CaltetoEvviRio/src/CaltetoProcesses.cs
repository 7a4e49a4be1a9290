using System;
using System.Runtime.InteropServices;
using System.Collections;
using Calteto.Diagnostics;
namespace Calteto.EvviRio
{
	internal class CaltetoProcesses : Hashtable
	{

		/// <summary>
		/// Sets the position and dimensions of a window.
		/// </summary>
		[DllImport("User32.dll", ExactSpelling=true, CharSet=CharSet.Auto)]
		public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int cx, int cy, bool repaint);



		[DllImport("user32.dll", CharSet=CharSet.Auto)]
		public static extern bool SetWindowPos(IntPtr hWnd,IntPtr hWndInsertAfter,int x, int y,int Width, int Height, SetWindowPosFlags flags);
		public enum SetWindowPosFlags:int
		{
			//Retains the size (ignores the cx and cy parameters). 
			SWP_NOSIZE = 0x0001,
			//Retains the current position (ignores X and Y parameters). 
			SWP_NOMOVE = 0x0002,
			//Retains the current Z order (ignores the hWndInsertAfter parameter). 
			SWP_NOZORDER = 0x0004,
			//Does not redraw changes. If this flag is set, no repainting of any kind occurs. This applies to the client area, the nonclient area (including the title bar and scroll bars), and any part of the parent window uncovered as a result of the window being moved. When this flag is set, the application must explicitly invalidate or redraw any parts of the window and parent window that need redrawing. 
			SWP_NOREDRAW = 0x0008,
			// Does not activate the window. If this flag is not set, the window is activated and moved to the top of either the topmost or nontopmost group (depending on the setting of the hWndInsertAfter parameter).
			SWP_NOACTIVATE = 0x0010,
		}

		//Get the window Dimensions
		[DllImport("user32.dll")] 
		internal static extern int GetWindowRect(int hWnd, ref RECT rc ); 

		internal struct RECT 
		{ 
			public int left; 
			public int top; 
			public int right; 
			public int bottom; 
		}

		//Set the window text
		[DllImport("user32")]
		internal static extern bool SetWindowText(IntPtr hwnd,string text);
		//Get the foreground window
		[DllImport("user32")] 
		internal static extern IntPtr GetForegroundWindow();

		//Set the foreground window
		[DllImport("user32")] 
		internal static extern bool SetForegroundWindow(IntPtr hWnd);
		//Get process ID for a window
		[DllImport("user32")] 
		internal static extern int GetWindowThreadProcessId(IntPtr hWnd, ref int lpdwProcessId);

		[DllImport("User32.dll")]
		internal static extern bool ShowWindow(IntPtr hWnd, frmMainForm.CmdShow CmdShow);

		[DllImport("User32.dll")]
		internal static extern bool LockWindowUpdate(IntPtr hWndLock);

		[DllImport("User32.dll")]
		internal static extern bool IsWindow(IntPtr hWnd);

		public override void Add(object key,object value)
		{
			Calteto.Diagnostics.CaltetoDiag.ProgTraceEnter();
			try
			{
				if (!(value is CaltetoProcess))
				{
					throw new System.InvalidCastException("object is not of type CaltetoProcess");
				}
				base.Add(key, value);
			}
			finally
			{
				Calteto.Diagnostics.CaltetoDiag.ProgTraceLeave();
			}
		}
		internal CaltetoProcesses(IntPtr hWnd) : base (5)
		{
			Calteto.Diagnostics.CaltetoDiag.ProgTraceEnter();
			Calteto.Diagnostics.CaltetoDiag.ProgTraceLeave();
		}
	}
}
