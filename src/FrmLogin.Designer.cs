namespace BelteLor
{
    partial class FrmLogin
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox TxbUsername;
        private System.Windows.Forms.TextBox TxbPassword;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button BtnEnter;
        private System.Windows.Forms.Button BtnCancel;
        private System.Windows.Forms.Button BtnConfig;
        private System.Windows.Forms.Button btnDebug;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            TxbUsername = new TextBox();
            TxbPassword = new TextBox();
            label1 = new Label();
            label2 = new Label();
            BtnEnter = new Button();
            BtnCancel = new Button();
            btnDebug = new Button();
            BtnConfig = new Button();
            SuspendLayout();
            // 
            // TxbUsername
            // 
            TxbUsername.Location = new Point(98, 9);
            TxbUsername.Name = "TxbUsername";
            TxbUsername.Size = new Size(225, 22);
            TxbUsername.TabIndex = 0;
            TxbUsername.KeyDown += TxbUsername_KeyDown;
            // 
            // TxbPassword
            // 
            TxbPassword.Location = new Point(98, 45);
            TxbPassword.Name = "TxbPassword";
            TxbPassword.Size = new Size(225, 22);
            TxbPassword.TabIndex = 1;
            TxbPassword.UseSystemPasswordChar = true;
            TxbPassword.KeyDown += TxbPassword_KeyDown;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(32, 12);
            label1.Name = "label1";
            label1.Size = new Size(63, 14);
            label1.TabIndex = 2;
            label1.Text = "Usuario:";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(12, 48);
            label2.Name = "label2";
            label2.Size = new Size(84, 14);
            label2.TabIndex = 3;
            label2.Text = "Contraseña:";
            // 
            // BtnEnter
            // 
            BtnEnter.Location = new Point(248, 73);
            BtnEnter.Name = "BtnEnter";
            BtnEnter.Size = new Size(75, 38);
            BtnEnter.TabIndex = 4;
            BtnEnter.Text = "Entrar";
            BtnEnter.UseVisualStyleBackColor = true;
            BtnEnter.Click += BtnEnter_Click;
            // 
            // BtnCancel
            // 
            BtnCancel.Location = new Point(98, 73);
            BtnCancel.Name = "BtnCancel";
            BtnCancel.Size = new Size(75, 38);
            BtnCancel.TabIndex = 5;
            BtnCancel.Text = "Cancelar";
            BtnCancel.UseVisualStyleBackColor = true;
            BtnCancel.Click += BtnCancel_Click;
            // 
            // btnDebug
            // 
            btnDebug.Font = new Font("Consolas", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnDebug.Location = new Point(175, 80);
            btnDebug.Name = "btnDebug";
            btnDebug.Size = new Size(70, 25);
            btnDebug.TabIndex = 6;
            btnDebug.Text = "adminuser";
            btnDebug.UseVisualStyleBackColor = true;
            btnDebug.Click += btnDebug_Click;
            // 
            // BtnConfig
            // 
            BtnConfig.Location = new Point(12, 73);
            BtnConfig.Name = "BtnConfig";
            BtnConfig.Size = new Size(68, 38);
            BtnConfig.TabIndex = 7;
            BtnConfig.Text = "Config";
            BtnConfig.UseVisualStyleBackColor = true;
            BtnConfig.Click += BtnConfig_Click;
            // 
            // FrmLogin
            // 
            AutoScaleDimensions = new SizeF(7F, 14F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(329, 116);
            ControlBox = false;
            Controls.Add(btnDebug);
            Controls.Add(BtnCancel);
            Controls.Add(BtnConfig);
            Controls.Add(BtnEnter);
            Controls.Add(label2);
            Controls.Add(label1);
            Controls.Add(TxbPassword);
            Controls.Add(TxbUsername);
            Font = new Font("Consolas", 9F);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FrmLogin";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Load += FrmLogin_Load;
            Shown += FrmLogin_Shown;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
