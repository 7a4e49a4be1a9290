/*
 * Holds only a private constructor, so other classes cannot create it.
 */
namespace Calteto.EvviRio.IO
{
    public sealed class SMTLBat
    {
        #region Methods
        #region Construction

        private SMTLBat()
        {
        }

        #endregion

        #endregion

    }

}
