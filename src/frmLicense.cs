/*
 * Shows the license dialog. On load it puts LicenseManager.Instance.MachineId in a read-only box
 * and sets the status badge, key box and button caption from the current license state. The copy
 * button places the ID on the clipboard. The activate button passes the typed key to
 * LicenseManager.Activate, closing with DialogResult.OK on success or showing the machine ID again
 * on failure. Enter triggers activation and Esc closes, through AcceptButton and CancelButton.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DomainRegister
{
    /// <summary>
    /// Modal dialog for DomainCatchPro software activation/licensing.
    /// </summary>
    public class frmLicense : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Panel panelHeader;
        private Label lblTitle;
        private Label lblStatusBadge;
        private Label lblMachineIdPrompt;
        private TextBox txtMachineId;
        private Button btnCopyId;
        private Label lblLicenseKeyPrompt;
        private TextBox txtLicenseKey;
        private Button btnActivate;
        private Button btnClose;
        private Label lblInstruction;

        public frmLicense()
        {
            InitializeComponent();
        }

        private void frmLicense_Load(object sender, EventArgs e)
        {
            // This may be the first access to Instance, which fingerprints the machine and loads
            // the license file before the ID is shown.
            txtMachineId.Text = LicenseManager.Instance.MachineId;
            UpdateUiStatus();
        }

        /// <summary>
        /// Only the licensed branch writes to txtLicenseKey; the other branch leaves whatever the
        /// user typed.
        /// </summary>
        private void UpdateUiStatus()
        {
            if (LicenseManager.Instance.IsLicensed)
            {
                lblStatusBadge.Text = "Status: ● Licensed Pro";
                lblStatusBadge.ForeColor = Color.FromArgb(16, 120, 50);

                if (!string.IsNullOrEmpty(LicenseManager.Instance.CurrentKey))
                {
                    // Shows the stored dashed form, for example "ABCD-EFGH-IJKL-MNOP".
                    txtLicenseKey.Text = LicenseManager.Instance.CurrentKey;
                }

                btnActivate.Text = "Reactivate";
            }
            else
            {
                lblStatusBadge.Text = "Status: ● Free Evaluation Mode";
                lblStatusBadge.ForeColor = Color.FromArgb(194, 65, 12);

                btnActivate.Text = "Activate License";
            }
        }

        /// <summary>
        /// After the 1.5-second await, the WinForms synchronization context resumes this handler on
        /// the UI thread, so the button can be updated directly; disabling it blocks repeat clicks
        /// while "Copied!" is shown.
        /// </summary>
        private async void btnCopyId_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMachineId.Text))
            {
                try
                {
                    Clipboard.SetText(txtMachineId.Text);
                    btnCopyId.Text = "Copied!";
                    btnCopyId.Enabled = false;

                    await System.Threading.Tasks.Task.Delay(1500);
                    btnCopyId.Text = "Copy ID";
                    btnCopyId.Enabled = true;
                }
                catch
                {
                    // Clipboard.SetText throws when the clipboard cannot be opened, so the caption
                    // and the enabled state are restored here.
                    btnCopyId.Text = "Copy ID";
                    btnCopyId.Enabled = true;
                }
            }
        }

        private void btnActivate_Click(object sender, EventArgs e)
        {
            // Only the ends are trimmed here; inner dashes and spaces are removed later by
            // Sanitize inside ValidateLicenseKey, so "abcd-efgh ijkl-mnop" is still accepted.
            string input = txtLicenseKey.Text.Trim();
            if (string.IsNullOrWhiteSpace(input))
            {
                MessageBox.Show("Please enter a valid 16-character license key.", "License Key Required", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtLicenseKey.Focus();
                return;
            }

            bool success = LicenseManager.Instance.Activate(input);
            if (success)
            {
                UpdateUiStatus();
                MessageBox.Show("Congratulations! Your license has been successfully validated and activated.\n\nDomainCatchPro is now fully unlocked in Pro Mode.", "Activation Successful", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // For a dialog opened with ShowDialog, setting DialogResult already ends the modal
                // loop; the caller can test for OK to learn that activation succeeded.
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            else
            {
                // Repeats the machine ID so the user can compare it with the one given to the
                // vendor.
                MessageBox.Show($"The license key you entered is invalid for this computer.\n\nPlease verify that the Machine ID was provided to the vendor exactly as shown:\n{txtMachineId.Text}\n\nLicense keys are cryptographically locked to this physical device.", "Activation Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);

                // Highlight and select the text box for easy editing
                txtLicenseKey.SelectAll();
                txtLicenseKey.Focus();
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// SuspendLayout and ResumeLayout bracket the setup so layout runs once, after all controls
        /// are placed; CharacterCasing.Upper on txtLicenseKey converts letters as they are typed.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblTitle = new Label();
            this.lblStatusBadge = new Label();
            this.lblMachineIdPrompt = new Label();
            this.txtMachineId = new TextBox();
            this.btnCopyId = new Button();
            this.lblLicenseKeyPrompt = new Label();
            this.txtLicenseKey = new TextBox();
            this.btnActivate = new Button();
            this.btnClose = new Button();
            this.panelHeader = new Panel();
            this.lblInstruction = new Label();
            this.panelHeader.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelHeader
            // 
            this.panelHeader.BackColor = Color.FromArgb(243, 244, 246);
            this.panelHeader.Controls.Add(this.lblTitle);
            this.panelHeader.Controls.Add(this.lblStatusBadge);
            this.panelHeader.Dock = DockStyle.Top;
            this.panelHeader.Location = new Point(0, 0);
            this.panelHeader.Name = "panelHeader";
            this.panelHeader.Size = new Size(544, 75);
            this.panelHeader.TabIndex = 0;
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new Font("Segoe UI", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lblTitle.ForeColor = Color.FromArgb(17, 24, 39);
            this.lblTitle.Location = new Point(20, 15);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new Size(247, 28);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "DomainCatchPro License";
            // 
            // lblStatusBadge
            // 
            this.lblStatusBadge.AutoSize = true;
            this.lblStatusBadge.Font = new Font("Segoe UI Semibold", 9.5F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lblStatusBadge.Location = new Point(22, 45);
            this.lblStatusBadge.Name = "lblStatusBadge";
            this.lblStatusBadge.Size = new Size(218, 21);
            this.lblStatusBadge.TabIndex = 1;
            this.lblStatusBadge.Text = "Status: Free Evaluation Mode";
            // 
            // lblMachineIdPrompt
            // 
            this.lblMachineIdPrompt.AutoSize = true;
            this.lblMachineIdPrompt.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblMachineIdPrompt.ForeColor = Color.FromArgb(55, 65, 81);
            this.lblMachineIdPrompt.Location = new Point(22, 90);
            this.lblMachineIdPrompt.Name = "lblMachineIdPrompt";
            this.lblMachineIdPrompt.Size = new Size(279, 20);
            this.lblMachineIdPrompt.TabIndex = 1;
            this.lblMachineIdPrompt.Text = "Your Machine ID (Hardware Fingerprint):";
            // 
            // txtMachineId
            // 
            this.txtMachineId.BackColor = Color.FromArgb(249, 250, 251);
            this.txtMachineId.Font = new Font("Consolas", 10.5F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.txtMachineId.ForeColor = Color.FromArgb(31, 41, 55);
            this.txtMachineId.Location = new Point(24, 115);
            this.txtMachineId.Name = "txtMachineId";
            this.txtMachineId.ReadOnly = true;
            this.txtMachineId.Size = new Size(375, 28);
            this.txtMachineId.TabIndex = 2;
            // 
            // btnCopyId
            // 
            this.btnCopyId.BackColor = Color.FromArgb(243, 244, 246);
            this.btnCopyId.Cursor = Cursors.Hand;
            this.btnCopyId.FlatStyle = FlatStyle.System;
            this.btnCopyId.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.btnCopyId.Location = new Point(410, 113);
            this.btnCopyId.Name = "btnCopyId";
            this.btnCopyId.Size = new Size(110, 32);
            this.btnCopyId.TabIndex = 3;
            this.btnCopyId.Text = "Copy ID";
            this.btnCopyId.UseVisualStyleBackColor = true;
            this.btnCopyId.Click += new EventHandler(this.btnCopyId_Click);
            // 
            // lblLicenseKeyPrompt
            // 
            this.lblLicenseKeyPrompt.AutoSize = true;
            this.lblLicenseKeyPrompt.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblLicenseKeyPrompt.ForeColor = Color.FromArgb(55, 65, 81);
            this.lblLicenseKeyPrompt.Location = new Point(22, 168);
            this.lblLicenseKeyPrompt.Name = "lblLicenseKeyPrompt";
            this.lblLicenseKeyPrompt.Size = new Size(127, 20);
            this.lblLicenseKeyPrompt.TabIndex = 4;
            this.lblLicenseKeyPrompt.Text = "Enter License Key:";
            // 
            // txtLicenseKey
            // 
            this.txtLicenseKey.CharacterCasing = CharacterCasing.Upper;
            this.txtLicenseKey.Font = new Font("Consolas", 10.5F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.txtLicenseKey.Location = new Point(24, 193);
            this.txtLicenseKey.Name = "txtLicenseKey";
            this.txtLicenseKey.Size = new Size(496, 28);
            this.txtLicenseKey.TabIndex = 5;
            // 
            // btnActivate
            // 
            this.btnActivate.BackColor = Color.FromArgb(37, 99, 235);
            this.btnActivate.Cursor = Cursors.Hand;
            this.btnActivate.Font = new Font("Segoe UI Semibold", 9.5F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.btnActivate.ForeColor = Color.Black;
            this.btnActivate.Location = new Point(255, 275);
            this.btnActivate.Name = "btnActivate";
            this.btnActivate.Size = new Size(150, 38);
            this.btnActivate.TabIndex = 7;
            this.btnActivate.Text = "Activate License";
            this.btnActivate.UseVisualStyleBackColor = true;
            this.btnActivate.Click += new EventHandler(this.btnActivate_Click);
            // 
            // btnClose
            // 
            this.btnClose.Cursor = Cursors.Hand;
            this.btnClose.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.btnClose.Location = new Point(415, 275);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(105, 38);
            this.btnClose.TabIndex = 8;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            // 
            // lblInstruction
            // 
            this.lblInstruction.Font = new Font("Segoe UI", 8.5F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblInstruction.ForeColor = Color.FromArgb(107, 114, 128);
            this.lblInstruction.Location = new Point(24, 228);
            this.lblInstruction.Name = "lblInstruction";
            this.lblInstruction.Size = new Size(496, 40);
            this.lblInstruction.TabIndex = 6;
            this.lblInstruction.Text = "Provide your Machine ID to the vendor to receive your personalized offline license key.";
            // 
            // frmLicense
            // 
            this.AcceptButton = this.btnActivate;
            this.AutoScaleDimensions = new SizeF(8F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(544, 335);
            this.Controls.Add(this.lblInstruction);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnActivate);
            this.Controls.Add(this.txtLicenseKey);
            this.Controls.Add(this.lblLicenseKeyPrompt);
            this.Controls.Add(this.btnCopyId);
            this.Controls.Add(this.txtMachineId);
            this.Controls.Add(this.lblMachineIdPrompt);
            this.Controls.Add(this.panelHeader);
            this.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmLicense";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "DomainCatchPro - License Activation";
            this.Load += new EventHandler(this.frmLicense_Load);
            this.panelHeader.ResumeLayout(false);
            this.panelHeader.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
