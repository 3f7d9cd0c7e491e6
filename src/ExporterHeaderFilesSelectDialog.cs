/*
 * Shows a dialog that lists the project's header files as checkable rows, with four output-format
 * checkboxes and a destination folder. On validation, the checked rows' Urls are exported: each
 * selected format is written into the folder. Existing targets trigger an overwrite prompt, and
 * read-only targets trigger a check-out prompt. A "to all" answer to either prompt is stored in a
 * field and reused for later targets. The chosen folder is stored in the project registry on
 * accept and restored when the dialog becomes visible. The Project and Editor come from the
 * HeaderFileExporter controller, which must be set before the dialog runs.
 */
using System;
using System.Windows.Forms;
using TELTATRO;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.FileBrowserKit;
using TELTATRO.CatapultProjectKit;

namespace TELTATRO.CatapultHeaderFileExporterKit
{
    public class ExporterHeaderFilesSelectDialog : Dialog
    {
        /// <summary>
        /// Source of Project, used to list, load and persist header files, and of Editor, used for
        /// check-outs; it must be set before OnDialogInit runs outside preview mode.
        /// </summary>
        private HeaderFileExporter mController;

        /// <summary>
        /// When non-null, only the row whose Url equals this one starts checked; when null, every
        /// row starts checked.
        /// </summary>
        private IUrl mStartUrl;

        /// <summary>
        /// None means "ask the user"; only a Yes-to-all or No-to-all answer replaces it, and
        /// ExportFiles does not reset it, so the stored answer lasts as long as this dialog
        /// instance.
        /// </summary>
        private DialogResult mOverwriteDialogResult = DialogResult.None;

        /// <summary>
        /// Same scheme as mOverwriteDialogResult, but for the read-only check-out prompt.
        /// </summary>
        private DialogResult mCheckOutDialogResult = DialogResult.None;

        private System.ComponentModel.IContainer components;
        private DataGridView mTable;
        private Button mOK;
        private Button mCancel;
        private CheckBox mH;
        private CheckBox mBAS;
        private CheckBox mPROPERTIES;
        private CheckBox mINC;
        private Label label1;
        private ComboBox mFolder;
        private Button mBrowse;

        public HeaderFileExporter Controller
        {
            get 
            { 
                return mController; 
            }
            set 
            {
                mController = value; 
            }
        }

        public IUrl StartUrl
        {
            get 
            { 
                return mStartUrl; 
            }
            set 
            { 
                mStartUrl = value; 
            }
        }

        public ExporterHeaderFilesSelectDialog()
        {
            // mOutFiles is created here so it is never null, even before the first ExportFiles
            // call replaces it.
            mOutFiles = new UrlList();

            InitializeComponent();
            HelpSystemCSHID = "Export_Header_Files_Dialog";

            // Save / Restore dialog values
            SetControlProperty(mFolder, "savevalue", true);
            // The folder combo keeps its item list as well as its current value.
            SetControlProperty(mFolder, "saveitems", true);

            SetControlProperty(mH, "savevalue", true);
            SetControlProperty(mBAS, "savevalue", true);
            SetControlProperty(mPROPERTIES, "savevalue", true);
            SetControlProperty(mINC, "savevalue", true);
        }

        public override void InitLocalizedStrings()
        {
            base.InitLocalizedStrings();

            mH.Text = LocalizedStrings.Get(9, "C / C++ (.h)");
            mBAS.Text = LocalizedStrings.Get(10, "Visual Basic (.bas)");
            mPROPERTIES.Text = LocalizedStrings.Get(11, "Java (.properties)");
            mINC.Text = LocalizedStrings.Get(12, "Delphi Pascal (.inc)");
            label1.Text = LocalizedStrings.Get(13, "Export Files To:");

            Text = LocalizedStrings.Get(15, "Export Header Files");
            mOK.Text = LocalizedStrings.Get(2, "Export");
            mCancel.Text = SharedStrings.DialogCancel;
            mBrowse.Text = LocalizedStrings.Get(14, "Browse...");
        }

