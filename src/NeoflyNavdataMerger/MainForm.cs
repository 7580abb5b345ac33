/*
 * Lets the user pick a host navdata file, a source navdata file and a version tag, then merges the
 * source into the host on a worker thread. The constructor fills the controls from the merger's
 * saved values and hands it the merge button and status box. On Merge, the handler copies the
 * trimmed fields back into the merger and passes AppendStatus to RunUserMerge as the progress
 * callback. It then reads the airport and ILS counts from the result under the chosen tag. The
 * Admin Tool button opens a modal AdminPanel on the same merger.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace NeoflyNavdataMerger
{
    /// <summary>
    /// Main window: picks the host navdata, the user's navdata and a version tag, runs the user
    /// merge off the UI thread while logging progress to txtStatus, and opens the admin tool.
    /// </summary>
    public class MainForm : Form
    {
        private NavdataMerger _merger;

        private Label lblNeoflyPath;
        private TextBox txtNeoflyPath;
        private Button btnBrowseNeofly;
        private Label lblSourcePath;
        private TextBox txtSourcePath;
        private Button btnBrowseSource;
        private Label lblVersion;
        private ComboBox cmbVersion;
        private Button btnMerge;
        private Button btnAdmin;
        private RichTextBox txtStatus;

        public MainForm(NavdataMerger merger)
        {
            _merger = merger;
            InitializeComponent();

            txtNeoflyPath.Text = _merger.NeoflyPath;
            txtSourcePath.Text = _merger.SourcePath;
            // Items must be in the list before the saved tag can be selected.
            cmbVersion.Items.AddRange(_merger.AvailableVersions.ToArray());
            cmbVersion.SelectedItem = _merger.MsfsVersion;
            _merger.MergeButton = btnMerge;
            _merger.StatusTextBox = txtStatus;
        }

        /// <summary>
        /// async void handler: every failure becomes a status line, and the button stays disabled
        /// until the finally block. The fields are copied into the merger first, because
        /// SaveSettings saves the properties.
        /// </summary>
        private async void btnMerge_Click(object sender, EventArgs e)
        {
            btnMerge.Enabled = false;
            txtStatus.Clear();
            _merger.NeoflyPath = txtNeoflyPath.Text.Trim();
            _merger.SourcePath = txtSourcePath.Text.Trim();
            // With a DropDownList style, Text is the selected item's text, or empty if nothing is
            // selected.
            _merger.MsfsVersion = cmbVersion.Text;
            try
            {
                // Task.Run keeps the UI thread free while the merge runs; await rethrows any
                // exception from the merge into the catch below.
                var results = await Task.Run(
                    () => _merger.RunUserMerge(_merger.NeoflyPath, _merger.SourcePath, _merger.MsfsVersion, AppendStatus));
                // The result is keyed by version tag, so a missing key also ends up as a "Merge
                // Failed" line.
                var (airports, ils) = results[_merger.MsfsVersion];
                AppendStatus($"✅ Merge Complete: inserted {airports} Airports and {ils} ILS records as {_merger.MsfsVersion}.");
            }
            catch (Exception ex)
            {
                AppendStatus("❌ Merge Failed: " + ex.Message);
            }
            finally
            {
                btnMerge.Enabled = true;
            }
        }

        /// <summary>
        /// Called from both the UI thread and the merge worker, which waits until the line is
        /// written.
        /// </summary>
        private void AppendStatus(string message)
        {
            if (txtStatus.InvokeRequired)
            {
                txtStatus.Invoke(new Action<string>(AppendStatus), message);
                return;
            }
            // A newline goes only between lines, so the first line after Clear has no blank line
            // above it.
            if (txtStatus.TextLength > 0) txtStatus.AppendText(Environment.NewLine);
            // Each line gets a 24-hour timestamp, for example "[14:05:09] message".
            txtStatus.AppendText($"[{DateTime.Now:HH:mm:ss}] {message}");
            txtStatus.ScrollToCaret();
        }

        private void btnBrowseNeofly_Click(object sender, EventArgs e)
        {
            AdminPanel.BrowseFile(txtNeoflyPath);
        }

        private void btnBrowseSource_Click(object sender, EventArgs e)
        {
            AdminPanel.BrowseFile(txtSourcePath);
        }

        private void btnAdmin_Click(object sender, EventArgs e)
        {
            // A form shown with ShowDialog is not disposed when it closes, so the using block
            // disposes it.
            using (var adminPanel = new AdminPanel(_merger))
            {
                adminPanel.ShowDialog(this);
            }
        }

        /// <summary>
        /// Hover colours shared by the grey buttons.
        /// </summary>
        private void button_MouseEnter(object sender, EventArgs e)
        {
            ((Control)sender).BackColor = Color.FromArgb(63, 63, 70);
        }

        private void button_MouseLeave(object sender, EventArgs e)
        {
            ((Control)sender).BackColor = Color.FromArgb(45, 45, 48);
        }

        /// <summary>
        /// The merge button has its own blue hover pair, because the shared handlers would turn it
        /// grey.
        /// </summary>
        private void btnMerge_MouseEnter(object sender, EventArgs e)
        {
            btnMerge.BackColor = Color.FromArgb(28, 151, 234);
        }

        private void btnMerge_MouseLeave(object sender, EventArgs e)
        {
            btnMerge.BackColor = Color.FromArgb(0, 122, 204);
        }

        #region Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            lblNeoflyPath = new Label();
            txtNeoflyPath = new TextBox();
            btnBrowseNeofly = new Button();
            lblSourcePath = new Label();
            txtSourcePath = new TextBox();
            btnBrowseSource = new Button();
            lblVersion = new Label();
            cmbVersion = new ComboBox();
            btnMerge = new Button();
            btnAdmin = new Button();
            txtStatus = new RichTextBox();
            SuspendLayout();
            // 
            // lblNeoflyPath
            // 
            lblNeoflyPath.AutoSize = true;
            lblNeoflyPath.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            lblNeoflyPath.ForeColor = Color.White;
            lblNeoflyPath.Location = new Point(15, 20);
            lblNeoflyPath.Name = "lblNeoflyPath";
            lblNeoflyPath.Text = "Host navdata";
            // 
            // txtNeoflyPath
            // 
            txtNeoflyPath.BackColor = Color.FromArgb(45, 45, 48);
            txtNeoflyPath.BorderStyle = BorderStyle.FixedSingle;
            txtNeoflyPath.ForeColor = Color.White;
            txtNeoflyPath.Location = new Point(130, 18);
            txtNeoflyPath.Name = "txtNeoflyPath";
            txtNeoflyPath.Size = new Size(594, 20);
            txtNeoflyPath.TabIndex = 1;
            // 
            // btnBrowseNeofly
            // 
            btnBrowseNeofly.BackColor = Color.FromArgb(45, 45, 48);
            btnBrowseNeofly.FlatStyle = FlatStyle.Popup;
            btnBrowseNeofly.ForeColor = Color.White;
            btnBrowseNeofly.Location = new Point(734, 16);
            btnBrowseNeofly.Name = "btnBrowseNeofly";
            btnBrowseNeofly.Size = new Size(30, 24);
            btnBrowseNeofly.TabIndex = 2;
            btnBrowseNeofly.Text = "...";
            btnBrowseNeofly.UseVisualStyleBackColor = false;
            btnBrowseNeofly.Click += btnBrowseNeofly_Click;
            btnBrowseNeofly.MouseEnter += button_MouseEnter;
            btnBrowseNeofly.MouseLeave += button_MouseLeave;
            // 
            // lblSourcePath
            // 
            lblSourcePath.AutoSize = true;
            lblSourcePath.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            lblSourcePath.ForeColor = Color.White;
            lblSourcePath.Location = new Point(15, 55);
            lblSourcePath.Name = "lblSourcePath";
            lblSourcePath.Text = "Source navdata";
            // 
            // txtSourcePath
            // 
            txtSourcePath.BackColor = Color.FromArgb(45, 45, 48);
            txtSourcePath.BorderStyle = BorderStyle.FixedSingle;
            txtSourcePath.ForeColor = Color.White;
            txtSourcePath.Location = new Point(130, 53);
            txtSourcePath.Name = "txtSourcePath";
            txtSourcePath.Size = new Size(594, 20);
            txtSourcePath.TabIndex = 3;
            // 
            // btnBrowseSource
            // 
            btnBrowseSource.BackColor = Color.FromArgb(45, 45, 48);
            btnBrowseSource.FlatStyle = FlatStyle.Popup;
            btnBrowseSource.ForeColor = Color.White;
            btnBrowseSource.Location = new Point(734, 51);
            btnBrowseSource.Name = "btnBrowseSource";
            btnBrowseSource.Size = new Size(30, 24);
            btnBrowseSource.TabIndex = 4;
            btnBrowseSource.Text = "...";
            btnBrowseSource.UseVisualStyleBackColor = false;
            btnBrowseSource.Click += btnBrowseSource_Click;
            btnBrowseSource.MouseEnter += button_MouseEnter;
            btnBrowseSource.MouseLeave += button_MouseLeave;
            // 
            // lblVersion
            // 
            lblVersion.AutoSize = true;
            lblVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            lblVersion.ForeColor = Color.White;
            lblVersion.Location = new Point(15, 90);
            lblVersion.Name = "lblVersion";
            lblVersion.Text = "Version";
            // 
            // cmbVersion
            // 
            cmbVersion.BackColor = Color.FromArgb(45, 45, 48);
            cmbVersion.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbVersion.FlatStyle = FlatStyle.Flat;
            cmbVersion.ForeColor = Color.White;
            cmbVersion.Location = new Point(130, 88);
            cmbVersion.Name = "cmbVersion";
            cmbVersion.Size = new Size(120, 21);
            cmbVersion.TabIndex = 5;
            // 
            // btnMerge
            // 
            btnMerge.BackColor = Color.FromArgb(0, 122, 204);
            btnMerge.FlatStyle = FlatStyle.Popup;
            btnMerge.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnMerge.ForeColor = Color.White;
            btnMerge.Location = new Point(15, 130);
            btnMerge.Name = "btnMerge";
            btnMerge.Size = new Size(90, 30);
            btnMerge.TabIndex = 6;
            btnMerge.Text = "Merge";
            btnMerge.UseVisualStyleBackColor = false;
            btnMerge.Click += btnMerge_Click;
            btnMerge.MouseEnter += btnMerge_MouseEnter;
            btnMerge.MouseLeave += btnMerge_MouseLeave;
            // 
            // btnAdmin
            // 
            btnAdmin.BackColor = Color.FromArgb(45, 45, 48);
            btnAdmin.FlatStyle = FlatStyle.Popup;
            btnAdmin.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            btnAdmin.ForeColor = Color.White;
            btnAdmin.Location = new Point(15, 170);
            btnAdmin.Name = "btnAdmin";
            btnAdmin.Size = new Size(90, 30);
            btnAdmin.TabIndex = 8;
            btnAdmin.Text = "Admin Tool";
            btnAdmin.UseVisualStyleBackColor = false;
            btnAdmin.Click += btnAdmin_Click;
            btnAdmin.MouseEnter += button_MouseEnter;
            btnAdmin.MouseLeave += button_MouseLeave;
            // 
            // txtStatus
            // 
            txtStatus.BackColor = Color.FromArgb(45, 45, 48);
            txtStatus.BorderStyle = BorderStyle.None;
            txtStatus.ForeColor = Color.White;
            txtStatus.Location = new Point(110, 130);
            txtStatus.Name = "txtStatus";
            txtStatus.ReadOnly = true;
            txtStatus.ScrollBars = RichTextBoxScrollBars.Vertical;
            txtStatus.Size = new Size(654, 225);
            txtStatus.TabIndex = 7;
            txtStatus.Text = "";
            // 
            // MainForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(29, 30, 32);
            ClientSize = new Size(784, 371);
            Controls.Add(lblNeoflyPath);
            Controls.Add(txtNeoflyPath);
            Controls.Add(btnBrowseNeofly);
            Controls.Add(lblSourcePath);
            Controls.Add(txtSourcePath);
            Controls.Add(btnBrowseSource);
            Controls.Add(lblVersion);
            Controls.Add(cmbVersion);
            Controls.Add(btnMerge);
            Controls.Add(btnAdmin);
            Controls.Add(txtStatus);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Name = "MainForm";
            Text = "Navdata Merger";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
