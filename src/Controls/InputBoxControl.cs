#region Usings
using System.Windows.Forms;
#endregion

namespace WindowsPhoneToolbox.Controls
{
    /// <summary>
    /// InputBoxControl
    /// </summary>
    public static class InputBoxControl
    {
        /// <summary>
        /// Creates a form with an input box embedded into it.
        /// </summary>
        /// <param name="title">The title of the form.</param>
        /// <param name="promptText">The text to display before the input box on the form.</param>
        /// <param name="value">A reference to the text entered within the input box.</param>
        /// <returns></returns>
        public static DialogResult InputBox(string title, string promptText, ref string value)
        {
            // Builds a modal prompt in code each time it is called; the caller's value is shown
            // first and always overwritten with the box text, even when the user cancels, so
            // callers must check the returned result.
            Form form = new Form();
            Label label = new Label();
            TextBox textBox = new TextBox();
            Button buttonOk = new Button();
            Button buttonCancel = new Button();

            form.Text = title;
            label.Text = promptText;
            textBox.Text = value;
            buttonOk.Text = Resources.OK;
            buttonCancel.Text = Resources.Cancel;

            // Giving each button a DialogResult makes a click close the modal form and return that
            // result from ShowDialog.
            buttonOk.DialogResult = DialogResult.OK;
            buttonCancel.DialogResult = DialogResult.Cancel;

            label.SetBounds(9, 20, 372, 13);
            textBox.SetBounds(12, 36, 372, 20);
            buttonOk.SetBounds(228, 72, 75, 23);
            buttonCancel.SetBounds(309, 72, 75, 23);

            label.AutoSize = true;
            // Anchoring right as well lets the box stretch when the width changes.
            textBox.Anchor = textBox.Anchor | AnchorStyles.Right;
            buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            form.ClientSize = new System.Drawing.Size(396, 107);
            form.Controls.AddRange(new Control[] { label, textBox, buttonOk, buttonCancel });
            // Width is set after the label is added and auto-sized, so a long prompt widens the
            // form; it never drops below 300, e.g. a label ending at 500 gives a 510-wide form.
            form.ClientSize = new System.Drawing.Size(System.Math.Max(300, label.Right + 10), form.ClientSize.Height);
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            // Enter acts as OK and Escape as Cancel.
            form.AcceptButton = buttonOk;
            form.CancelButton = buttonCancel;

            DialogResult dialogResult = form.ShowDialog();
            // Read after the dialog closes, whatever button closed it. A form shown with
            // ShowDialog is not disposed when it closes, so it is disposed here.
            value = textBox.Text;
            form.Dispose();

            return dialogResult;
        }
    }
}
