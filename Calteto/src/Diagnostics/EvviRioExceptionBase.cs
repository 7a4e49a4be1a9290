/*
 * Base for the application's errors: a warning icon by default, message text and title looked up
 * from string resources by type name plus a suffix, and the active window's caption as the
 * fallback title.
 */
using System;
using System.Windows.Forms;

namespace Calteto.Diagnostics
{
	public abstract class EvviRioExceptionBase : ApplicationException
	{
		protected const string ERROR_TEXT_EXTENSION = "_ERROR_TEXT";
		protected const string ERROR_TITLE_EXTENSION = "_ERROR_TITLE";

		public virtual MessageBoxIcon Severity
		{
			get
			{
				return MessageBoxIcon.Exclamation;
			}
		}

		protected static string ErrorText(Type ExceptionType)
		{
			String strMessage = String.Empty;
			try
			{
				// The key is the type name plus the suffix, so a type named Foo reads
				// Foo_ERROR_TEXT; on failure the error is reported and its own message returned.
				strMessage = ResourcesStrings.GetString(ExceptionType.Name + ERROR_TEXT_EXTENSION);
			}
			catch (Exception x)
			{
				CaltetoDiag.ProcessTopLevelError(x);
				strMessage = x.Message;
			}

			return strMessage;
		}

		public virtual string Title
		{
			get
			{
				String strTitle = String.Empty;
				try
				{
					// Uses the runtime type, so each derived exception gets its own title key.
					strTitle = ResourcesStrings.GetString(GetType().Name + ERROR_TITLE_EXTENSION);
				}
				catch (Exception)
				{
					try
					{
						// ActiveForm is null when no window of the application is active; the
						// resulting exception is swallowed and the title stays empty.
						strTitle = Form.ActiveForm.Text;
					}
					catch (Exception)
					{// continue processing, don't rethrow
					}
				}
				return strTitle;
			}
		}

		protected EvviRioExceptionBase(string Message,System.Exception ex) : base(Message,ex)
		{
		}

		protected EvviRioExceptionBase(string Message) : base(Message)
		{
		}
	}
}