        protected override bool OnControlClicked(Control c)
        {
            // Both outcomes return true, so a Browse click never reaches base.OnControlClicked; a
            // cancelled folder browser leaves mFolder unchanged.
            if (c == mBrowse)
            {
                using (FolderBrowserDialog fd = new FolderBrowserDialog())
                {
                    fd.ShowNewFolderButton = true;
                    fd.Description = LocalizedStrings.Get(1, "Select a destination folder:");
                    if (fd.ShowDialog() == DialogResult.OK)
                    {
                        mFolder.Text = fd.SelectedPath;
                        return true;
                    }
                    return true;
                }
            }

            return base.OnControlClicked(c);
        }

        protected override void OnDialogInit(EventArgs e)
        {
            base.OnDialogInit(e);

            // Only rows are cleared here; the three columns are then appended.
            mTable.Rows.Clear();

            // Setup list table visualization
            mTable.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            mTable.BackgroundColor = System.Drawing.Color.White;
            mTable.BorderStyle = BorderStyle.Fixed3D;
            mTable.AllowUserToAddRows = false;
            mTable.AllowUserToDeleteRows = false;
            mTable.AllowUserToOrderColumns = false;
            mTable.AllowUserToResizeColumns = true;
            mTable.AllowUserToResizeRows = false;
            mTable.RowHeadersVisible = false;

            // Create columns
            DataGridViewCheckBoxColumn cbcol = new DataGridViewCheckBoxColumn();
            // OnValidateInput and OnUpdateUI read the checkbox through r.Cells["Export"], so this
            // name must stay in step with those lookups.
            cbcol.Name = @"Export";
            cbcol.HeaderText = LocalizedStrings.Get(2, "Export");
            cbcol.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            cbcol.HeaderCell.Style.WrapMode = DataGridViewTriState.True;
            cbcol.ReadOnly = false;
            cbcol.MinimumWidth = DpiScaleHelper.GetScaledIntX(16);
            mTable.Columns.Add(cbcol);

            DataGridViewTextBoxColumn fcol = new DataGridViewTextBoxColumn();
            fcol.Name = @"File"; 
            fcol.HeaderText = LocalizedStrings.Get(3, "Header File");
            fcol.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;  
            fcol.ReadOnly = true;
            fcol.MinimumWidth = DpiScaleHelper.GetScaledIntX(100);
            mTable.Columns.Add(fcol);

            // Filling column
            DataGridViewTextBoxColumn col = new DataGridViewTextBoxColumn();
            // This empty, read-only column takes the remaining width, so the Export and File
            // columns keep their content-based widths.
            col.Name = @"Filler";
            col.HeaderText = "";
            col.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            col.ReadOnly = true;
            mTable.Columns.Add(col);


            // In preview mode no rows are added and mController is not touched.
            if (!PreviewMode)
            {
                foreach (Url url in mController.Project.CollectHeaderFiles())
                {
                    bool export = true;
                    // Example: with header files a and b and StartUrl equal to b, row a starts
                    // unchecked and row b checked; with StartUrl null, both start checked.
                    if (mStartUrl != null)
                    {
                        export = url.Equals(mStartUrl);
                    }
                    DataGridViewRow row = AddRow(mTable, export, url.Name);
                    // The Tag is how the validation and UI-update passes map a checked row back to
                    // its Url.
                    row.Tag = url;
                }
            }
        }

        protected override void OnDialogVisible(EventArgs e)
        {
            base.OnDialogVisible(e);

            if (!PreviewMode)
            {
                string folder = Controller.Project.GetProjectRegistry().GetAttributeString("HeaderFileExportFolder");
                // A null attribute means no folder was stored for this project, so the combo keeps
                // its current content.
                if (folder != null)
                {
                    SetControl(mFolder, folder);
                }
            }
        }

        protected override void OnAcceptInput(EventArgs e)
        {
            base.OnAcceptInput(e);

            // The value written here is the one OnDialogVisible reads back the next time the
            // dialog is shown for this project.
            Controller.Project.GetProjectRegistry().SetAttribute("HeaderFileExportFolder", mFolder.Text);
        }

