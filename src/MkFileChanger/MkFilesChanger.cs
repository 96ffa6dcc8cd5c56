/*
 * A Windows Forms window that reads a list of file entries from a chosen executable, shows them in
 * a grid, refreshes their sizes and writes them back. The user picks a file by dialog,
 * drag-and-drop or constructor argument, then enters two hexadecimal offsets. Reading parses those
 * offsets and hands them, with the path, to MkFileEntry.ReadFromFile, which fills the shared
 * filesList. The update and write buttons work on that list and are enabled only after a read that
 * returned one. Editing either offset clears the list and the parsed offsets, so a fresh read is
 * needed before updating or writing again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MkFileChanger.Domain;
using System.Data;
using MkFileChanger.Properties;

namespace MkFileChanger
{
    public class MkFilesChanger : Form
    {
        /// <summary>
        /// Set while the form fills its own controls, so the TextChanged handlers it triggers do
        /// not reset the read data.
        /// </summary>
        private bool m_Loading;
        /// <summary>
        /// Null whenever nothing has been read, the offsets failed to parse or the file was
        /// missing; the update and write handlers return early on null.
        /// </summary>
        private List<MkFileEntry> filesList;
        private uint segmentOffset;
        private uint filesDataOffs;
        private String sourceFilename;

        private IContainer components;
        private WWFontEditor.UI.Tools.DataGridViewScrollSupport dgrvFilessList;
        private TextBox txtSegmentOffset;
        private Button btnReadData;
        private Label lblFilesDataOffs;
        private Label lblSegmentOffset;
        private Label lblFile;
        private TextBox txtFile;
        private Button btnUpdateSizes;
        private Button btnWriteFileData;
        private Button btnOpenFile;
        private ComboBox cmbFilesDataOffs;

        public MkFilesChanger(String filename)
        {
            this.m_Loading = true;
            this.InitializeComponent();
            this.cmbFilesDataOffs.Items.Clear();
            this.cmbFilesDataOffs.Items.AddRange(new object[] {
                        ProgramConstants.OFFSET_AUDIO.ToString("X"),
                        ProgramConstants.OFFSET_GRAPH.ToString("X")});
            this.cmbFilesDataOffs.Text = ProgramConstants.OFFSET_AUDIO.ToString("X");
            this.txtSegmentOffset.Text = ProgramConstants.OFFSET_SEGMENT.ToString("X");
            this.sourceFilename = filename;
            this.txtFile.Text = sourceFilename ?? String.Empty;
            this.Text = ProgramConstants.GetTitle();
            this.m_Loading = false;
        }

        public MkFilesChanger()
            : this(null)
        {
        }

        /// <summary>
        /// Rebuilds the grid from filesList as a new DataTable of index, name, type and size,
        /// keeping the selected row and scroll position where the row still exists. The old
        /// m_Loading value is restored in finally, so a call made during construction leaves the
        /// flag set.
        /// </summary>
        private void ReloadDataGrid()
        {
            bool oldLoading = this.m_Loading;
            this.m_Loading = true;
            try
            {
                int curNr = 0;
                int scrollOffset = 0;
                if (this.dgrvFilessList.Rows.Count > 0 && this.dgrvFilessList.CurrentCell != null)
                {
                    curNr = this.dgrvFilessList.CurrentCell.RowIndex;
                    scrollOffset = this.dgrvFilessList.VerticalScrollbarOffset;
                }
                DataTable dataTable = new DataTable("Files");
                dataTable.Columns.Add(new DataColumn("Index", typeof(int)));
                dataTable.Columns.Add(new DataColumn("Filename", typeof(string)));
                dataTable.Columns.Add(new DataColumn("Type", typeof(string)));
                dataTable.Columns.Add(new DataColumn("Size", typeof(int)));
                // A null list yields an empty table with headers only.
                if (filesList != null)
                {
                    for (int fileNum = 0; fileNum < filesList.Count; fileNum++)
                    {
                        MkFileEntry curFile = filesList[fileNum];
                        DataRow row = dataTable.NewRow();
                        row[0] = fileNum;
                        row[1] = curFile.FileName;
                        row[2] = curFile.FileType.ToString();
                        row[3] = curFile.FileSize;
                        dataTable.Rows.Add(row);
                    }
                }
                this.dgrvFilessList.DataSource = dataTable;
                // Column widths split the space left after the scrollbar and row headers as 15,
                // 40, 20 and 25 percent; a usable width of 500 gives 75, 200, 100 and 125, with
                // integer division dropping any remainder.
                int width = this.dgrvFilessList.Width - SystemInformation.VerticalScrollBarWidth - this.dgrvFilessList.RowHeadersWidth - 2;
                this.dgrvFilessList.Columns[0].Width = 15 * width / 100;
                this.dgrvFilessList.Columns[1].Width = 40 * width / 100;
                this.dgrvFilessList.Columns[2].Width = 20 * width / 100;
                this.dgrvFilessList.Columns[3].Width = 25 * width / 100;
                // After the list shrinks, a saved row index past the end is skipped and the grid's
                // default selection stays.
                if (curNr < dataTable.Rows.Count)
                {
                    this.dgrvFilessList.CurrentCell = this.dgrvFilessList.Rows[curNr].Cells[0];
                    // Row 0 needs no scroll restore, since selecting it shows the top.
                    if (curNr > 0)
                        this.dgrvFilessList.VerticalScrollbarOffset = scrollOffset;
                }
            }
            finally
            {
                this.m_Loading = oldLoading;
            }
        }


        /// <summary>
        /// Parses both offsets as base-16 text, for example "AB888" as 0xAB888. Empty text, non-hex
        /// characters or values above uint range throw and are caught, which clears the list and
        /// grid.
        /// </summary>
        private void btnReadData_Click(object sender, EventArgs e)
        {
            try
            {
                this.segmentOffset = Convert.ToUInt32(this.txtSegmentOffset.Text, 16);
                this.filesDataOffs = Convert.ToUInt32(this.cmbFilesDataOffs.Text, 16);
            }
            catch
            {
                MessageBox.Show(this, "Can't parse offsets! Make sure the offsets are hexadecimal!", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                filesList = null;
                this.ReloadDataGrid();
                return;
            }
            // The path is taken from the text box on every read, so a drop or dialog choice
            // replaces the earlier file.
            sourceFilename = txtFile.Text;
            if (!File.Exists(sourceFilename))
            {
                this.filesList = null;
            }
            else
                this.filesList = MkFileEntry.ReadFromFile(sourceFilename, this.segmentOffset, this.filesDataOffs);
            // Enables or disables the three buttons together, depending on whether a list came
            // back.
            bool er = this.filesList == null;
            this.btnReadData.Enabled = !er;
            this.btnUpdateSizes.Enabled = !er;
            this.btnWriteFileData.Enabled = !er;
            this.ReloadDataGrid();
        }

        private void BtnUpdateSizes_Click(object sender, EventArgs e)
        {
            if (this.filesList == null)
                return;
            // Passes the path from the last read with the in-memory list, then redraws the grid to
            // show the new sizes.
            MkFileEntry.UpdateListSizes(sourceFilename, filesList);
            this.ReloadDataGrid();
        }

        private void BtnWriteFileData_Click(object sender, EventArgs e)
        {
            if (this.filesList == null)
                return;
            try
            {
                // Writes at the files-data offset parsed by the last read; any exception from the
                // write shows an error instead of the saved message.
                MkFileEntry.WriteToFile(sourceFilename, this.filesDataOffs, this.filesList);
            }
            catch
            {
                MessageBox.Show(this, "Error saving file!", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            MessageBox.Show(this, "File saved!", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void MkFilesChanger_Load(object sender, EventArgs e)
        {
            // A path given to the constructor is read at once.
            if (this.sourceFilename != null)
            {
                this.btnReadData_Click(sender, e);
                return;
            }
            this.ReloadDataGrid();
        }

        private void Frm_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Copy;
        }

        private void Frm_DragDrop(object sender, DragEventArgs e)
        {
            // Only a single dropped file ending in .exe, in any letter case, is taken; anything
            // else is ignored.
            string[] list = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (list.Length == 1)
            {
                string filename = list[0];
                string extension = Path.GetExtension(filename);
                if (".exe".Equals(extension, StringComparison.InvariantCultureIgnoreCase))
                {
                    this.txtFile.Text = filename;
                    this.btnReadData_Click(sender, e);
                }
            }
        }

        private void BtnOpenFile_Click(object sender, EventArgs e)
        {
            // The dialog opens in the previous file's folder when there is one and suggests a
            // default name; cancelling returns without reading.
            using (OpenFileDialog dialogImgLoad = new OpenFileDialog())
            {
                dialogImgLoad.Multiselect = false;
                dialogImgLoad.Filter = "MS-DOS Executable Files (*.exe)|*.exe|" +
                                  "Unspecified file type (*.*)|*.*";
                dialogImgLoad.Title = "Open MK.EXE";
                if (!String.IsNullOrEmpty(this.sourceFilename))
                    dialogImgLoad.InitialDirectory = Path.GetDirectoryName(this.sourceFilename);
                dialogImgLoad.FileName = "mk1.exe";
                DialogResult result = dialogImgLoad.ShowDialog(this);
                if (result != DialogResult.OK)
                    return;
                txtFile.Text = dialogImgLoad.FileName;
            }
            // Runs after the using block has disposed the dialog, reading the chosen file with the
            // current offsets.
            this.btnReadData_Click(sender, e);
        }

        private void txtSegmentOffset_TextChanged(object sender, EventArgs e)
        {
            this.ResetReadData();
        }

        private void cmbFilesDataOffs_TextChanged(object sender, EventArgs e)
        {
            this.ResetReadData();
        }

        private void cmbFilesDataOffs_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ResetReadData();
        }

        /// <summary>
        /// Discards the last read when an offset changes, so update and write cannot use a list
        /// read with other offsets. Does nothing while m_Loading is set.
        /// </summary>
        private void ResetReadData()
        {
            if (this.m_Loading)
                return;
            this.filesList = null;
            this.segmentOffset = 0;
            this.filesDataOffs = 0;
            this.sourceFilename = null;
            this.btnUpdateSizes.Enabled = false;
            this.btnWriteFileData.Enabled = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates, lays out and anchors the controls and wires the click, text-change, load and
        /// drag events; the combo box reports both typed text and list selection.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtSegmentOffset = new TextBox();
            this.btnReadData = new Button();
            this.lblFilesDataOffs = new Label();
            this.lblSegmentOffset = new Label();
            this.lblFile = new Label();
            this.txtFile = new TextBox();
            this.btnUpdateSizes = new Button();
            this.btnWriteFileData = new Button();
            this.btnOpenFile = new Button();
            this.cmbFilesDataOffs = new ComboBox();
            this.dgrvFilessList = new WWFontEditor.UI.Tools.DataGridViewScrollSupport();
            ((ISupportInitialize)(this.dgrvFilessList)).BeginInit();
            this.SuspendLayout();
            // 
            // txtSegmentOffset
            // 
            this.txtSegmentOffset.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.txtSegmentOffset.Location = new Point(572, 34);
            this.txtSegmentOffset.Name = "txtSegmentOffset";
            this.txtSegmentOffset.Size = new Size(100, 20);
            this.txtSegmentOffset.TabIndex = 22;
            this.txtSegmentOffset.TextChanged += new EventHandler(this.txtSegmentOffset_TextChanged);
            // 
            // btnReadData
            // 
            this.btnReadData.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnReadData.Enabled = false;
            this.btnReadData.Location = new Point(572, 105);
            this.btnReadData.Name = "btnReadData";
            this.btnReadData.Size = new Size(100, 23);
            this.btnReadData.TabIndex = 23;
            this.btnReadData.Text = "Read data";
            this.btnReadData.UseVisualStyleBackColor = true;
            this.btnReadData.Click += new EventHandler(this.btnReadData_Click);
            // 
            // lblFilesDataOffs
            // 
            this.lblFilesDataOffs.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.lblFilesDataOffs.AutoSize = true;
            this.lblFilesDataOffs.Location = new Point(573, 59);
            this.lblFilesDataOffs.Name = "lblFilesDataOffs";
            this.lblFilesDataOffs.Size = new Size(84, 13);
            this.lblFilesDataOffs.TabIndex = 25;
            this.lblFilesDataOffs.Text = "Files data offset:";
            // 
            // lblSegmentOffset
            // 
            this.lblSegmentOffset.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.lblSegmentOffset.AutoSize = true;
            this.lblSegmentOffset.Location = new Point(573, 16);
            this.lblSegmentOffset.Name = "lblSegmentOffset";
            this.lblSegmentOffset.Size = new Size(81, 13);
            this.lblSegmentOffset.TabIndex = 25;
            this.lblSegmentOffset.Text = "Segment offset:";
            // 
            // lblFile
            // 
            this.lblFile.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.lblFile.AutoSize = true;
            this.lblFile.Location = new Point(11, 433);
            this.lblFile.Name = "lblFile";
            this.lblFile.Size = new Size(26, 13);
            this.lblFile.TabIndex = 26;
            this.lblFile.Text = "File:";
            // 
            // txtFile
            // 
            this.txtFile.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.txtFile.Location = new Point(43, 430);
            this.txtFile.Name = "txtFile";
            this.txtFile.ReadOnly = true;
            this.txtFile.Size = new Size(417, 20);
            this.txtFile.TabIndex = 27;
            // 
            // btnUpdateSizes
            // 
            this.btnUpdateSizes.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnUpdateSizes.Enabled = false;
            this.btnUpdateSizes.Location = new Point(572, 135);
            this.btnUpdateSizes.Name = "btnUpdateSizes";
            this.btnUpdateSizes.Size = new Size(100, 23);
            this.btnUpdateSizes.TabIndex = 28;
            this.btnUpdateSizes.Text = "Update file sizes";
            this.btnUpdateSizes.UseVisualStyleBackColor = true;
            this.btnUpdateSizes.Click += new EventHandler(this.BtnUpdateSizes_Click);
            // 
            // btnWriteFileData
            // 
            this.btnWriteFileData.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnWriteFileData.Enabled = false;
            this.btnWriteFileData.Location = new Point(572, 164);
            this.btnWriteFileData.Name = "btnWriteFileData";
            this.btnWriteFileData.Size = new Size(100, 23);
            this.btnWriteFileData.TabIndex = 28;
            this.btnWriteFileData.Text = "Write file data";
            this.btnWriteFileData.UseVisualStyleBackColor = true;
            this.btnWriteFileData.Click += new EventHandler(this.BtnWriteFileData_Click);
            // 
            // btnOpenFile
            // 
            this.btnOpenFile.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOpenFile.Location = new Point(466, 428);
            this.btnOpenFile.Name = "btnOpenFile";
            this.btnOpenFile.Size = new Size(100, 23);
            this.btnOpenFile.TabIndex = 29;
            this.btnOpenFile.Text = "Open file...";
            this.btnOpenFile.UseVisualStyleBackColor = true;
            this.btnOpenFile.Click += new EventHandler(this.BtnOpenFile_Click);
            // 
            // cmbFilesDataOffs
            // 
            this.cmbFilesDataOffs.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.cmbFilesDataOffs.FormattingEnabled = true;
            this.cmbFilesDataOffs.Location = new Point(572, 75);
            this.cmbFilesDataOffs.Name = "cmbFilesDataOffs";
            this.cmbFilesDataOffs.Size = new Size(100, 21);
            this.cmbFilesDataOffs.TabIndex = 30;
            this.cmbFilesDataOffs.SelectedIndexChanged += new EventHandler(this.cmbFilesDataOffs_SelectedIndexChanged);
            this.cmbFilesDataOffs.TextChanged += new EventHandler(this.cmbFilesDataOffs_TextChanged);
            // 
            // dgrvFilessList
            // 
            this.dgrvFilessList.AllowUserToAddRows = false;
            this.dgrvFilessList.AllowUserToDeleteRows = false;
            this.dgrvFilessList.AllowUserToResizeRows = false;
            this.dgrvFilessList.AlwaysShowVerticalScrollbar = true;
            this.dgrvFilessList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.dgrvFilessList.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dgrvFilessList.BackgroundColor = Color.White;
            this.dgrvFilessList.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dgrvFilessList.EnableHeadersVisualStyles = false;
            this.dgrvFilessList.Location = new Point(12, 12);
            this.dgrvFilessList.MultiSelect = false;
            this.dgrvFilessList.Name = "dgrvFilessList";
            this.dgrvFilessList.ReadOnly = true;
            this.dgrvFilessList.RowHeadersVisible = false;
            this.dgrvFilessList.ScrollBars = ScrollBars.Vertical;
            this.dgrvFilessList.SelectionMode = DataGridViewSelectionMode.CellSelect;
            this.dgrvFilessList.Size = new Size(554, 412);
            this.dgrvFilessList.StandardTab = true;
            this.dgrvFilessList.TabIndex = 21;
            this.dgrvFilessList.VerticalScrollbarOffset = 0;
            // 
            // MkFilesChanger
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(684, 462);
            this.Controls.Add(this.cmbFilesDataOffs);
            this.Controls.Add(this.btnOpenFile);
            this.Controls.Add(this.btnWriteFileData);
            this.Controls.Add(this.btnUpdateSizes);
            this.Controls.Add(this.txtFile);
            this.Controls.Add(this.lblFile);
            this.Controls.Add(this.lblSegmentOffset);
            this.Controls.Add(this.lblFilesDataOffs);
            this.Controls.Add(this.btnReadData);
            this.Controls.Add(this.txtSegmentOffset);
            this.Controls.Add(this.dgrvFilessList);
            this.Icon = Resources.MortalKombat_refresh;
            this.MinimumSize = new Size(500, 300);
            this.Name = "MkFilesChanger";
            this.Text = "Mortal Kombat File Size Updater - Created by Galvavel";
            this.Load += new EventHandler(this.MkFilesChanger_Load);
            this.DragDrop += new DragEventHandler(this.Frm_DragDrop);
            this.DragEnter += new DragEventHandler(this.Frm_DragEnter);
            ((ISupportInitialize)(this.dgrvFilessList)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
