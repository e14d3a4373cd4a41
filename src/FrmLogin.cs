/*
 * Collects a username and password in a top-most modal form and hands them back through the public
 * ReturnUsername and ReturnPassword fields, with DialogResult OK on entry and Cancel otherwise.
 * Button clicks and key presses all lead into EnterKey or CancelKey. In the username box, Enter
 * and Down move focus to the password. In the password box, Up moves back, Down moves to the
 * Entrar button, and Escape cancels from either box. The username passed in prefills its box, and
 * Shown then moves focus to the password. Config opens a connection dialog and restarts the
 * application when that dialog returns OK.
 */
using BelteLor.Classes;

namespace BelteLor
{
    public partial class FrmLogin : Form
    {
        public string ReturnUsername;
        public string ReturnPassword;
        public bool ReturnBool;
        public bool devMode;
        readonly VarGlobalsService _varGlobals;

        public FrmLogin(string returnUsername, string returnPassword, VarGlobalsService varGlobals)
        {
            ReturnUsername = returnUsername;
            ReturnPassword = returnPassword;
            _varGlobals = varGlobals;
            InitializeComponent();
        }

        private void FrmLogin_Load(object sender, EventArgs e)
        {
            TopMost = true;
            TxbUsername.Text = ReturnUsername;
            // The debug button ends up visible only when the shared VarGlobalsService reports dev
            // mode.
            btnDebug.Visible = false;
            btnDebug.Visible = _varGlobals.GlobalDevMode;
        }

        private void BtnEnter_Click(object sender, EventArgs e)
        {
            EnterKey();
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            CancelKey();
        }

        private void FrmLogin_Shown(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(TxbUsername.Text))
            {
                TxbPassword.Focus();
            }
        }

        private void TxbUsername_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Enter:
                    TxbPassword.Focus();
                    break;
                case Keys.Escape:
                    CancelKey();
                    break;
                case Keys.Down:
                    TxbPassword.Focus();
                    break;
            }
        }

        private void TxbPassword_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Enter:
                    EnterKey();
                    break;
                case Keys.Escape:
                    CancelKey();
                    break;
                case Keys.Up:
                    TxbUsername.Focus();
                    break;
                case Keys.Down:
                    BtnEnter.Focus();
                    break;
            }
        }

        /// <summary>
        /// The text is copied without checks, so empty fields still close the form with OK.
        /// </summary>
        private void EnterKey()
        {
            ReturnUsername = TxbUsername.Text;
            ReturnPassword = TxbPassword.Text;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void CancelKey()
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }  

        /// <summary>
        /// Fills both boxes with fixed values and submits through the Enter button, which reaches
        /// EnterKey.
        /// </summary>
        private void btnDebug_Click(object sender, EventArgs e)
        {
            TxbUsername.Text = "adminuser";
            TxbPassword.Text = "<ADMIN_PASSWORD>";
            BtnEnter.PerformClick();
        }

        private void BtnConfig_Click(object sender, EventArgs e)
        {
            using FrmConnection frmConnection = new FrmConnection();
            if (frmConnection.ShowDialog() == DialogResult.OK)
            {
                // Cerrar la app y reiniciar
                System.Windows.Forms.Application.Restart();
                // Exit follows Restart so the current process ends at once after the new instance
                // is started.
                Environment.Exit(0);
            }
        }
    }
}
