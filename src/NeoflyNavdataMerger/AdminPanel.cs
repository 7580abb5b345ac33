/*
 * Runs a borderless WinForms admin window where the user builds a table of navdata SQLite files,
 * each tagged with a simulator version, and hands them to a NavdataMerger. The constructor routes
 * the merger's status output to the form's log box and fills the table from the merger's saved
 * AdminSources. Add and remove buttons grow and shrink the table's rows, keeping each row's path
 * box Tag equal to its row index. On Merge, rows are read back by grid position and the base 2020
 * and 2024 paths are chosen. Settings are saved, then RunAdminMerge runs on a worker thread while
 * AppendStatus marshals its progress lines back to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Linq;
using System.Threading.Tasks;
using NeoflyNavdataMerger.Properties;

namespace NeoflyNavdataMerger
{
    /// <summary>
    /// Row 0 of tlpSourceFiles never holds source controls. Each source occupies one later row:
    /// path box in column 0, browse button in 1, version combo in 2 and remove button in 3.
    /// </summary>
    public class AdminPanel : Form
    {
        /// <summary>
        /// Set once by the constructor; when it is null no source rows are loaded and only an error
        /// message is shown.
        /// </summary>
        private NavdataMerger _merger;

        private System.ComponentModel.IContainer components;
        private Button btnAddSource;
        private Button btnMergeAll;
        private Label lblTitle;
        private ToolTip toolTip1;
        private Button btnClose;
        private PictureBox pictureBox1;
        private Label label1;
        private RichTextBox txtStatus;
        private TableLayoutPanel tlpSourceFiles;
        private Panel panelSourceFiles;

        [DllImport("user32.dll", EntryPoint = "ReleaseCapture")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        /// <summary>
        /// A left press anywhere on the form is reported to Windows as a press on the caption
        /// (HTCAPTION) through WM_NCLBUTTONDOWN. Because the form has no border, this is what lets
        /// the user drag the window.
        /// </summary>
        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int HTCAPTION = 0x2;

        public AdminPanel(NavdataMerger merger)
        {
            _merger = merger;
            InitializeComponent();

            this.MouseDown += (s, e) =>
            {
                if (e.Button == MouseButtons.Left)
                {
                    // Capture must be released first so that the system's move loop can take over
                    // the mouse.
                    ReleaseCapture();
                    SendMessage(this.Handle, WM_NCLBUTTONDOWN, HTCAPTION, 0);
                }
            };

            // The status box is handed to the merger before the rows are loaded, so merger output
            // lands in this form's log.
            if (_merger != null)
            {
                if (txtStatus != null)
                {
                    _merger.StatusTextBox = txtStatus;
                }
                LoadAdminControls();
            }
            else
            {
                if (txtStatus != null)
                    txtStatus.Text = "Error: NavdataMerger object is missing.";
            }
        }

        /// <summary>
        /// This is an async void click handler. It disables Merge for the whole run, and the
        /// finally block re-enables it on every exit path, including the early returns and a
        /// cancelled save dialog.
        /// </summary>
        private async void RunAdminMerge_Click(object sender, EventArgs e)
        {
            // Gather inputs from dynamic controls
            List<SourceEntry> sources = new List<SourceEntry>();
            string base2020Path = null;
            string base2024Path = null;

            btnMergeAll.Enabled = false;
            txtStatus.Clear();
            AppendStatus("Gathering data and preparing to merge...");

            // The set is seeded with the merger's known tags and compares case-insensitively. For
            // example, with known tags {"2020","2024"}, a row tagged "2024" adds nothing new.
            HashSet<string> distinctVersions = new HashSet<string>(_merger.AvailableVersions, StringComparer.OrdinalIgnoreCase);

            try
            {
                // The loop starts at row 1 and relies on RemoveSourceControl having shifted rows
                // up. Without that shift, a gap row would return null controls and be skipped.
                for (int i = 1; i < tlpSourceFiles.RowCount; i++)
                {
                    var txtFile = tlpSourceFiles.GetControlFromPosition(0, i) as TextBox;
                    var cmbVersion = tlpSourceFiles.GetControlFromPosition(2, i) as ComboBox;

                    if (txtFile != null && cmbVersion != null)
                    {
                        var filePath = txtFile.Text.Trim();
                        var version = (cmbVersion.Text ?? string.Empty).Trim();

                        // A row with a blank path or a path to a missing file is silently ignored.
                        // An existing file with no tag aborts the whole merge instead.
                        if (!string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath))
                        {
                            if (string.IsNullOrWhiteSpace(version))
                            {
                                // Caught below, shown in the log, and the button comes back
                                // through finally.
                                throw new Exception("Version tag is missing for file: " + filePath);
                            }
                            sources.Add(new SourceEntry { FilePath = filePath, MsfsVersion = version });
                        }

                        // This runs for every row with a tag, including rows whose file was skipped.
                        if (!string.IsNullOrWhiteSpace(version) && !distinctVersions.Contains(version))
                        {
                            distinctVersions.Add(version);
                        }

                        // Only a row whose file went into sources can be a base. When several
                        // such rows share a tag, the last one down the table becomes that base
                        // path.
                        if (!sources.Any(s => s.FilePath == filePath)) continue;
                        if (version.Equals("2020", StringComparison.OrdinalIgnoreCase))
                        {
                            base2020Path = filePath;
                        }
                        else if (version.Equals("2024", StringComparison.OrdinalIgnoreCase))
                        {
                            base2024Path = filePath;
                        }
                    }
                }

                // At least one existing file must be tagged 2020 or 2024, or there is no base to
                // merge into.
                if (base2020Path == null && base2024Path == null)
                {
                    // This branch is taken whenever every existing file is tagged something other
                    // than 2020 or 2024.
                    AppendStatus("❌ No base version selected. Please select a base version.");
                    btnMergeAll.Enabled = true;
                    return;
                }

                if (!sources.Any())
                {
                    txtStatus.Text = "Error: No valid source files provided.";
                    return;
                }

                // The sources and the version list are saved before the save dialog opens, so they
                // persist even if the user cancels.
                _merger.AdminSources = sources;
                _merger.SaveAdminSettings();
                _merger.AvailableVersions = distinctVersions.ToList();
                _merger.SaveAvailableVersions();

                using (var saveDialog = new SaveFileDialog())
                {
                    saveDialog.Filter = "SQLite Database (*.sqlite)|*.sqlite";
                    saveDialog.Title = "Save merged navdata as...";

                    // On cancel, nothing is merged and no further status is written.
                    if (saveDialog.ShowDialog() == DialogResult.OK)
                    {
                        var outputPath = saveDialog.FileName;
                        AppendStatus($"Starting merge of {sources.Count} source files into {Path.GetFileName(outputPath)}...");

                        // Task.Run keeps the UI responsive. AppendStatus is passed as the progress
                        // callback and is therefore called from the worker thread. The returned
                        // dictionary maps a key to its airport and ILS counts and is summarized
                        // back on the UI thread after the await.
                        var results = await Task.Run(
                            () => _merger.RunAdminMerge(outputPath, sources, base2020Path, base2024Path, AppendStatus));
                        AppendStatus(BuildSummary(results));
                    }
                }
            }
            catch (Exception ex)
            {
                AppendStatus("❌ Admin Merge Failed: " + ex.Message);
            }
            finally
            {
                btnMergeAll.Enabled = true;
            }
        }

        /// <summary>
        /// One row is added per saved source at rows 1, 2, 3 and so on, or a single blank row if
        /// nothing was saved, so the table never starts empty.
        /// </summary>
        private void LoadAdminControls()
        {
            int rowIndex = 1; // Start after header row
            if (_merger.AdminSources.Any())
            {
                foreach (var s in _merger.AdminSources)
                {
                    AddNewSourceControl(s, rowIndex);
                    rowIndex++;
                }
            }
            else
            {
                AddNewSourceControl(null, rowIndex);
            }
        }

        private void AddNewSourceControl(SourceEntry? source = null, int? initialRowIndex = null)
        {
            // With no index given, the row is appended at the current RowCount. Example: the
            // designer leaves RowCount at 1, so the first call uses row 1 and raises RowCount to
            // 2. Loading three saved sources with explicit indices 1 to 3 ends with RowCount 4,
            // which keeps the two in step.
            int rowIndex = initialRowIndex ?? tlpSourceFiles.RowCount;
            tlpSourceFiles.RowCount++;
            tlpSourceFiles.SuspendLayout();

            // File path textbox (Dark Theme Style)
            var txtFilePath = new TextBox
            {
                Text = source?.FilePath ?? string.Empty,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                BackColor = Color.FromArgb(45, 45, 48),
                ForeColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle
            };
            txtFilePath.Enter += (s, e) => txtFilePath.BackColor = Color.FromArgb(63, 63, 70);
            txtFilePath.Leave += (s, e) => txtFilePath.BackColor = Color.FromArgb(45, 45, 48);
            tlpSourceFiles.Controls.Add(txtFilePath, 0, rowIndex);

            // Browse button
            var btnBrowse = new Button
            {
                Text = "...",
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                BackColor = Color.FromArgb(45, 45, 48),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Popup
            };
            btnBrowse.Click += (s, e) => BrowseFile(txtFilePath);
            btnBrowse.MouseEnter += (s, e) => btnBrowse.BackColor = Color.FromArgb(63, 63, 70);
            btnBrowse.MouseLeave += (s, e) => btnBrowse.BackColor = Color.FromArgb(45, 45, 48);
            tlpSourceFiles.Controls.Add(btnBrowse, 1, rowIndex);

            // Version combobox
            var cmbVersion = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDown,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                BackColor = Color.FromArgb(45, 45, 48),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            // This overrides the DropDown style set in the initializer, so the user can only pick
            // a tag from the list, not type one.
            cmbVersion.DropDownStyle = ComboBoxStyle.DropDownList;
            // Items are copied from AvailableVersions when the row is made. Rows created earlier
            // do not pick up tags added later.
            cmbVersion.Items.AddRange(_merger.AvailableVersions.Cast<object>().ToArray());
            cmbVersion.Text = source?.MsfsVersion ?? string.Empty;
            tlpSourceFiles.Controls.Add(cmbVersion, 2, rowIndex);
            cmbVersion.SelectionStart = cmbVersion.Text.Length;
            cmbVersion.SelectionLength = 0;

            // Remove button
            var btnRemove = new Button
            {
                Text = "➖",
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                BackColor = Color.FromArgb(45, 45, 48),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Popup
            };
            btnRemove.Click += (s, e) => RemoveSourceControl(txtFilePath);
            btnRemove.MouseEnter += (s, e) => btnRemove.BackColor = Color.FromArgb(63, 63, 70);
            btnRemove.MouseLeave += (s, e) => btnRemove.BackColor = Color.FromArgb(45, 45, 48);
            tlpSourceFiles.Controls.Add(btnRemove, 3, rowIndex);

            // Store the row index in the Tag property so removal is dynamic and order-independent
            txtFilePath.Tag = rowIndex;

            tlpSourceFiles.ResumeLayout();
            tlpSourceFiles.PerformLayout();
        }

        /// <summary>
        /// Example: rows 1 to 3 exist and row 2 is removed. Row 2's four controls are disposed, row
        /// 3's controls move to row 2, that row's path box Tag becomes 2, and RowCount drops from 4
        /// to 3.
        /// </summary>
        private void RemoveSourceControl(Control sourceTextBox)
        {
            // RowCount 2 means row 0 plus one source row, so the last source row can never be
            // removed.
            if (tlpSourceFiles.RowCount <= 2) return; // Header + at least 1 row must remain

            // The Tag must be the int stored by AddNewSourceControl or updated by the shift loop
            // below. It is read at click time, so the current position is used rather than the row
            // at creation.
            int rowIndex = (int)sourceTextBox.Tag;

            // Remove controls in the removed row
            for (int col = 0; col < tlpSourceFiles.ColumnCount; col++)
            {
                var ctrl = tlpSourceFiles.GetControlFromPosition(col, rowIndex);
                if (ctrl != null)
                {
                    tlpSourceFiles.Controls.Remove(ctrl);
                    // Once removed from the panel the controls have no owner to dispose them, so
                    // they are disposed here.
                    ctrl.Dispose();
                }
            }

            // Shift remaining controls up one row and update Tag of input TextBox
            for (int row = rowIndex + 1; row < tlpSourceFiles.RowCount; row++)
            {
                for (int col = 0; col < tlpSourceFiles.ColumnCount; col++)
                {
                    var ctrl = tlpSourceFiles.GetControlFromPosition(col, row);
                    if (ctrl != null)
                    {
                        // Rows are walked top-down, so each target row has already been emptied by
                        // the removal or by the previous step's move.
                        tlpSourceFiles.SetRow(ctrl, row - 1);
                        // Update Tag on the source TextBox (column 0)
                        if (col == 0)
                            ctrl.Tag = row - 1;
                    }
                }
            }

            tlpSourceFiles.RowCount--;
            //Patch to delete excedent rows
            if (tlpSourceFiles.RowStyles.Count > tlpSourceFiles.RowCount)
                tlpSourceFiles.RowStyles.RemoveAt(tlpSourceFiles.RowStyles.Count - 1);

            // Force final layout update to clean up remaining rows and prevent gaps
            tlpSourceFiles.PerformLayout();
            tlpSourceFiles.Refresh();
        }

        /// <summary>
        /// The method is static and internal, so any form can reuse it for a text control. The
        /// control's text changes only when the user confirms a file.
        /// </summary>
        internal static void BrowseFile(Control targetControl)
        {
            using (var ofd = new OpenFileDialog())
            {
                ofd.Filter = "SQLite Database Files (*.sqlite)|*.sqlite|All files (*.*)|*.*";
                ofd.Title = "Select Navdata SQLite Database";
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    targetControl.Text = ofd.FileName;
                }
            }
        }

        /// <summary>
        /// Example: results {"A":(10,2),"B":(5,0)} give a header line with 15 airports and 2 ILS,
        /// then one line per key. The trailing newline is trimmed because AppendStatus supplies its
        /// own line break.
        /// </summary>
        private string BuildSummary(Dictionary<string, (int Airports, int Ils)> results)
        {
            if (results == null || results.Count == 0)
                return "No merge results available.";

            int totalAirports = results.Sum(r => r.Value.Airports);
            int totalIls = results.Sum(r => r.Value.Ils);

            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"[{DateTime.Now:HH:mm:ss}] ✅ Admin Merge Complete: Total inserted {totalAirports} Airports and {totalIls} ILS records.");
            foreach (var kv in results)
            {
                sb.AppendLine($"[{DateTime.Now:HH:mm:ss}] - {kv.Key}: {kv.Value.Airports} airports, {kv.Value.Ils} ILS.");
            }
            return sb.ToString().TrimEnd('\r', '\n');
        }

        /// <summary>
        /// When called from the merger's worker thread, Invoke blocks that thread until the line is
        /// written. The first message replaces the empty text so the log never starts with a blank
        /// line; later ones are prefixed with a newline.
        /// </summary>
        private void AppendStatus(string message)
        {
            if (txtStatus.InvokeRequired)
            {
                txtStatus.Invoke(new Action(() =>
                {
                    if (string.IsNullOrEmpty(txtStatus.Text))
                    {
                        txtStatus.Text = $"[{DateTime.Now:HH:mm:ss}] {message}";
                        txtStatus.SelectionStart = txtStatus.Text.Length;
                        txtStatus.ScrollToCaret();
                    }
                    else
                    {
                        txtStatus.AppendText($"{Environment.NewLine}[{DateTime.Now:HH:mm:ss}] {message}");
                        txtStatus.SelectionStart = txtStatus.Text.Length;
                        txtStatus.ScrollToCaret();
                    }
                }));
            }
            else
            {
                if (string.IsNullOrEmpty(txtStatus.Text))
                {
                    // In this branch the caret is not moved, since the log holds only this one
                    // line.
                    txtStatus.Text = $"[{DateTime.Now:HH:mm:ss}] {message}";
                }
                else
                {
                    txtStatus.AppendText($"{Environment.NewLine}[{DateTime.Now:HH:mm:ss}] {message}");
                    txtStatus.SelectionStart = txtStatus.Text.Length;
                    txtStatus.ScrollToCaret();
                }
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnClose_MouseEnter(object sender, EventArgs e)
        {
            // The close button's image is swapped while the pointer is over it and restored on
            // leave.
            btnClose.Image = Resources.close_mouseover;
        }

        private void btnClose_MouseLeave(object sender, EventArgs e)
        {
            btnClose.Image = Resources.close;
        }

        private void btnAddSource_Click(object sender, EventArgs e)
        {
            AddNewSourceControl();
        }

        private void btnAddSource_MouseEnter(Object sender, EventArgs e)
        {
            // Hover highlight for Add Source, using the same shades as the per-row buttons.
            btnAddSource.BackColor = Color.FromArgb(63, 63, 70);
        }

        private void btnAddSource_MouseLeave(Object sender, EventArgs e)
        {
            btnAddSource.BackColor = Color.FromArgb(45, 45, 48);
        }

        private void btnMergeAll_MouseEnter(Object sender, EventArgs e)
        {
            // Merge is drawn in a lighter blue while hovered and returns to its designer color on
            // leave.
            btnMergeAll.BackColor = Color.FromArgb(28, 151, 234);
        }

        private void btnMergeAll_MouseLeave(Object sender, EventArgs e)
        {
            btnMergeAll.BackColor = Color.FromArgb(0, 122, 204);
        }

        /// <summary>
        /// The components container holds toolTip1, so disposing it releases the tooltip along with
        /// the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdminPanel));
            btnAddSource = new Button();
            btnMergeAll = new Button();
            lblTitle = new Label();
            toolTip1 = new ToolTip(components);
            label1 = new Label();
            pictureBox1 = new PictureBox();
            btnClose = new Button();
            txtStatus = new RichTextBox();
            tlpSourceFiles = new TableLayoutPanel();
            panelSourceFiles = new Panel();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
            panelSourceFiles.SuspendLayout();
            SuspendLayout();
            // 
            // btnAddSource
            // 
            btnAddSource.BackColor = Color.FromArgb(45, 45, 48);
            btnAddSource.FlatStyle = FlatStyle.Popup;
            btnAddSource.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            btnAddSource.ForeColor = Color.White;
            btnAddSource.Location = new Point(15, 200);
            btnAddSource.Name = "btnAddSource";
            btnAddSource.Size = new Size(90, 30);
            btnAddSource.TabIndex = 11;
            btnAddSource.Text = "Add Source";
            btnAddSource.UseVisualStyleBackColor = false;
            btnAddSource.Click += btnAddSource_Click;
            btnAddSource.MouseEnter += btnAddSource_MouseEnter;
            btnAddSource.MouseLeave += btnAddSource_MouseLeave;
            // 
            // btnMergeAll
            // 
            btnMergeAll.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            btnMergeAll.BackColor = Color.FromArgb(0, 122, 204);
            btnMergeAll.FlatStyle = FlatStyle.Popup;
            btnMergeAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnMergeAll.ForeColor = Color.White;
            btnMergeAll.Location = new Point(15, 430);
            btnMergeAll.Name = "btnMergeAll";
            btnMergeAll.Size = new Size(90, 30);
            btnMergeAll.TabIndex = 9;
            btnMergeAll.Text = "Merge";
            btnMergeAll.UseVisualStyleBackColor = false;
            btnMergeAll.Click += RunAdminMerge_Click;
            btnMergeAll.MouseEnter += btnMergeAll_MouseEnter;
            btnMergeAll.MouseLeave += btnMergeAll_MouseLeave;
            // 
            // lblTitle
            // 
            lblTitle.AutoSize = true;
            lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 30F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            lblTitle.ForeColor = Color.White;
            lblTitle.Location = new Point(190, 50);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new Size(441, 46);
            lblTitle.TabIndex = 8;
            lblTitle.Text = "NeoFly Navdata Merger";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 30F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            label1.ForeColor = Color.White;
            label1.Location = new Point(190, 100);
            label1.Name = "label1";
            label1.Size = new Size(223, 46);
            label1.TabIndex = 15;
            label1.Text = "Admin Tool";
            // 
            // pictureBox1
            // 
            pictureBox1.Image = Resources.logo_256x256;
            pictureBox1.Location = new Point(20, 20);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(150, 150);
            pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            pictureBox1.TabIndex = 14;
            pictureBox1.TabStop = false;
            // 
            // btnClose
            // 
            btnClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnClose.BackColor = Color.Transparent;
            btnClose.FlatAppearance.BorderColor = Color.Black;
            btnClose.FlatAppearance.BorderSize = 0;
            btnClose.FlatAppearance.MouseDownBackColor = Color.Transparent;
            btnClose.FlatAppearance.MouseOverBackColor = Color.Transparent;
            btnClose.FlatStyle = FlatStyle.Flat;
            btnClose.Image = Resources.close;
            btnClose.Location = new Point(744, 10);
            btnClose.Margin = new Padding(0);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(32, 32);
            btnClose.TabIndex = 13;
            btnClose.UseVisualStyleBackColor = false;
            btnClose.Click += btnClose_Click;
            btnClose.MouseEnter += btnClose_MouseEnter;
            btnClose.MouseLeave += btnClose_MouseLeave;
            // 
            // txtStatus
            // 
            txtStatus.BackColor = Color.FromArgb(45, 45, 48);
            txtStatus.BorderStyle = BorderStyle.None;
            txtStatus.ForeColor = Color.White;
            txtStatus.Location = new Point(110, 430);
            txtStatus.Name = "txtStatus";
            txtStatus.ReadOnly = true;
            txtStatus.ScrollBars = RichTextBoxScrollBars.Vertical;
            txtStatus.Size = new Size(654, 125);
            txtStatus.TabIndex = 16;
            txtStatus.Text = "";
            // 
            // tlpSourceFiles
            // 
            tlpSourceFiles.AutoSize = true;
            tlpSourceFiles.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tlpSourceFiles.ColumnCount = 4;
            tlpSourceFiles.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 454F));
            tlpSourceFiles.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 30F));
            tlpSourceFiles.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120F));
            tlpSourceFiles.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 30F));
            tlpSourceFiles.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
            tlpSourceFiles.Dock = DockStyle.Top;
            tlpSourceFiles.Location = new Point(0, 0);
            tlpSourceFiles.Name = "tlpSourceFiles";
            tlpSourceFiles.Padding = new Padding(0, 0, 20, 0);
            tlpSourceFiles.RowCount = 1;
            tlpSourceFiles.RowStyles.Add(new RowStyle());
            tlpSourceFiles.Size = new Size(654, 0);
            tlpSourceFiles.TabIndex = 11;
            // 
            // panelSourceFiles
            // 
            panelSourceFiles.AutoScroll = true;
            panelSourceFiles.Controls.Add(tlpSourceFiles);
            panelSourceFiles.Location = new Point(110, 200);
            panelSourceFiles.Name = "panelSourceFiles";
            panelSourceFiles.Size = new Size(654, 221);
            panelSourceFiles.TabIndex = 17;
            // 
            // AdminPanel
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(29, 30, 32);
            ClientSize = new Size(784, 571);
            ControlBox = false;
            Controls.Add(panelSourceFiles);
            Controls.Add(txtStatus);
            Controls.Add(label1);
            Controls.Add(pictureBox1);
            Controls.Add(btnAddSource);
            Controls.Add(btnMergeAll);
            Controls.Add(lblTitle);
            Controls.Add(btnClose);
            FormBorderStyle = FormBorderStyle.None;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AdminPanel";
            ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
            panelSourceFiles.ResumeLayout(false);
            panelSourceFiles.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
