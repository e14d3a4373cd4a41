namespace BelteLor
{
    partial class FrmDup
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txbNewName;
        private System.Windows.Forms.Label label2;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            btnOk = new Button();
            btnCancel = new Button();
            label1 = new Label();
            txbNewName = new TextBox();
            label2 = new Label();
            SuspendLayout();
            // 
            // btnOk
            // 
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Location = new Point(40, 110);
            btnOk.Name = "btnOk";
            btnOk.Size = new Size(75, 42);
            btnOk.TabIndex = 1;
            btnOk.Text = "Aceptar";
            btnOk.UseVisualStyleBackColor = true;
            btnOk.Click += btnOk_Click;
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(170, 110);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 42);
            btnCancel.TabIndex = 2;
            btnCancel.Text = "Cancelar";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += btnCancel_Click;
            // 
            // label1
            // 
            label1.Location = new Point(12, 23);
            label1.Name = "label1";
            label1.Size = new Size(259, 45);
            label1.TabIndex = 2;
            label1.Text = "Deseas duplicar este menu, ?";
            // 
            // txbNewName
            // 
            txbNewName.Location = new Point(113, 71);
            txbNewName.Name = "txbNewName";
            txbNewName.Size = new Size(158, 23);
            txbNewName.TabIndex = 0;
            txbNewName.KeyDown += txbNewName_KeyDown;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(15, 74);
            label2.Name = "label2";
            label2.Size = new Size(92, 15);
            label2.TabIndex = 4;
            label2.Text = "Nuevo Nombre:";
            // 
            // FrmDup
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(287, 171);
            ControlBox = false;
            Controls.Add(label2);
            Controls.Add(txbNewName);
            Controls.Add(label1);
            Controls.Add(btnCancel);
            Controls.Add(btnOk);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Name = "FrmDup";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Duplicar Menu";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
