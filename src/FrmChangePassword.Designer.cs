namespace BelteLor
{
    partial class FrmChangePassword
    {
        private System.ComponentModel.IContainer components = null;
        private Label lblUsername;
        private Label lblUsernameValue;
        private Label lblCurrentPassword;
        private TextBox txbCurrentPassword;
        private Label lblNewPassword;
        private TextBox txbNewPassword;
        private Label lblConfirmPassword;
        private TextBox txbConfirmPassword;
        private Button BtnOk;
        private Button BtnCancel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            lblUsername = new Label();
            lblUsernameValue = new Label();
            lblCurrentPassword = new Label();
            txbCurrentPassword = new TextBox();
            lblNewPassword = new Label();
            txbNewPassword = new TextBox();
            lblConfirmPassword = new Label();
            txbConfirmPassword = new TextBox();
            BtnOk = new Button();
            BtnCancel = new Button();
            SuspendLayout();
            // 
            // lblUsername
            // 
            lblUsername.AutoSize = true;
            lblUsername.Location = new Point(12, 18);
            lblUsername.Name = "lblUsername";
            lblUsername.Text = "Usuario:";
            // 
            // lblUsernameValue
            // 
            lblUsernameValue.Location = new Point(130, 15);
            lblUsernameValue.Name = "lblUsernameValue";
            lblUsernameValue.Size = new Size(200, 23);
            // 
            // lblCurrentPassword
            // 
            lblCurrentPassword.AutoSize = true;
            lblCurrentPassword.Location = new Point(12, 48);
            lblCurrentPassword.Name = "lblCurrentPassword";
            lblCurrentPassword.Text = "Contraseña actual:";
            // 
            // txbCurrentPassword
            // 
            txbCurrentPassword.Location = new Point(130, 45);
            txbCurrentPassword.Name = "txbCurrentPassword";
            txbCurrentPassword.Size = new Size(200, 23);
            txbCurrentPassword.UseSystemPasswordChar = true;
            txbCurrentPassword.TabIndex = 1;
            // 
            // lblNewPassword
            // 
            lblNewPassword.AutoSize = true;
            lblNewPassword.Location = new Point(12, 78);
            lblNewPassword.Name = "lblNewPassword";
            lblNewPassword.Text = "Nueva contraseña:";
            // 
            // txbNewPassword
            // 
            txbNewPassword.Location = new Point(130, 75);
            txbNewPassword.Name = "txbNewPassword";
            txbNewPassword.Size = new Size(200, 23);
            txbNewPassword.UseSystemPasswordChar = true;
            txbNewPassword.TabIndex = 2;
            // 
            // lblConfirmPassword
            // 
            lblConfirmPassword.AutoSize = true;
            lblConfirmPassword.Location = new Point(12, 108);
            lblConfirmPassword.Name = "lblConfirmPassword";
            lblConfirmPassword.Text = "Confirmar:";
            // 
            // txbConfirmPassword
            // 
            txbConfirmPassword.Location = new Point(130, 105);
            txbConfirmPassword.Name = "txbConfirmPassword";
            txbConfirmPassword.Size = new Size(200, 23);
            txbConfirmPassword.UseSystemPasswordChar = true;
            txbConfirmPassword.TabIndex = 3;
            // 
            // BtnOk
            // 
            BtnOk.Location = new Point(174, 138);
            BtnOk.Name = "BtnOk";
            BtnOk.Size = new Size(75, 26);
            BtnOk.TabIndex = 4;
            BtnOk.Text = "Aceptar";
            BtnOk.UseVisualStyleBackColor = true;
            BtnOk.Click += BtnOk_Click;
            // 
            // BtnCancel
            // 
            BtnCancel.Location = new Point(255, 138);
            BtnCancel.Name = "BtnCancel";
            BtnCancel.Size = new Size(75, 26);
            BtnCancel.TabIndex = 5;
            BtnCancel.Text = "Cancelar";
            BtnCancel.UseVisualStyleBackColor = true;
            BtnCancel.Click += BtnCancel_Click;
            // 
            // FrmChangePassword
            // 
            AcceptButton = BtnOk;
            CancelButton = BtnCancel;
            ClientSize = new Size(344, 176);
            Controls.Add(lblUsername);
            Controls.Add(lblUsernameValue);
            Controls.Add(lblCurrentPassword);
            Controls.Add(txbCurrentPassword);
            Controls.Add(lblNewPassword);
            Controls.Add(txbNewPassword);
            Controls.Add(lblConfirmPassword);
            Controls.Add(txbConfirmPassword);
            Controls.Add(BtnOk);
            Controls.Add(BtnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FrmChangePassword";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Cambio Contraseña";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
