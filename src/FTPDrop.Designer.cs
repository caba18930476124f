namespace MyEMRRDP
{
    partial class FTPDrop
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FTPDrop));
            this.lblChart = new System.Windows.Forms.Label();
            this.lblFullname = new System.Windows.Forms.Label();
            this.lblDOB = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbDiskImage0212 = new System.Windows.Forms.ToolStripButton();
            this.tsbPatQuery = new System.Windows.Forms.ToolStripButton();
            this.tbsINVISIBLE = new System.Windows.Forms.ToolStripButton();
            this.tsbDiskImage0212_2 = new System.Windows.Forms.ToolStripButton();
            this.tsbANSIX12837P = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblChart
            // 
            this.lblChart.BackColor = System.Drawing.Color.Transparent;
            this.lblChart.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblChart.ForeColor = System.Drawing.Color.Blue;
            this.lblChart.Location = new System.Drawing.Point(5, 15);
            this.lblChart.Name = "lblChart";
            this.lblChart.Size = new System.Drawing.Size(93, 13);
            this.lblChart.TabIndex = 0;
            this.lblChart.Text = "Chart";
            // 
            // lblFullname
            // 
            this.lblFullname.AutoSize = true;
            this.lblFullname.BackColor = System.Drawing.Color.Transparent;
            this.lblFullname.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFullname.ForeColor = System.Drawing.Color.Blue;
            this.lblFullname.Location = new System.Drawing.Point(5, 30);
            this.lblFullname.Name = "lblFullname";
            this.lblFullname.Size = new System.Drawing.Size(49, 13);
            this.lblFullname.TabIndex = 1;
            this.lblFullname.Text = "Fullname";
            // 
            // lblDOB
            // 
            this.lblDOB.BackColor = System.Drawing.Color.Transparent;
            this.lblDOB.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDOB.ForeColor = System.Drawing.Color.Blue;
            this.lblDOB.Location = new System.Drawing.Point(5, 45);
            this.lblDOB.Name = "lblDOB";
            this.lblDOB.Size = new System.Drawing.Size(93, 13);
            this.lblDOB.TabIndex = 3;
            this.lblDOB.Text = "DOB";
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbDiskImage0212,
            this.tsbANSIX12837P,
            this.tsbPatQuery,
            this.tbsINVISIBLE,
            this.tsbDiskImage0212_2});
            this.toolStrip1.Location = new System.Drawing.Point(0, 66);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(100, 25);
            this.toolStrip1.TabIndex = 4;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // tsbDiskImage0212
            // 
            this.tsbDiskImage0212.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbDiskImage0212.Image = global::MyEMRRDP.Properties.Resources.Download;
            this.tsbDiskImage0212.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbDiskImage0212.Name = "tsbDiskImage0212";
            this.tsbDiskImage0212.Size = new System.Drawing.Size(23, 22);
            this.tsbDiskImage0212.ToolTipText = "Download Disk Image 02/12";
            this.tsbDiskImage0212.Click += new System.EventHandler(this.tsbDiskImage0212_Click);
            this.tsbDiskImage0212.MouseEnter += new System.EventHandler(this.tsbDiskImage0212_MouseEnter);
            this.tsbDiskImage0212.MouseLeave += new System.EventHandler(this.tsbDiskImage0212_MouseLeave);
            // 
            // tsbPatQuery
            // 
            this.tsbPatQuery.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbPatQuery.Image = global::MyEMRRDP.Properties.Resources.Download;
            this.tsbPatQuery.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbPatQuery.Name = "tsbPatQuery";
            this.tsbPatQuery.Size = new System.Drawing.Size(23, 22);
            this.tsbPatQuery.ToolTipText = "Download PatQuery.txt";
            this.tsbPatQuery.Click += new System.EventHandler(this.tsbPatQuery_Click);
            this.tsbPatQuery.MouseEnter += new System.EventHandler(this.tsbPatQuery_MouseEnter);
            this.tsbPatQuery.MouseLeave += new System.EventHandler(this.tsbPatQuery_MouseLeave);
            // 
            // tbsINVISIBLE
            // 
            this.tbsINVISIBLE.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbsINVISIBLE.Image = ((System.Drawing.Image)(resources.GetObject("tbsINVISIBLE.Image")));
            this.tbsINVISIBLE.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbsINVISIBLE.Name = "tbsINVISIBLE";
            this.tbsINVISIBLE.Size = new System.Drawing.Size(23, 20);
            this.tbsINVISIBLE.Text = "tsbINVISIBLE";
            this.tbsINVISIBLE.Visible = false;
            // 
            // tsbDiskImage0212_2
            // 
            this.tsbDiskImage0212_2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbDiskImage0212_2.Image = global::MyEMRRDP.Properties.Resources.Download;
            this.tsbDiskImage0212_2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbDiskImage0212_2.Name = "tsbDiskImage0212_2";
            this.tsbDiskImage0212_2.Size = new System.Drawing.Size(23, 20);
            this.tsbDiskImage0212_2.ToolTipText = "Download Disk Image 02/12 Secondary";
            this.tsbDiskImage0212_2.Click += new System.EventHandler(this.tsbDiskImage0212_2_Click);
            this.tsbDiskImage0212_2.MouseEnter += new System.EventHandler(this.tsbDiskImage0212_2_MouseEnter);
            this.tsbDiskImage0212_2.MouseLeave += new System.EventHandler(this.tsbDiskImage0212_2_MouseLeave);
            // 
            // tsbANSIX12837P
            // 
            this.tsbANSIX12837P.BackColor = System.Drawing.Color.White;
            this.tsbANSIX12837P.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbANSIX12837P.Image = global::MyEMRRDP.Properties.Resources.Download;
            this.tsbANSIX12837P.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbANSIX12837P.Name = "tsbANSIX12837P";
            this.tsbANSIX12837P.Size = new System.Drawing.Size(23, 22);
            this.tsbANSIX12837P.ToolTipText = "Download ANSI x12 837P";
            this.tsbANSIX12837P.Click += new System.EventHandler(this.tsbANSIX12837P_Click);
            this.tsbANSIX12837P.MouseEnter += new System.EventHandler(this.tsbANSIX12837P_MouseEnter);
            this.tsbANSIX12837P.MouseLeave += new System.EventHandler(this.tsbANSIX12837P_MouseLeave);
            // 
            // FTPDrop
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(100, 91);
            this.ControlBox = false;
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.lblDOB);
            this.Controls.Add(this.lblFullname);
            this.Controls.Add(this.lblChart);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(116, 125);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(116, 125);
            this.Name = "FTPDrop";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Cloud Connector";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FTPDrop_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FTPDrop_FormClosed);
            this.Load += new System.EventHandler(this.FTPDrop_Load);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.FTPDrop_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.FTPDrop_DragEnter);
            this.DragOver += new System.Windows.Forms.DragEventHandler(this.FTPDrop_DragOver);
            this.DragLeave += new System.EventHandler(this.FTPDrop_DragLeave);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblChart;
        private System.Windows.Forms.Label lblFullname;
        private System.Windows.Forms.Label lblDOB;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton tsbDiskImage0212;
        private System.Windows.Forms.ToolStripButton tsbPatQuery;
        private System.Windows.Forms.ToolStripButton tbsINVISIBLE;
        private System.Windows.Forms.ToolStripButton tsbDiskImage0212_2;
        private System.Windows.Forms.ToolStripButton tsbANSIX12837P;
    }
}
