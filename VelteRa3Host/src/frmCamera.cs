/*
 * A topmost tool window whose only content is a panel filling its client area, tied to a frmMain
 * owner. Trying to close it is cancelled, and instead the check mark on the owner's camera menu
 * item is flipped.
 */
using System;
using System.Windows.Forms;

namespace VelteRa3Host
{
    public class frmCamera : Form
    {
        private frmMain owner;
        private System.ComponentModel.IContainer components;
        public Panel pCamera;

        public frmCamera(frmMain owner)
        {
            this.owner = owner;
            InitializeComponent();
        }

        /// <summary>
        /// Kamera kép ablak nem zárható be...
        /// </summary>
        private void frmCamera_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancelling the close keeps the form open and not disposed, so the same instance
            // stays usable.
            e.Cancel = true;
            owner.kameraKépeToolStripMenuItem.Checked = !owner.kameraKépeToolStripMenuItem.Checked;
        }

        private void frmCamera_ResizeEnd(object sender, EventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pCamera = new Panel();
            this.SuspendLayout();
            // 
            // pCamera
            // 
            this.pCamera.Dock = DockStyle.Fill;
            this.pCamera.Location = new System.Drawing.Point(0, 0);
            this.pCamera.Name = "pCamera";
            this.pCamera.Size = new System.Drawing.Size(283, 186);
            this.pCamera.TabIndex = 0;
            // 
            // frmCamera
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(283, 186);
            this.Controls.Add(this.pCamera);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.Name = "frmCamera";
            this.ShowInTaskbar = false;
            this.Text = "Kamera képek";
            this.TopMost = true;
            this.FormClosing += new FormClosingEventHandler(this.frmCamera_FormClosing);
            this.ResizeEnd += new EventHandler(this.frmCamera_ResizeEnd);
            this.ResumeLayout(false);
        }
    }
}
