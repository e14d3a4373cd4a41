namespace BelteLor
{
    partial class FrmConnection
    {
        private System.ComponentModel.IContainer components = null;
        private Label lblPdvWebApi;
        private TextBox txbPdvWebApi;
        private Button BtnSave;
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
            lblPdvWebApi = new Label();
            txbPdvWebApi = new TextBox();
            BtnSave = new Button();
            BtnCancel = new Button();
            SuspendLayout();
            // 
            // lblPdvWebApi
            // 
            lblPdvWebApi.AutoSize = true;
            lblPdvWebApi.Location = new Point(12, 15);
            lblPdvWebApi.Name = "lblPdvWebApi";
            lblPdvWebApi.Text = "URL API PDV:";
            // 
            // txbPdvWebApi
            // 
            txbPdvWebApi.Location = new Point(100, 12);
            txbPdvWebApi.Name = "txbPdvWebApi";
            txbPdvWebApi.Size = new Size(300, 23);
            txbPdvWebApi.TabIndex = 0;
            // 
            // BtnSave
            // 
            BtnSave.Location = new Point(244, 48);
            BtnSave.Name = "BtnSave";
            BtnSave.Size = new Size(75, 26);
            BtnSave.TabIndex = 1;
            BtnSave.Text = "Guardar";
            BtnSave.UseVisualStyleBackColor = true;
            BtnSave.Click += BtnSave_Click;
            // 
            // BtnCancel
            // 
            BtnCancel.Location = new Point(325, 48);
            BtnCancel.Name = "BtnCancel";
            BtnCancel.Size = new Size(75, 26);
            BtnCancel.TabIndex = 2;
            BtnCancel.Text = "Cancelar";
            BtnCancel.UseVisualStyleBackColor = true;
            BtnCancel.Click += BtnCancel_Click;
            // 
            // FrmConnection
            // 
            AcceptButton = BtnSave;
            CancelButton = BtnCancel;
            ClientSize = new Size(414, 86);
            Controls.Add(lblPdvWebApi);
            Controls.Add(txbPdvWebApi);
            Controls.Add(BtnSave);
            Controls.Add(BtnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FrmConnection";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Conexión API PDV";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
