/*
 * Radio button that stands for one package. It stores the package's executable, prefix and title,
 * keeps the list of books added through AddBooks, and remembers the books chosen last. Callers add
 * books one at a time and read them back as an array through BookNodes.
 */
using System;
using System.Windows.Forms;
using Calteto.Diagnostics;
namespace Calteto.EvviRio
{
	#region class PackageOption
	internal class PackageOption : RadioButton
	{
		#region Constructors etc.
		internal PackageOption() : base()
		{
			InitializeComponent();
		}
		/// <summary>
		/// The field references are cleared only when the components container exists.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					this.m_PackagePrefix = null;
					this.m_ExeName = null;
					this.m_LastSelectedBooks = null;
					this.m_PackageTitle = null;
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Private/Protected Instance Methode's

		// Required method for Designer support - do not modify
		// the contents of this method with the code editor.
		private void InitializeComponent()
		{
		}

		#endregion
		
		#region Public/Internal Instance Properties
		public BooksListItem [] BookNodes 
		{
			get 
			{
				// Each read copies the list into a new typed array, so changing that array does
				// not alter the stored books. The element type is looked up by its full name, so
				// it must resolve to BooksListItem.
				return (BooksListItem [])this.m_BookItem.ToArray(System.Type.GetType("Calteto.EvviRio.BooksListItem"));
			}
		}	
		#endregion
		
		#region Public/Internal Instance Methode's
		public void AddBooks(BooksListItem Item)
		{
			Calteto.Diagnostics.CaltetoDiag.ProgTraceEnter();
			try
			{
				// The item is stored as given, including null or a duplicate, and the order of
				// addition is kept.
				this.m_BookItem.Add(Item);
			}
			finally
			{
				Calteto.Diagnostics.CaltetoDiag.ProgTraceLeave();
			}
		}
		#endregion
		
		#region Private/Protected Instance Fields/Properties
		/// <summary>
		/// Starts with room for four books and grows as needed.
		/// </summary>
		private System.Collections.ArrayList m_BookItem = new System.Collections.ArrayList(4);
		internal string ExeName 
		{
			get 
			{
				return this.m_ExeName;
			}
			set
			{
				this.m_ExeName = value;
			}
		}
		internal string PackagePrefix 
		{
			get 
			{
				return this.m_PackagePrefix;
			}
			set
			{ 
				this.m_PackagePrefix = value;
			} 
		}
		internal string PackageTitle 
		{
			get 
			{
				return this.m_PackageTitle;
			}
			set
			{
				this.m_PackageTitle = value ;
			}
		}
		internal BooksListItem LastSelectedBooks 
		{
			get 
			{
				return this.m_LastSelectedBooks;
			}
			set
			{
				this.m_LastSelectedBooks = value;
			}
		}
		private static bool _AllowLaunch = true;
		private static bool AllowLaunch 
		{
			get 
			{
				return _AllowLaunch;
			}
		}
		private string m_PackagePrefix = null;
		private string m_PackageTitle = null;
		private string m_ExeName = null;
		private BooksListItem m_LastSelectedBooks = null;
		#endregion

		#region Private/Protected Instance Fields/Properties
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion
	}
	#endregion
}
