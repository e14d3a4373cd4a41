namespace BelteLor
{
    partial class FrmData
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmData));
            dgvDietMenuData = new System.Windows.Forms.DataGridView();
            btnSaveChanges = new System.Windows.Forms.Button();
            chkSoloIncompletos = new System.Windows.Forms.CheckBox();
            lblResumen = new System.Windows.Forms.Label();
            lblMissing = new System.Windows.Forms.Label();
            BtnExportCsv = new System.Windows.Forms.Button();
            CboDietSchedule = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)dgvDietMenuData).BeginInit();
            SuspendLayout();
            // 
            // dgvDietMenuData
            // 
            dgvDietMenuData.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvDietMenuData.Location = new System.Drawing.Point(12, 12);
            dgvDietMenuData.Name = "dgvDietMenuData";
            dgvDietMenuData.Size = new System.Drawing.Size(995, 550);
            dgvDietMenuData.TabIndex = 0;
            dgvDietMenuData.CurrentCellDirtyStateChanged += dgvDietMenuData_CurrentCellDirtyStateChanged;
            // 
            // btnSaveChanges
            // 
            btnSaveChanges.Location = new System.Drawing.Point(851, 568);
            btnSaveChanges.Name = "btnSaveChanges";
            btnSaveChanges.Size = new System.Drawing.Size(75, 46);
            btnSaveChanges.TabIndex = 1;
            btnSaveChanges.Text = "Guardar Cambios";
            btnSaveChanges.UseVisualStyleBackColor = true;
            btnSaveChanges.Click += btnSaveChanges_Click;
            // 
            // chkSoloIncompletos
            // 
            chkSoloIncompletos.AutoSize = true;
            chkSoloIncompletos.Location = new System.Drawing.Point(12, 595);
            chkSoloIncompletos.Name = "chkSoloIncompletos";
            chkSoloIncompletos.Size = new System.Drawing.Size(261, 19);
            chkSoloIncompletos.TabIndex = 2;
            chkSoloIncompletos.Text = "Mostrar solo las combinaciones incompletas";
            chkSoloIncompletos.UseVisualStyleBackColor = true;
            chkSoloIncompletos.CheckedChanged += chkSoloIncompletos_CheckedChanged;
            // 
            // lblResumen
            // 
            lblResumen.Location = new System.Drawing.Point(282, 562);
            lblResumen.Name = "lblResumen";
            lblResumen.Size = new System.Drawing.Size(452, 27);
            lblResumen.TabIndex = 3;
            lblResumen.Text = "lblResumen";
            lblResumen.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblMissing
            // 
            lblMissing.Location = new System.Drawing.Point(282, 596);
            lblMissing.Name = "lblMissing";
            lblMissing.Size = new System.Drawing.Size(452, 15);
            lblMissing.TabIndex = 4;
            lblMissing.Text = "lblMissing";
            lblMissing.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // BtnExportCsv
            // 
            BtnExportCsv.Location = new System.Drawing.Point(932, 568);
            BtnExportCsv.Name = "BtnExportCsv";
            BtnExportCsv.Size = new System.Drawing.Size(75, 46);
            BtnExportCsv.TabIndex = 5;
            BtnExportCsv.Text = "Exportar CSV";
            BtnExportCsv.UseVisualStyleBackColor = true;
            BtnExportCsv.Click += BtnExportCsv_Click;
            // 
            // CboDietSchedule
            // 
            CboDietSchedule.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            CboDietSchedule.FormattingEnabled = true;
            CboDietSchedule.Location = new System.Drawing.Point(12, 566);
            CboDietSchedule.Name = "CboDietSchedule";
            CboDietSchedule.Size = new System.Drawing.Size(205, 23);
            CboDietSchedule.TabIndex = 6;
            CboDietSchedule.SelectedIndexChanged += CboDietSchedule_SelectedIndexChanged;
            // 
            // FrmData
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1021, 626);
            Controls.Add(CboDietSchedule);
            Controls.Add(BtnExportCsv);
            Controls.Add(lblMissing);
            Controls.Add(lblResumen);
            Controls.Add(chkSoloIncompletos);
            Controls.Add(btnSaveChanges);
            Controls.Add(dgvDietMenuData);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            Name = "FrmData";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "FrmData";
            Load += FrmData_Load;
            ((System.ComponentModel.ISupportInitialize)dgvDietMenuData).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        private System.Windows.Forms.DataGridView dgvDietMenuData;
        private System.Windows.Forms.Button btnSaveChanges;
        private System.Windows.Forms.CheckBox chkSoloIncompletos;
        private System.Windows.Forms.Label lblResumen;
        private System.Windows.Forms.Label lblMissing;
        private System.Windows.Forms.Button BtnExportCsv;
        private System.Windows.Forms.ComboBox CboDietSchedule;
    }
}