        protected override void OnValidateInput(System.ComponentModel.CancelEventArgs e)
        {
            // Trimming first means both ValidatePath and the later export use the trimmed folder
            // text.
            mFolder.Text = mFolder.Text.Trim();
            if (!ValidatePath(mFolder, LocalizedStrings.Get(4, "Folder"), false))
            {
                e.Cancel = true;
                return;
            }

            UrlList l = new UrlList();
            foreach (DataGridViewRow r in mTable.Rows)
            {
                // Is Export ?
                if (Value.GetBooleanValue(r.Cells["Export"].Value, false))
                {
                    Url url = r.Tag as Url;
                    l.Add(url);
                }
            }

            // The export runs inside validation. A failure, an exception or a Cancel answer at a
            // prompt cancels validation and leaves the dialog open. Any targets already written
            // stay on disk.
            if (!Export(l))
            {
                e.Cancel = true;
                return;
            }

            // The base validation runs only after a successful export.
            base.OnValidateInput (e);
        }

        protected override void OnUpdateUI(Control c)
        {
            UrlList l = new UrlList();
            foreach (DataGridViewRow r in mTable.Rows)
            {
                // A null or non-boolean cell counts as unchecked because of the false default.
                if (Value.GetBooleanValue(r.Cells["Export"].Value, false))
                {
                    Url url = r.Tag as Url;
                    l.Add(url);
                }
            }
            // Export is enabled only while at least one row is checked; the folder is not checked
            // here.
            EnableOkButton(l.Count > 0); 
            base.OnUpdateUI(c);
        }

        public bool Export(UrlList urls)
        {
            try
            {
                // Any exception from loading or writing is recorded in ExecContext.LastException
                // and reported, and the method returns false instead of propagating it.
                return ExportFiles(urls);
            }
            catch (Exception ex)
            {
                ExecContext.LastException = ex;
                UA.ReportLastException(LocalizedStrings.Get(5, "Failed to export header files"), ExecContext);
                return false;
            }
        }

        /// <summary>
        /// Holds the targets actually written by the latest ExportFiles call; skipped targets are
        /// not added.
        /// </summary>
        private UrlList mOutFiles;

        public bool ExportFiles(UrlList urls)
        {
            // The folder text must already have passed ValidatePath in OnValidateInput before this
            // runs.
            Url folder = new Url(mFolder.Text);

            // Reset on each call, so the count shown at the end covers only this run.
            mOutFiles = new UrlList();
            foreach (Url url in urls)
            {
                // If the loaded file is not a CatapultHeaderFile, the cast throws, and Export
                // catches the exception.
                CatapultHeaderFile file = (CatapultHeaderFile)Controller.Project.LoadFile(url, false);

                // All four target Urls are built for every file, but only the checked formats are
                // written.
                IUrl outH = folder.AddFile(url.GetFileName(), "h");
                IUrl outBAS = folder.AddFile(url.GetFileName(), "bas");
                IUrl outINC = folder.AddFile(url.GetFileName(), "inc");
                IUrl outPROPERTIES = folder.AddFile(url.GetFileName(), "properties");

                // Formats are written in the order bas, h, inc, properties, which differs from the
                // checkbox layout. The first false return stops the loop, so later formats and
                // later files are not processed.
                if (mBAS.Checked && !SaveFile(file, outBAS))
                {
                    return false;
                }
                if (mH.Checked && !SaveFile(file, outH))
                {
                    return false;
                }
                if (mINC.Checked && !SaveFile(file, outINC))
                {
                    return false;
                }
                if (mPROPERTIES.Checked && !SaveFile(file, outPROPERTIES))
                {
                    return false;
                }
            }

            // Ask to reveal exported files
            UA.Format(LocalizedStrings.Get(6, "{0} header files exported. Do you want to open the folder?"), mOutFiles.Count);
            if (UA.ConfirmYesNo())
            {
                UA.TrySendFile("default", folder);
            }

            return true;
        }

        protected bool SaveFile(CatapultHeaderFile file, IUrl target)
        {
            // The file is written only when both the overwrite and the check-out answers are Yes.
            DialogResult rc = ConfirmOverwrite(target);
            if (rc == DialogResult.Cancel)
            {
                return false;
            }
            DialogResult checkOut = ConfirmCheckOut(target);
            if (checkOut == DialogResult.Cancel)
            {
                return false;
            }
            // A file that does not exist gets Yes from both confirmations, so it is always
            // written.
            if (rc == DialogResult.Yes && checkOut == DialogResult.Yes)
            {
                file.ExportTo(target);
                mOutFiles.Add(target.ToUrl());
                return true;
            }
            // A No to either skips this target but continues with the others.
            return true;
        }

