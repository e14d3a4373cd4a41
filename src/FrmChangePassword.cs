/*
 * Modal dialog that collects the current and the new password for the user named at the top. OK
 * succeeds only when both are non-blank and the confirmation equals the new password exactly; it
 * then copies both into the public fields and closes with DialogResult.OK, so callers read
 * ReturnCurrentPassword and ReturnNewPassword only after that result.
 */
namespace BelteLor
{
    /// <summary>
    /// Pide la contraseña actual y la nueva (dos veces) del usuario.
    /// </summary>
    public partial class FrmChangePassword : Form
    {
        /// <summary>
        /// Stay empty unless OK succeeds.
        /// </summary>
        public string ReturnCurrentPassword = string.Empty;
        public string ReturnNewPassword = string.Empty;

        public FrmChangePassword(string? username)
        {
            InitializeComponent();
            lblUsernameValue.Text = username ?? string.Empty;
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            // Whitespace-only input counts as blank, but accepted passwords are kept untrimmed.
            if (string.IsNullOrWhiteSpace(txbCurrentPassword.Text) || string.IsNullOrWhiteSpace(txbNewPassword.Text))
            {
                MessageBox.Show("Captura la contraseña actual y la nueva.", "Cambio Contraseña", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // String != is ordinal and case-sensitive; the confirmation needs no blank check of
            // its own, since it must equal the non-blank new password.
            if (txbNewPassword.Text != txbConfirmPassword.Text)
            {
                MessageBox.Show("La confirmación no coincide con la nueva contraseña.", "Cambio Contraseña", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            ReturnCurrentPassword = txbCurrentPassword.Text;
            ReturnNewPassword = txbNewPassword.Text;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
