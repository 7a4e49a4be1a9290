/*
 * Pairs a drop-down list with an icon that mirrors its selection. Creating the control loads both
 * icons from embedded resources and shows portrait first. Each selection change swaps the icon by
 * the list's index and then raises OrientationChanged. Resizing pins the height to the list's, and
 * all tracing is skipped in the designer.
 */
namespace Calteto.EvviRio.GUI 
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Reflection;
	using System.IO;
	using Calteto.Diagnostics;

	public class OrientationCombo : System.Windows.Forms.UserControl
	{
		#region Events

		public event System.EventHandler OrientationChanged;

		#endregion

		#region Constants

		private const int IMAGE_PORTRAIT = 0;
		private const int IMAGE_LANDSCAPE = 1;

		#endregion

		#region data members

		/// <summary>
		/// Indexed by the IMAGE_ constants and, in OnSelectedIndexChanged, directly by the list's
		/// selected index, so the list's items must keep portrait at 0 and landscape at 1.
		/// </summary>
		private Bitmap[] bmOrientation = new System.Drawing.Bitmap[2];

		#region Components
		
		private OrientationComboBox cbOrientations;
		private PictureBox picOrientation;
		private System.ComponentModel.Container components = null;

		#endregion
		#endregion
		#region Public Properties

		public string OrientationText
		{
			get
			{
				return this.cbOrientations.Text;
			}
		}

		/// <summary>
		/// Yields the first character of the selected value's text, or '\0' when nothing is
		/// selected.
		/// </summary>
		public char Orientation
		{
			
			get
			{
				if(this.cbOrientations.SelectedIndex!=-1 )
				{
					return this.cbOrientations.SelectedValue.ToString()[0];
				}
				return '\0';
			}
		
			set
			{
				this.cbOrientations.SelectedValue = value;
			}
		}

		#endregion
		#region Construction & Destruction
		public OrientationCombo()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				foreach(Bitmap bm in bmOrientation)
				{
					if(bm != null)
					{
						bm.Dispose();
					}
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.cbOrientations = new OrientationComboBox();
			this.picOrientation = new PictureBox();
			this.SuspendLayout();
			// 
			// cbOrientations
			// 
			this.cbOrientations.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
			this.cbOrientations.Location = new System.Drawing.Point(0, 0);
			this.cbOrientations.Name = "cbOrientations";
			this.cbOrientations.Size = new System.Drawing.Size(121, 21);
			this.cbOrientations.TabIndex = 0;
			this.cbOrientations.SelectedIndexChanged += new System.EventHandler(this.OnSelectedIndexChanged);
			// 
			// picOrientation
			// 
			this.picOrientation.Anchor = AnchorStyles.Top|AnchorStyles.Right;
			this.picOrientation.Enabled = false;
			this.picOrientation.Location = new System.Drawing.Point(124, 0);
			this.picOrientation.Name = "picOrientation";
			this.picOrientation.Size = new System.Drawing.Size(21, 21);
			this.picOrientation.SizeMode = PictureBoxSizeMode.StretchImage;
			this.picOrientation.TabIndex = 5;
			this.picOrientation.TabStop = false;
			// 
			// OrientationCombo
			// 
			this.Controls.Add(this.picOrientation);
			this.Controls.Add(this.cbOrientations);
			this.Name = "UserControl1";
			this.Size = new System.Drawing.Size(148, 21);
			this.SizeChanged += new System.EventHandler(this.OnSizeChanged);
			this.ResumeLayout(false);

		}
		#endregion
		#endregion
		#region Event Handlers

		protected override void OnCreateControl()
		{
			ProgTraceEnter();
			
			try
			{
				base.OnCreateControl ();
				Stream stmBitmap = null;

				stmBitmap = Assembly.GetExecutingAssembly().GetManifestResourceStream("Calteto.EvviRio.GUI.LANDSCAP.ICO");

				bmOrientation[IMAGE_LANDSCAPE] = new Bitmap(stmBitmap);
				
				stmBitmap = Assembly.GetExecutingAssembly().GetManifestResourceStream("Calteto.EvviRio.GUI.PORTRAIT.ICO");

				bmOrientation[IMAGE_PORTRAIT] = new Bitmap(stmBitmap);
				this.picOrientation.Image = bmOrientation[IMAGE_PORTRAIT];
			}
			finally
			{
				ProgTraceLeave();
			}

			
		}

		private void OnSizeChanged(object sender, System.EventArgs e)
		{
			ProgTraceEnter();
			// Keeps the control two pixels taller than the list, so a 21-pixel list gives 23; the
			// resize this causes reruns the handler, which computes the same height.
			this.Height = cbOrientations.Height +2;
			ProgTraceLeave();
		}

		private void OnSelectedIndexChanged(object sender, System.EventArgs e)
		{
			ProgTraceEnter();

			try
			{
				if(this.cbOrientations.SelectedIndex > -1)
				{
					this.picOrientation.Image =this.bmOrientation [this.cbOrientations.SelectedIndex];
				}
				else
				{
					this.picOrientation.Image = null;	
				}
				if(OrientationChanged!=null)
				{
					// Forwards the list's sender and arguments, so subscribers see the inner list
					// as the sender.
					OrientationChanged(sender,e);
				}
			}
			catch(Exception ex)
			{
				// Errors here, such as a selected index past the two icons, are logged and
				// swallowed.
				TraceError(ex);
			}
			finally
			{
				ProgTraceLeave();
			}
		}
		#endregion


		#region Debugging

		private void ProgTraceEnter()
		{
			// Keeps tracing out of the designer.
			if(!this.DesignMode)
			{
				CaltetoDiag.ProgTraceEnter();
			}
		}


		private void ProgTraceLeave()
		{
			if(!this.DesignMode)
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		private void TraceError(Exception ex)
		{
			if(!this.DesignMode)
			{
				CaltetoDiag.TraceError(ex);
			}
		}


		#endregion 

	}
}