        protected DialogResult ConfirmOverwrite(IUrl url)
        {
            // A target that does not exist is written without a prompt and without touching the
            // stored answer.
            if (!url.DoesFileExist())
            {
                return DialogResult.Yes;
            }
            else if (mOverwriteDialogResult != DialogResult.None)
            {
                // A stored Yes-to-all or No-to-all answer is reused without showing the prompt
                // again.
                return mOverwriteDialogResult;
            }
            else
            {
                using (PasteConfirmDialog dlg = new PasteConfirmDialog())
                {
                    string message = string.Format(LocalizedStrings.Get(7, "{0} exist.\nDo you want to overwrite it?"), url.ToUIString());
                    dlg.SetMultilineText(dlg.TextBox, message);
                    dlg.Run(this);
                    // Plain Yes and No apply to this target only; only the "to all" answers are
                    // stored in mOverwriteDialogResult.
                    if (dlg.DialogAllResult == DialogAllResult.Cancel)
                    {
                        return DialogResult.Cancel;
                    }
                    else if (dlg.DialogAllResult == DialogAllResult.No)
                    {
                        return DialogResult.No;
                    }
                    else if (dlg.DialogAllResult == DialogAllResult.Yes)
                    {
                        return DialogResult.Yes;
                    }
                    else if (dlg.DialogAllResult == DialogAllResult.NoToAll)
                    {
                        mOverwriteDialogResult = DialogResult.No;
                        return mOverwriteDialogResult;
                    }
                    else if (dlg.DialogAllResult == DialogAllResult.YesToAll)
                    {
                        mOverwriteDialogResult = DialogResult.Yes;
                        return mOverwriteDialogResult;
                    }
                }
            }
            // An answer that matches none of the cases above is treated as Yes.
            return DialogResult.Yes;
        }

