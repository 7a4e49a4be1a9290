using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Calteto.EvviRio;
using Calteto.EvviRio.Admin;
using Calteto.Diagnostics;

namespace Calteto.EvviRio
{

	/// <summary>
	/// Implements an <see cref="CaltetoMenu">CaltetoMenu</see> node used to
	/// launch date selection operations.
	/// </summary>
	public class CaltetoMenuParamDate :
		CaltetoMenuParamNode
	{
		public const string FIRST_DATE_PARAM_NAME = "parameter_datemax";
		
		protected readonly string FIRST_DATE_PARAM_KEY;
		protected readonly string _BooksSuffix;
		protected readonly string _BooksLocation;

		/// <summary>
		/// Stores a selected date by writing it in a file in the
		/// user's application folder.
		/// </summary>
		/// <param name="DateParamName">Date parameter to set.</param>
		/// <param name="DateValue">Value to set the date parameter to.</param>
		protected void SaveDateParam (string DateParamName, string DateValue)
		{
			CaltetoDiag.ProgTraceEnter ();
			try
			{
				string key = 
					Convert.ToBase64String(
					Encoding.ASCII.GetBytes (
					_BooksLocation + _BooksSuffix + DateParamName)).Replace('/', '_');
				StreamWriter writer = 
					new StreamWriter (
					Path.Combine(TheApp.UserAppRootFolderForWindows, key), false);
				try
				{
					writer.AutoFlush = true;
					writer.Write (DateValue);
				}
				finally
				{
					writer.Close();
					writer = null;
				}
			}
			catch (Exception SomeError)
			{
				CaltetoDiag.TraceError (SomeError);
			}
			finally
			{ CaltetoDiag.ProgTraceLeave (); }
		}

		/// <summary>
		/// Reads a date previously stored in the user's application folder by
		/// <code>SaveDateParam</code>.
		/// </summary>
		/// <param name="DateParamName">Parameter whose value is to be
		/// read.</param>
		/// <returns>The date corresponding to <code>DateParamName</code>.</returns>
		protected DateTime GetDateParam (string DateParamName)
		{
			DateTime DateParam = DateTime.Now;
			CaltetoDiag.ProgTraceEnter ();
			try
			{			
				string key = 
					Convert.ToBase64String(
					Encoding.ASCII.GetBytes (
					_BooksLocation + _BooksSuffix + DateParamName)).Replace('/', '_');
				if (File.Exists (Path.Combine(TheApp.UserAppRootFolderForWindows, key)))
				{
					StreamReader reader = 
						new StreamReader (Path.Combine(TheApp.UserAppRootFolderForWindows, key));
					try
					{
						DateParam = DateTime.ParseExact (reader.ReadLine(), "ddMMyy", System.Globalization.CultureInfo.InvariantCulture);
					}
					finally
					{
						reader.Close();
						reader = null;
					}
				}
			}
			catch (Exception SomeError)
			{
				CaltetoDiag.TraceError (SomeError);
			}
			finally
			{ CaltetoDiag.ProgTraceLeave (); }
			return DateParam;
		}

		protected string _StartDate = string.Empty;
		/// <summary>
		/// The opening date.
		/// </summary>
		public string StartDate
		{
			get {return _StartDate;}
			set
			{
				_Params [FIRST_DATE_PARAM_KEY] = FIRST_DATE_PARAM_KEY + value;
				_StartDate = value;
			}
		}

		protected CaltetoMenuParamDate (string DisplayText, string ToolTipText, string FirstDatParamKey, string BooksLocation, string BooksSuffix) : base (DisplayText, ToolTipText)
		{
			_BooksLocation = BooksLocation;
			_BooksSuffix = BooksSuffix;
			FIRST_DATE_PARAM_KEY = FirstDatParamKey;
			_Params.Add (FIRST_DATE_PARAM_KEY, FIRST_DATE_PARAM_KEY);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="DisplayText">Node display caption.</param>
		/// <param name="ToolTipText">Node tip caption.</param>
		/// <param name="BooksLocation">Identifies the location the
		/// node applies to.</param>
		/// <param name="BooksSuffix">Identifies the Data State the
		/// node applies to.</param>
		public CaltetoMenuParamDate (string DisplayText, string ToolTipText, string BooksLocation, string BooksSuffix) : base (DisplayText, ToolTipText)
		{
			_BooksLocation = BooksLocation;
			_BooksSuffix = BooksSuffix;
			FIRST_DATE_PARAM_KEY = "dc";
			_Params.Add (FIRST_DATE_PARAM_KEY, FIRST_DATE_PARAM_KEY);
		}

		/// <summary>
		/// Performs all actions necessary before this selection node is
		/// launched.
		/// </summary>
		/// <returns>Returns <code>true</code> if all operations were 
		/// succesfully attempted.</returns>
		public override bool PreLaunch()
		{
			CaltetoDiag.ProgTraceEnter ();
			bool ret = false;
			frmDateSelection dlgNewDate = null;
			try
			{
				dlgNewDate = new frmDateSelection ();
				dlgNewDate.StartDate = GetDateParam (this.GetType().Name + "Start");
				dlgNewDate.PromptText = this.Text;
				if (dlgNewDate.ShowDialog() == DialogResult.OK)
				{
					StartDate = dlgNewDate.StartDateDOS;
					ret = true;
					SaveDateParam (this.GetType().Name + "Start" , StartDate);
				}
			}
			finally
			{
				if (dlgNewDate != null)
				{
					try
					{
						dlgNewDate.Dispose();
						dlgNewDate = null;
					}
					catch (Exception){}
				}
				CaltetoDiag.ProgTraceLeave ();
			}
			return ret;
		}
	}

	/// <summary>
	/// Implements an <see cref="CaltetoMenu">CaltetoMenu</see> node used to
	/// launch date range selection operations.
	/// </summary>
	public class CaltetoMenuParamDateRange :
		CaltetoMenuParamDate
	{
		protected const string LAST_DATE_PARAM_KEY = "dc";
		public const string LAST_DATE_PARAM_NAME = "parameter_datemin";

		protected string _LastDate;
		/// <summary>
		/// The closing date.
		/// </summary>
		/// <remarks>By default this is blank.</remarks>
		public string LastDate
		{
			get {return _LastDate;}
			set
			{
				_Params [LAST_DATE_PARAM_KEY] = LAST_DATE_PARAM_KEY + value;
				_LastDate = value;
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="DisplayText">Node display caption.</param>
		/// <param name="ToolTipText">Node tip caption.</param>
		/// <param name="LocationName">Identifies the location the
		/// node applies to.</param>
		/// <param name="BooksSuffix">Identifies the Data State the
		/// node applies to.</param>
		public CaltetoMenuParamDateRange (string DisplayText, string ToolTipText, string LocationName, string BooksSuffix) : base (DisplayText, ToolTipText, "ds", LocationName, BooksSuffix)
		{
			_Params.Add (LAST_DATE_PARAM_KEY, LAST_DATE_PARAM_KEY);
		}

		/// <summary>
		/// Performs all actions necessary before this selection node is
		/// launched.
		/// </summary>
		/// <returns>Returns <code>true</code> if all operations were 
		/// succesfully attempted.</returns>
		public override bool PreLaunch()
		{
			CaltetoDiag.ProgTraceEnter ();
			bool ret = false;
			frmDateRangeSelection dlgNewDate = null;
			try
			{
				dlgNewDate = new frmDateRangeSelection();
				dlgNewDate.StartDate = GetDateParam (this.GetType().Name + "Start");
				dlgNewDate.ClosingDate = GetDateParam (this.GetType().Name + "Closing");
				dlgNewDate.PromptText = this.Text;
				if (dlgNewDate.ShowDialog() == DialogResult.OK)
				{
					LastDate = dlgNewDate.ClosingDateDOS;
					StartDate = dlgNewDate.StartDateDOS;
					SaveDateParam (this.GetType().Name + "Start" , StartDate);
					SaveDateParam (this.GetType().Name + "Closing" , LastDate);
					ret = true;
				}
			}
			finally
			{
				if (dlgNewDate != null)
				{
					try
					{
						dlgNewDate.Dispose();
						dlgNewDate = null;
					}
					catch (Exception){}
				}
				CaltetoDiag.ProgTraceLeave ();
			}
			return ret;
		}
	}
}
