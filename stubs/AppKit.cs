// Stand-in for the host program's framework (TELTATRO.AppKit): command routing, the dialog
// base with its saved values and prompts, and small UI helpers, as the kit calls them. The host
// itself is not part of this repository.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TELTATRO.CoreKit;
using TELTATRO.CatapultMdiEditorApi;

namespace TELTATRO.AppKit
{
    /// <summary>
    /// The answers of a Yes / Yes to All / No / No to All / Cancel prompt.
    /// </summary>
    public enum DialogAllResult
    {
        Yes,
        YesToAll,
        No,
        NoToAll,
        Cancel
    }

    /// <summary>
    /// What a dialog's last failed operation left behind.
    /// </summary>
    public class ExecContext
    {
        private Exception mLastException;

        public Exception LastException
        {
            get
            {
                return mLastException;
            }
            set
            {
                mLastException = value;
            }
        }
    }

    /// <summary>
    /// A command on its way to the responders: in an update pass they set Enabled, else they run
    /// it.
    /// </summary>
    public class CommandContext
    {
        private object mCommand;

        private object mArgument;

        private bool mInUpdate;

        private bool mEnabled;

        public CommandContext(object command, bool inUpdate)
        {
            mCommand = command;
            mInUpdate = inUpdate;
        }

        public object Command
        {
            get
            {
                return mCommand;
            }
        }

        public object Argument
        {
            get
            {
                return mArgument;
            }
            set
            {
                mArgument = value;
            }
        }

        public bool InUpdate
        {
            get
            {
                return mInUpdate;
            }
            set
            {
                mInUpdate = value;
            }
        }

        public bool Enabled
        {
            get
            {
                return mEnabled;
            }
            set
            {
                mEnabled = value;
            }
        }
    }

    /// <summary>
    /// A responder that the host routes commands to, made for the control it serves.
    /// </summary>
    public class ResponderController
    {
        public ResponderController(Control responder)
        {
        }
    }

    /// <summary>
    /// Finds where a command goes: the focused control and the editor that holds it.
    /// </summary>
    public static class CommandRouter
    {
        /// <summary>
        /// The control with the keyboard focus in the open forms, or null.
        /// </summary>
        public static Control FindResponder()
        {
            foreach (Form form in Application.OpenForms)
            {
                Control c = form;
                while (c != null && c.ContainsFocus && !c.Focused)
                {
                    Control inner = null;
                    foreach (Control child in c.Controls)
                    {
                        if (child.ContainsFocus)
                        {
                            inner = child;
                        }
                    }
                    c = inner;
                }
                if (c != null && c.Focused)
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// The nearest editor at or above the responder, or null.
        /// </summary>
        public static Editor FindEditor(Control responder)
        {
            while (responder != null && !(responder is Editor))
            {
                responder = responder.Parent;
            }
            return responder as Editor;
        }
    }

    /// <summary>
    /// Strings that all kits share.
    /// </summary>
    public static class SharedStrings
    {
        public static string DialogCancel
        {
            get
            {
                return StringManager.Get(typeof(SharedStrings), 1, "Cancel");
            }
        }
    }

    /// <summary>
    /// Scales layout sizes to the screen's resolution.
    /// </summary>
    public static class DpiScaleHelper
    {
        public static int GetScaledIntX(int x)
        {
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                return (int)(x * g.DpiX / 96);
            }
        }
    }

    /// <summary>
    /// A grid that commits a check box as soon as a click or key has changed it, so that its row
    /// counts as checked before the cell is left.
    /// </summary>
    public class DataGridViewEx : DataGridView
    {
        protected override void OnCellMouseUp(DataGridViewCellMouseEventArgs e)
        {
            base.OnCellMouseUp(e);
            CommitCheckBox();
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            CommitCheckBox();
        }

        private void CommitCheckBox()
        {
            if (CurrentCell is DataGridViewCheckBoxCell)
            {
                CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }
    }

    /// <summary>
    /// A dialog's user alerts: message boxes owned by the dialog, and opening files.
    /// </summary>
    public class UserAlerts
    {
        private Form mOwner;