        protected DialogResult ConfirmCheckOut(IUrl url)
        {
            if (!url.DoesFileExist())
            {
                return DialogResult.Yes;
            }
            else if (!FileSystem.Shared.IsReadOnly(url))
            {
                return DialogResult.Yes;
            }
            else if (mCheckOutDialogResult != DialogResult.None)
            {
                // When the stored answer is Yes, TryCheckOut is not called again, so the read-only
                // flag is cleared directly to let the export write the file.
                if(mCheckOutDialogResult == DialogResult.Yes)
                {
                     FileSystem.Shared.SetReadOnly(url, false);
                }
               
                return mCheckOutDialogResult;
            }
            else
            {
                // The check-out request goes through the controller's Editor, as a one-item list
                // with the Edit action. Only the "to all" answers are stored in
                // mCheckOutDialogResult.
                DialogAllResult rv = Controller.Editor.TryCheckOut(url.ToUrlList(), CheckOutAction.Edit);
                if (rv == DialogAllResult.Cancel)
                {
                    return DialogResult.Cancel;
                }
                else if (rv == DialogAllResult.No)
                {
                    return DialogResult.No;
                }
                else if (rv == DialogAllResult.Yes)
                {
                    return DialogResult.Yes;
                }
                else if (rv == DialogAllResult.NoToAll)
                {
                    mCheckOutDialogResult = DialogResult.No;
                    return mCheckOutDialogResult;
                }
                else if (rv == DialogAllResult.YesToAll)
                {
                    mCheckOutDialogResult = DialogResult.Yes;
                    return mCheckOutDialogResult;
                }
            }
            // As with ConfirmOverwrite, any unmatched answer is treated as Yes.
            return DialogResult.Yes;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the designer layout. All four format checkboxes start checked, mOK closes with
        /// DialogResult.OK as the AcceptButton, and mTable is created as a DataGridViewEx.
        /// </summary>
        private void InitializeComponent()
        {
            mTable = new DataGridViewEx();
            mOK = new Button();
            mCancel = new Button();
            mH = new CheckBox();
            mBAS = new CheckBox();
            mPROPERTIES = new CheckBox();
            mINC = new CheckBox();
            label1 = new Label();
            mFolder = new ComboBox();
            mBrowse = new Button();
            ((System.ComponentModel.ISupportInitialize)(mTable)).BeginInit();
            SuspendLayout();
            // 
            // mTable
            // 
            mTable.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            mTable.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            mTable.Location = new System.Drawing.Point(175, 12);
            mTable.Name = "mTable";
            mTable.Size = new System.Drawing.Size(305, 177);
            mTable.TabIndex = 4;
            // 
            // mOK
            // 
            mOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            mOK.DialogResult = DialogResult.OK;
            mOK.Location = new System.Drawing.Point(327, 253);
            mOK.Name = "mOK";
            mOK.Size = new System.Drawing.Size(75, 23);
            mOK.TabIndex = 8;
            mOK.Text = "Export";
            mOK.UseVisualStyleBackColor = true;
            // 
            // mCancel
            // 
            mCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            mCancel.DialogResult = DialogResult.Cancel;
            mCancel.Location = new System.Drawing.Point(408, 253);
            mCancel.Name = "mCancel";
            mCancel.Size = new System.Drawing.Size(75, 23);
            mCancel.TabIndex = 9;
            mCancel.Text = "Cancel";
            mCancel.UseVisualStyleBackColor = true;
            // 
            // mH
            // 
            mH.AutoSize = true;
            mH.Checked = true;
            mH.CheckState = CheckState.Checked;
            mH.Location = new System.Drawing.Point(13, 13);
            mH.Name = "mH";
            mH.Size = new System.Drawing.Size(81, 17);
            mH.TabIndex = 0;
            mH.Text = "C / C++ (.h)";
            mH.UseVisualStyleBackColor = true;
            // 
            // mBAS
            // 
            mBAS.AutoSize = true;
            mBAS.Checked = true;
            mBAS.CheckState = CheckState.Checked;
            mBAS.Location = new System.Drawing.Point(12, 36);
            mBAS.Name = "mBAS";
            mBAS.Size = new System.Drawing.Size(112, 17);
            mBAS.TabIndex = 1;
            mBAS.Text = "Visual Basic (.bas)";
            mBAS.UseVisualStyleBackColor = true;
            // 
            // mPROPERTIES
            // 
            mPROPERTIES.AutoSize = true;
            mPROPERTIES.Checked = true;
            mPROPERTIES.CheckState = CheckState.Checked;
            mPROPERTIES.Location = new System.Drawing.Point(12, 59);
            mPROPERTIES.Name = "mPROPERTIES";
            mPROPERTIES.Size = new System.Drawing.Size(107, 17);
            mPROPERTIES.TabIndex = 2;
            mPROPERTIES.Text = "Java (.properties)";
            mPROPERTIES.UseVisualStyleBackColor = true;
            // 
            // mINC
            // 
            mINC.AutoSize = true;
            mINC.Checked = true;
            mINC.CheckState = CheckState.Checked;
            mINC.Location = new System.Drawing.Point(12, 82);
            mINC.Name = "mINC";
            mINC.Size = new System.Drawing.Size(117, 17);
            mINC.TabIndex = 3;
            mINC.Text = "Delphi Pascal (.inc)";
            mINC.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            label1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(13, 213);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(80, 13);
            label1.TabIndex = 5;
            label1.Text = "Export Files To:";
            // 
            // mFolder
            // 
            mFolder.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            mFolder.FormattingEnabled = true;
            mFolder.Location = new System.Drawing.Point(175, 210);
            mFolder.Name = "mFolder";
            mFolder.Size = new System.Drawing.Size(227, 21);
            mFolder.TabIndex = 6;
            // 
            // mBrowse
            // 
            mBrowse.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            mBrowse.Location = new System.Drawing.Point(408, 210);
            mBrowse.Name = "mBrowse";
            mBrowse.Size = new System.Drawing.Size(72, 21);
            mBrowse.TabIndex = 7;
            mBrowse.Text = "Browse...";
            mBrowse.UseVisualStyleBackColor = true;
            // 
            // ExporterHeaderFilesSelectDialog
            // 
            AcceptButton = mOK;
            CancelButton = mCancel;
            MinimumSize = new System.Drawing.Size(359, 233);
            ClientSize = new System.Drawing.Size(495, 288);
            Controls.Add(mBrowse);
            Controls.Add(mFolder);
            Controls.Add(label1);
            Controls.Add(mINC);
            Controls.Add(mPROPERTIES);
            Controls.Add(mBAS);
            Controls.Add(mH);
            Controls.Add(mCancel);
            Controls.Add(mOK);
            Controls.Add(mTable);
            Name = "ExporterHeaderFilesSelectDialog";
            Text = "Export Header Files";
            ((System.ComponentModel.ISupportInitialize)(mTable)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
