/*
 * Separates the books-in-use case where an older session holds the lock; all details pass
 * unchanged to the base.
 */
using System;

namespace Calteto.Diagnostics
{
	public class CaltetoLockedByDosSessionException : CaltetoBooksInUseException
	{
		public CaltetoLockedByDosSessionException(String BooksTitle, String DataFolder, String InUseBy) : base(BooksTitle, DataFolder, InUseBy)
		{
		}
	}
}
