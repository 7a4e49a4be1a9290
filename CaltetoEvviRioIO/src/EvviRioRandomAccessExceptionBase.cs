/*
 * Supplies random-access I/O exceptions with message and title text looked up in resources under
 * keys built from a type name plus a fixed suffix.
 */
using System;
using Calteto.Diagnostics;

namespace Calteto.EvviRio.IO
{
    public abstract class EvviRioRandomAccessExceptionBase : EvviRioExceptionBase
    {
        protected EvviRioRandomAccessExceptionBase(string Message, Exception ex)
            : base(Message, ex) { }
        protected EvviRioRandomAccessExceptionBase(string Message)
            : base(Message) { }

        protected static string ErrorText(Type ExceptionType)
        {
            string str = string.Empty;
            // If the lookup throws, the failure is reported and its own message becomes the text,
            // so a string is still returned.
            try
            { str = ResourcesStrings.GetString(ExceptionType.Name + ERROR_TEXT_EXTENSION); }
            catch (Exception ex)
            { CaltetoDiag.ProcessTopLevelError(ex); str = ex.Message; }
            return str;
        }
        #region IUserException Members
        public override string Title
        {
            get
            {
                string str = string.Empty;
                // Uses the runtime type, so each subclass gets its own title. If the lookup fails,
                // it falls back to the active form's caption, and if that also fails it returns
                // empty.
                try { str = ResourcesStrings.GetString(this.GetType().Name + ERROR_TITLE_EXTENSION); }
                catch (Exception)
                {
                    try
                    { str = System.Windows.Forms.Form.ActiveForm.Text; }
                    catch (Exception) { }
                }
                return str;
            }
        }
        #endregion
    }
}
