/*
 * Shows a progress window with no control box for a search over a known number of portfolios. The
 * constructor fixes the cabinet text and the total, and sizes the progress bar's range to that
 * total. The caller then reports each portfolio through the numbered UpdateProgress, which caches
 * the number. The shorter overload reuses that cached number and refreshes only the location and
 * the locked count. When the form loads, the progress bar is moved from its design position to sit
 * over the last status bar panel.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Calteto.Diagnostics;
using Calteto.EvviRio.GUI;


namespace Calteto.EvviRio.Admin {
  /// <summary>
  ///   This form show progress while portfolios are being searched for inuse books.
  /// </summary>
  /// <include file='Docs/Admin/EvviRio.Admin.frmInUseBooksProgress.Class.xml' path='Docs/Admin/EvviRio/EvviRio.Admin.frmInUseBooksProgress.Class/*' />
  public class frmInUseBooksProgress : System.Windows.Forms.Form {
    
    // Member Variables

    
    /// <summary>Member Variable</summary>
    private System.Windows.Forms.Label label1;
    
    /// <summary>Member Variable</summary>
    private System.Windows.Forms.Label lblCabinet;
    
    /// <summary>Member Variable</summary>
    private System.Windows.Forms.StatusBar sbMain;
    
    /// <summary>Member Variable</summary>
    private System.Windows.Forms.StatusBarPanel sbpPortfolioCurrentText;
    
    /// <summary>Member Variable</summary>
    private System.Windows.Forms.StatusBarPanel sbpPortfolioCount;
    
    /// <summary>Member Variable</summary>
    private System.Windows.Forms.StatusBarPanel sbpPortfolioCountText;
    
    /// <summary>Member Variable</summary>
    private System.Windows.Forms.StatusBarPanel sbpPortfolioCurrent;
    
    /// <summary>Member Variable</summary>
    private System.Windows.Forms.StatusBarPanel sbpPortfolioProgress;
    
    /// <summary>Member Variable</summary>
    private System.Windows.Forms.ProgressBar pbProgress;
    
    /// <summary>Member Variable</summary>
    private System.Windows.Forms.Label label2;
    
    /// <summary>Member Variable</summary>
    private System.Windows.Forms.Label lblCurrentPortfolio;
    
    /// <summary>Member Variable</summary>
    private System.Windows.Forms.PictureBox pictureBox1;
    
    /// <summary>Number of Portfolios to be processed</summary>
    /// <include file='Docs/Admin/EvviRio.Admin.frmInUseBooksProgress.xml' path='Docs/Admin/EvviRio/EvviRio.Admin.frmInUseBooksProgress/*' />
    private int _PortfolioCount;

    /// <summary>Member Variable</summary>
    private System.Windows.Forms.StatusBarPanel sbpPortfolioLockedText;
    
    /// <summary>Member Variable</summary>
    private System.Windows.Forms.StatusBarPanel sbpPortfolioLocked;
    
    /// <summary>Required designer variable.</summary>
    private System.ComponentModel.Container components = null;
    
    /// <summary>Location of the cabinet being searched</summary>
    private string _CabinetLocation;
    
    /// <summary>Cached value for Portfolio number</summary>
    /// <include file='Docs/Admin/EvviRio.Admin.frmInUseBooksProgress.xml' path='Docs/Admin/EvviRio/EvviRio.Admin.frmInUseBooksProgress/*' />
    private int _PortfolioNumber = 0;


    
    // Methods


    /// <summary>
    ///   Constructor.
    /// </summary>
    /// <include file='Docs/Admin/EvviRio.Admin.frmInUseBooksProgress.Class.xml' path='Docs/Admin/EvviRio.Admin.frmInUseBooksProgress.Class/Constructor[@name=ClassSummary]/*' />
    /// <include file='Docs/Admin/EvviRio.Admin.frmInUseBooksProgress.Class.xml' path='Docs/Admin/EvviRio.Admin.frmInUseBooksProgress.Class/Constructor[@name="frmInUseBooksProgress(int,string)"]/*' />
    public frmInUseBooksProgress(int PortfolioCount, string CabinetLocation) {
      CaltetoDiag.ProgTraceEnter();
      // The finally block makes the trace leave call run even if setup throws, keeping enter and
      // leave paired.
      try  {
        
        _CabinetLocation = CabinetLocation;
        _PortfolioCount = PortfolioCount;
        InitializeComponent();
        
        // Controls exist only after InitializeComponent, so the display is filled in here. With 10
        // portfolios the bar runs from 0 to 10 and the status bar reads Processing 0 of 10.
        lblCabinet.Text = _CabinetLocation;
        pbProgress.Maximum = _PortfolioCount;
        pbProgress.Minimum = 0;
        pbProgress.Value = 0;
        sbpPortfolioCount.Text = _PortfolioCount.ToString();
        sbpPortfolioCurrent.Text = pbProgress.Minimum.ToString();

      }  
      finally {
        CaltetoDiag.ProgTraceLeave();
      }
    }
    
    /// <summary>
    ///   Clean up any resources being used.
    /// </summary>
    /// <include file='Docs/Admin/EvviRio.Admin.frmInUseBooksProgress.Class.xml' path='Docs/Admin/EvviRio.Admin.frmInUseBooksProgress.Class/Constructor[@name=ClassSummary]/*' />
    /// <include file='Docs/Admin/EvviRio.Admin.frmInUseBooksProgress.Class.xml' path='Docs/Admin/EvviRio.Admin.frmInUseBooksProgress.Class/Method[@name="Dispose(bool)"]/*' />
    protected override void Dispose(bool disposing) {
      // The component container is released only on an explicit dispose, not from a finalizer; the
      // base form then releases its own controls.
      if( disposing )  {
        if(components != null) {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }
    
    /// <summary>
    ///   Updates the display
    /// </summary>
    /// <include file='Docs/Admin/EvviRio.Admin.frmInUseBooksProgress.Class.xml' path='Docs/Admin/EvviRio.Admin.frmInUseBooksProgress.Class/Constructor[@name=ClassSummary]/*' />
    /// <include file='Docs/Admin/EvviRio.Admin.frmInUseBooksProgress.Class.xml' path='Docs/Admin/EvviRio.Admin.frmInUseBooksProgress.Class/Method[@name="UpdateProgress(string,int)"]/*' />
    public void UpdateProgress(string PortfolioLocation, int LockedCount) {
      CaltetoDiag.ProgTraceEnter();
      try  {
        
        // Reuses the number from the last numbered call, so the bar and the Processing count stay
        // where they are. The numbered overload must run first: with the initial 0, the bar would
        // be set to -1, outside its range.
        UpdateProgress(_PortfolioNumber, PortfolioLocation, LockedCount);

      }  
      finally {
        CaltetoDiag.ProgTraceLeave();
      }
    }

    public void UpdateProgress(int PortfolioNumber, string PortfolioLocation, int LockedCount) {
      CaltetoDiag.ProgTraceEnter();
      try  {
        
        // Brought to the front on every update so the window stays visible above others during the
        // search.
        this.BringToFront();
        _PortfolioNumber = PortfolioNumber;
        // Numbers are 1-based, and the bar shows portfolios already finished. With 10 portfolios,
        // number 3 sets the bar to 2 of 10 while the status reads Processing 3 of 10. The number
        // must run from 1 to the total plus one, or the ProgressBar rejects the value.
        pbProgress.Value = PortfolioNumber - 1;
        lblCurrentPortfolio.Text = PortfolioLocation;
        sbpPortfolioCurrent.Text = PortfolioNumber.ToString();
        sbpPortfolioLocked.Text = LockedCount.ToString();

      }  
      finally {
        CaltetoDiag.ProgTraceLeave();
      }
    }
    
    /// <summary>
    /// Designer-built layout whose status bar panels read Locked n Processing x of y. The progress
    /// panel must stay last in that list, because OnFormLoad places the bar using the widths of the
    /// panels before it.
    /// </summary>
    private void InitializeComponent() {
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmInUseBooksProgress));
      this.label1 = new System.Windows.Forms.Label();
      this.lblCabinet = new System.Windows.Forms.Label();
      this.sbMain = new System.Windows.Forms.StatusBar();
      this.sbpPortfolioLockedText = new System.Windows.Forms.StatusBarPanel();
      this.sbpPortfolioLocked = new System.Windows.Forms.StatusBarPanel();
      this.sbpPortfolioCurrentText = new System.Windows.Forms.StatusBarPanel();
      this.sbpPortfolioCurrent = new System.Windows.Forms.StatusBarPanel();
      this.sbpPortfolioCountText = new System.Windows.Forms.StatusBarPanel();
      this.sbpPortfolioCount = new System.Windows.Forms.StatusBarPanel();
      this.sbpPortfolioProgress = new System.Windows.Forms.StatusBarPanel();
      this.pbProgress = new System.Windows.Forms.ProgressBar();
      this.label2 = new System.Windows.Forms.Label();
      this.lblCurrentPortfolio = new System.Windows.Forms.Label();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      ((System.ComponentModel.ISupportInitialize)(this.sbpPortfolioLockedText)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.sbpPortfolioLocked)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.sbpPortfolioCurrentText)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.sbpPortfolioCurrent)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.sbpPortfolioCountText)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.sbpPortfolioCount)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.sbpPortfolioProgress)).BeginInit();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.BackColor = System.Drawing.Color.Transparent;
      this.label1.Location = new System.Drawing.Point(72, 16);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(48, 16);
      this.label1.TabIndex = 0;
      this.label1.Text = "Cabinet";
      // 
      // lblCabinet
      // 
      this.lblCabinet.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      this.lblCabinet.BackColor = System.Drawing.Color.Transparent;
      this.lblCabinet.Location = new System.Drawing.Point(128, 16);
      this.lblCabinet.Name = "lblCabinet";
      this.lblCabinet.Size = new System.Drawing.Size(224, 32);
      this.lblCabinet.TabIndex = 1;
      this.lblCabinet.UseMnemonic = false;
      // 
      // sbMain
      // 
      this.sbMain.Location = new System.Drawing.Point(0, 99);
      this.sbMain.Name = "sbMain";
      this.sbMain.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
                                                                              this.sbpPortfolioLockedText,
                                                                              this.sbpPortfolioLocked,
                                                                              this.sbpPortfolioCurrentText,
                                                                              this.sbpPortfolioCurrent,
                                                                              this.sbpPortfolioCountText,
                                                                              this.sbpPortfolioCount,
                                                                              this.sbpPortfolioProgress});
      this.sbMain.ShowPanels = true;
      this.sbMain.Size = new System.Drawing.Size(362, 16);
      this.sbMain.SizingGrip = false;
      this.sbMain.TabIndex = 2;
      // 
      // sbpPortfolioLockedText
      // 
      this.sbpPortfolioLockedText.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
      this.sbpPortfolioLockedText.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.Raised;
      this.sbpPortfolioLockedText.Text = "Locked";
      this.sbpPortfolioLockedText.Width = 51;
      // 
      // sbpPortfolioLocked
      // 
      this.sbpPortfolioLocked.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
      this.sbpPortfolioLocked.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.Raised;
      this.sbpPortfolioLocked.Text = "0";
      this.sbpPortfolioLocked.Width = 20;
      // 
      // sbpPortfolioCurrentText
      // 
      this.sbpPortfolioCurrentText.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
      this.sbpPortfolioCurrentText.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.Raised;
      this.sbpPortfolioCurrentText.Text = "Processing";
      this.sbpPortfolioCurrentText.Width = 70;
      // 
      // sbpPortfolioCurrent
      // 
      this.sbpPortfolioCurrent.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
      this.sbpPortfolioCurrent.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.Raised;
      this.sbpPortfolioCurrent.Text = "0";
      this.sbpPortfolioCurrent.Width = 20;
      // 
      // sbpPortfolioCountText
      // 
      this.sbpPortfolioCountText.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
      this.sbpPortfolioCountText.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.Raised;
      this.sbpPortfolioCountText.Text = "of";
      this.sbpPortfolioCountText.Width = 24;
      // 
      // sbpPortfolioCount
      // 
      this.sbpPortfolioCount.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
      this.sbpPortfolioCount.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.Raised;
      this.sbpPortfolioCount.Text = "0";
      this.sbpPortfolioCount.Width = 20;
      // 
      // sbpPortfolioProgress
      // 
      this.sbpPortfolioProgress.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
      this.sbpPortfolioProgress.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.Raised;
      this.sbpPortfolioProgress.Width = 157;
      // 
      // pbProgress
      // 
      this.pbProgress.Location = new System.Drawing.Point(232, 80);
      this.pbProgress.Name = "pbProgress";
      this.pbProgress.Size = new System.Drawing.Size(100, 16);
      this.pbProgress.TabIndex = 4;
      // 
      // label2
      // 
      this.label2.BackColor = System.Drawing.Color.Transparent;
      this.label2.Location = new System.Drawing.Point(72, 56);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(56, 16);
      this.label2.TabIndex = 5;
      this.label2.Text = "Portfolio";
      // 
      // lblCurrentPortfolio
      // 
      this.lblCurrentPortfolio.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      this.lblCurrentPortfolio.BackColor = System.Drawing.Color.Transparent;
      this.lblCurrentPortfolio.Location = new System.Drawing.Point(128, 56);
      this.lblCurrentPortfolio.Name = "lblCurrentPortfolio";
      this.lblCurrentPortfolio.Size = new System.Drawing.Size(224, 32);
      this.lblCurrentPortfolio.TabIndex = 6;
      this.lblCurrentPortfolio.UseMnemonic = false;
      // 
      // pictureBox1
      // 
      this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
      this.pictureBox1.Location = new System.Drawing.Point(0, 0);
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.Size = new System.Drawing.Size(48, 50);
      this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
      this.pictureBox1.TabIndex = 7;
      this.pictureBox1.TabStop = false;
      // 
      // frmInUseBooksProgress
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(362, 115);
      this.ControlBox = false;
      this.Controls.Add(this.pbProgress);
      this.Controls.Add(this.pictureBox1);
      this.Controls.Add(this.lblCurrentPortfolio);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.sbMain);
      this.Controls.Add(this.lblCabinet);
      this.Controls.Add(this.label1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "frmInUseBooksProgress";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Searching....";
      this.Load += new System.EventHandler(this.OnFormLoad);
      ((System.ComponentModel.ISupportInitialize)(this.sbpPortfolioLockedText)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.sbpPortfolioLocked)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.sbpPortfolioCurrentText)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.sbpPortfolioCurrent)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.sbpPortfolioCountText)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.sbpPortfolioCount)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.sbpPortfolioProgress)).EndInit();
      this.ResumeLayout(false);

    }
    
    // Private Functions


    private void OnFormLoad(object sender, System.EventArgs e) {
      CaltetoDiag.ProgTraceEnter();
      try  {
        
        // Summing every panel width and removing the progress panel's own width gives the left
        // edge of that last panel. With the design widths 51+20+70+20+24+20, the bar starts at x
        // 205 and is 157 wide, filling the 362-wide status bar.
        int TotalWidth = 0;
        foreach (StatusBarPanel Panel in sbMain.Panels) {
          TotalWidth += Panel.Width;
        }
        TotalWidth -= sbpPortfolioProgress.Width;
        pbProgress.Size = new Size(sbpPortfolioProgress.Width, sbMain.Height);
        pbProgress.Location = new Point(TotalWidth, sbMain.Top);

      }  
      catch (System.Exception theException) {
        // Errors go to the top-level handler instead of escaping the Load event. The trace leave
        // call sits after the catch, so it also runs once an error has been handled.
        CaltetoDiag.ProcessTopLevelError(theException);
      }
      CaltetoDiag.ProgTraceLeave();
    }
  }
}