        private string mMessage;

        public UserAlerts(Form owner)
        {
            mOwner = owner;
        }

        /// <summary>
        /// Keeps the formatted message for the next prompt.
        /// </summary>
        public void Format(string format, params object[] args)
        {
            mMessage = string.Format(format, args);
        }

        public bool ConfirmYesNo()
        {
            return MessageBox.Show(mOwner, mMessage, mOwner.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        public void ReportLastException(string text, ExecContext context)
        {
            MessageBox.Show(mOwner, text + "\n" + context.LastException.Message, mOwner.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Opens the file or folder with the system's handler; false where that fails.
        /// </summary>
        public bool TrySendFile(string verb, IUrl url)
        {
            try
            {
                Process.Start(url.ToUIString());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// The host's dialog base: localized strings, init and update hooks, input validation on OK,
    /// and control values saved on accept and restored when a dialog of the same name opens again
    /// in this process.
    /// </summary>
    public class Dialog : Form
    {
        private static Dictionary<string, object> mSavedValues = new Dictionary<string, object>();

        private List<KeyValuePair<Control, string>> mSavedProperties = new List<KeyValuePair<Control, string>>();

        private string mHelpSystemCSHID;

        private ExecContext mExecContext = new ExecContext();

        private UserAlerts mUA;

        public Dialog()
        {
            mUA = new UserAlerts(this);
            StartPosition = FormStartPosition.CenterScreen;
        }

        public string HelpSystemCSHID
        {
            get
            {
                return mHelpSystemCSHID;
            }
            set
            {
                mHelpSystemCSHID = value;
            }
        }

        /// <summary>
        /// The stand-in host never shows a dialog as a preview.
        /// </summary>
        public bool PreviewMode
        {
            get
            {
                return false;
            }
        }

        public ExecContext ExecContext
        {
            get
            {
                return mExecContext;
            }
        }

        public UserAlerts UA
        {
            get
            {
                return mUA;
            }
        }

        public DialogResult Run(IWin32Window owner)
        {
            return ShowDialog(owner);
        }

        public virtual void InitLocalizedStrings()
        {
        }

        protected virtual void OnDialogInit(EventArgs e)
        {
        }

        protected virtual void OnDialogVisible(EventArgs e)
        {
        }

        protected virtual bool OnControlClicked(Control c)
        {
            return false;
        }

        protected virtual void OnUpdateUI(Control c)
        {
        }

        protected virtual void OnValidateInput(CancelEventArgs e)
        {
        }

        /// <summary>
        /// Saves the values of the controls marked with SetControlProperty.
        /// </summary>
        protected virtual void OnAcceptInput(EventArgs e)
        {
            foreach (KeyValuePair<Control, string> p in mSavedProperties)
            {
                if (p.Value == "saveitems")
                {
                    List<object> items = new List<object>();
                    items.Add(p.Key.Text);
                    foreach (object item in ((ComboBox)p.Key).Items)
                    {
                        if (!items.Contains(item))
                        {
                            items.Add(item);
                        }
                    }
                    mSavedValues[SavedKey(p)] = items.ToArray();
                }
                else
                {
                    CheckBox box = p.Key as CheckBox;
                    mSavedValues[SavedKey(p)] = box != null ? (object)box.Checked : p.Key.Text;
                }
            }
        }

        /// <summary>
        /// "savevalue" keeps a control's value (Checked, else Text), "saveitems" a combo box's
        /// items.
        /// </summary>
        public void SetControlProperty(Control c, string property, bool on)
        {
            if (on)
            {
                mSavedProperties.Add(new KeyValuePair<Control, string>(c, property));
            }
        }

        public void SetControl(Control c, object value)
        {
            CheckBox box = c as CheckBox;
            if (box != null)
            {
                box.Checked = (bool)value;
            }
            else
            {
                c.Text = (string)value;
            }
        }

        public void EnableOkButton(bool enable)
        {
            ((Control)AcceptButton).Enabled = enable;
        }

        public DataGridViewRow AddRow(DataGridView table, params object[] cells)
        {
            return table.Rows[table.Rows.Add(cells)];
        }

        public void SetMultilineText(TextBox box, string text)
        {
            box.Multiline = true;
            box.Lines = text.Split('\n');
        }

        /// <summary>
        /// False, after an error message naming the field and with the focus on the control, when
        /// its text is empty or no valid path, or with mustExist no existing folder.
        /// </summary>
        public bool ValidatePath(Control c, string fieldName, bool mustExist)
        {
            string path = c.Text;
            if (path.Length > 0 && path.IndexOfAny(Path.GetInvalidPathChars()) < 0 && (!mustExist || Directory.Exists(path)))
            {
                return true;
            }
            MessageBox.Show(this, string.Format("{0}: please enter a valid path.", fieldName), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            c.Focus();
            return false;
        }

        protected override void OnLoad(EventArgs e)
        {
            InitLocalizedStrings();
            OnDialogInit(e);
            foreach (KeyValuePair<Control, string> p in mSavedProperties)
            {
                object value;
                if (mSavedValues.TryGetValue(SavedKey(p), out value))
                {
                    if (p.Value == "saveitems")
                    {
                        ((ComboBox)p.Key).Items.AddRange((object[])value);
                    }
                    else
                    {
                        SetControl(p.Key, value);
                    }
                }
            }
            HookButtons(this);
            base.OnLoad(e);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Application.Idle += OnIdle;
            OnDialogVisible(e);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                CancelEventArgs validate = new CancelEventArgs();
                OnValidateInput(validate);
                if (validate.Cancel)
                {
                    e.Cancel = true;
                    DialogResult = DialogResult.None;
                    return;
                }
                OnAcceptInput(e);
            }
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Application.Idle -= OnIdle;
            base.OnFormClosed(e);
        }

        private void OnIdle(object sender, EventArgs e)
        {
            OnUpdateUI(ActiveControl);
        }

        private void HookButtons(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                if (c is Button)
                {
                    c.Click += delegate { OnControlClicked(c); };
                }
                HookButtons(c);
            }
        }

        private string SavedKey(KeyValuePair<Control, string> p)
        {
            return Name + "/" + p.Key.Name + "/" + p.Value;
        }
    }

    /// <summary>
    /// The host's Yes / Yes to All / No / No to All / Cancel prompt; closed otherwise it answers
    /// Cancel.
    /// </summary>
    public class PasteConfirmDialog : Dialog
    {
        private TextBox mTextBox = new TextBox();

        private DialogAllResult mDialogAllResult = DialogAllResult.Cancel;

        public PasteConfirmDialog()
        {
            Text = "Confirm";
            ClientSize = new Size(480, 130);
            mTextBox.ReadOnly = true;
            mTextBox.Dock = DockStyle.Fill;
            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 35;
            AddButton(buttons, "Yes", DialogAllResult.Yes);
            AddButton(buttons, "Yes to All", DialogAllResult.YesToAll);
            AddButton(buttons, "No", DialogAllResult.No);
            AddButton(buttons, "No to All", DialogAllResult.NoToAll);
            CancelButton = AddButton(buttons, SharedStrings.DialogCancel, DialogAllResult.Cancel);
            Controls.Add(mTextBox);
            Controls.Add(buttons);
        }

        public TextBox TextBox
        {
            get
            {
                return mTextBox;
            }
        }

        public DialogAllResult DialogAllResult
        {
            get
            {
                return mDialogAllResult;
            }
        }

        protected override bool OnControlClicked(Control c)
        {
            mDialogAllResult = (DialogAllResult)c.Tag;
            return true;
        }

        private Button AddButton(FlowLayoutPanel panel, string text, DialogAllResult answer)
        {
            Button button = new Button();
            button.Text = text;
            button.Tag = answer;
            button.DialogResult = answer == DialogAllResult.Cancel ? DialogResult.Cancel : DialogResult.Yes;
            panel.Controls.Add(button);
            return button;
        }
    }
}
