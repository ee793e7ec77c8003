namespace ObroVik.Projects
{
	using System;

	/// <summary>
	/// Summary description for ProgressForm.
	/// </summary>
	internal class ProgressForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel panel1;
	  public System.Windows.Forms.ProgressBar Progress;
		public System.Windows.Forms.Label ProgressLabel;

		private System.ComponentModel.Container components = null;
	  private const Int32 WM_USER = 0x400;
	  private const Int32  WM_ADXPROGRESS = (WM_USER + 1760);

	  public ProgressForm()
		{
			//
			// Required for Windows Form Designer support
			//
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
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      this.ProgressLabel = new System.Windows.Forms.Label();
      this.panel1 = new System.Windows.Forms.Panel();
      this.Progress = new System.Windows.Forms.ProgressBar();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // ProgressLabel
      // 
      this.ProgressLabel.Location = new System.Drawing.Point(16, 14);
      this.ProgressLabel.Name = "ProgressLabel";
      this.ProgressLabel.Size = new System.Drawing.Size(312, 34);
      this.ProgressLabel.TabIndex = 0;
      this.ProgressLabel.Text = "The <project> project is being registered...";
      this.ProgressLabel.Click += new System.EventHandler(this.label1_Click);
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.Progress);
      this.panel1.Controls.Add(this.ProgressLabel);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panel1.Font = new System.Drawing.Font("Tahoma", 8.150944F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.panel1.Location = new System.Drawing.Point(0, 0);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(344, 100);
      this.panel1.TabIndex = 2;
      // 
      // Progress
      // 
      this.Progress.Location = new System.Drawing.Point(16, 52);
      this.Progress.Maximum = 3;
      this.Progress.Name = "Progress";
      this.Progress.Size = new System.Drawing.Size(312, 23);
      this.Progress.Step = 1;
      this.Progress.TabIndex = 1;
      // 
      // ProgressForm
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(344, 100);
      this.Controls.Add(this.panel1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ProgressForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "ObroVik .NET";
      this.Load += new System.EventHandler(this.ProgressForm_Load);
      this.Closing += new System.ComponentModel.CancelEventHandler(this.ProgressForm_Closing);
      this.panel1.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    private void label1_Click(object sender, System.EventArgs e)
    {

    }

    private void label2_Click(object sender, System.EventArgs e)
    {

    }

	  #endregion

    protected override void WndProc(ref System.Windows.Forms.Message m)
    {
      if (m.Msg == ProgressForm.WM_ADXPROGRESS)
      {
        this.Invalidate();
      }

       base.WndProc(ref m);
    }

    private void ProgressForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      e.Cancel = true;
    }

    private void ProgressForm_Load(object sender, System.EventArgs e)
    {
      this.Text = "ObroVik for Microsoft Office and .NET";
    }

	}
}
