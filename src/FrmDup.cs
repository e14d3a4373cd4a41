/*
 * Shows a modal prompt that asks whether to duplicate the named menu and collects a name for the
 * copy. The caller reads NewName after the dialog closes, and btnOk's DialogResult of OK marks
 * acceptance. Pressing Enter in the text box goes through the same OK click.
 */
using System.ComponentModel;

namespace BelteLor
{
    public partial class FrmDup : Form
    {
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string NewName { get; private set; } = string.Empty;
        /// <summary>
        /// Sets the result only when accepted; Cancel or closing leaves NewName empty.
        /// </summary>
        public FrmDup(string menuOriginal)
        {
            InitializeComponent();
            label1.Text = "Deseas duplicar este menu? " + Environment.NewLine + menuOriginal;
            txbNewName.Focus();
        }
        private void btnOk_Click(object sender, EventArgs e)
        {
            // Trimming means an all-space entry gives an empty NewName even though the result is
            // OK.
            NewName = txbNewName.Text.Trim();
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void txbNewName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter) return;
            // Suppressing the key press keeps the text box from handling the Enter itself.
            e.SuppressKeyPress = true;
            btnOk.PerformClick();
        }
    }
}
