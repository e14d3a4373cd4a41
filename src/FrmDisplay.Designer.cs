namespace BelteLor
{
    partial class FrmDisplay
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmDisplay));
            groupBox2 = new System.Windows.Forms.GroupBox();
            dgvDietMenuDetails = new System.Windows.Forms.DataGridView();
            chkDietMenuIsEnabled = new System.Windows.Forms.CheckBox();
            label11 = new System.Windows.Forms.Label();
            txbDietMenuDesc = new System.Windows.Forms.TextBox();
            groupBox1 = new System.Windows.Forms.GroupBox();
            txbSunPluName = new System.Windows.Forms.TextBox();
            txbSatPluName = new System.Windows.Forms.TextBox();
            txbFriPluName = new System.Windows.Forms.TextBox();
            txbThuPluName = new System.Windows.Forms.TextBox();
            txbWedPluName = new System.Windows.Forms.TextBox();
            txbTuePluName = new System.Windows.Forms.TextBox();
            txbMonPluName = new System.Windows.Forms.TextBox();
            lblDowMon = new System.Windows.Forms.Label();
            txbMonPlu = new System.Windows.Forms.TextBox();
            txbTuePlu = new System.Windows.Forms.TextBox();
            lblDowTue = new System.Windows.Forms.Label();
            txbWedPlu = new System.Windows.Forms.TextBox();
            lblDowWed = new System.Windows.Forms.Label();
            txbThuPlu = new System.Windows.Forms.TextBox();
            lblDowThu = new System.Windows.Forms.Label();
            txbFriPlu = new System.Windows.Forms.TextBox();
            lblDowFri = new System.Windows.Forms.Label();
            txbSatPlu = new System.Windows.Forms.TextBox();
            lblDowSat = new System.Windows.Forms.Label();
            txbSunPlu = new System.Windows.Forms.TextBox();
            lblDowSun = new System.Windows.Forms.Label();
            label10 = new System.Windows.Forms.Label();
            txbDietMenuName = new System.Windows.Forms.TextBox();
            groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dgvDietMenuDetails).BeginInit();
            groupBox1.SuspendLayout();
            SuspendLayout();
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(dgvDietMenuDetails);
            groupBox2.Controls.Add(chkDietMenuIsEnabled);
            groupBox2.Controls.Add(label11);
            groupBox2.Controls.Add(txbDietMenuDesc);
            groupBox2.Controls.Add(groupBox1);
            groupBox2.Controls.Add(label10);
            groupBox2.Controls.Add(txbDietMenuName);
            groupBox2.Location = new System.Drawing.Point(12, 12);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new System.Drawing.Size(1030, 245);
            groupBox2.TabIndex = 8;
            groupBox2.TabStop = false;
            groupBox2.Text = "Menu de Dieta";
            // 
            // dgvDietMenuDetails
            // 
            dgvDietMenuDetails.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvDietMenuDetails.Location = new System.Drawing.Point(278, 22);
            dgvDietMenuDetails.Name = "dgvDietMenuDetails";
            dgvDietMenuDetails.Size = new System.Drawing.Size(302, 211);
            dgvDietMenuDetails.TabIndex = 33;
            dgvDietMenuDetails.SelectionChanged += dgvDietMenuDetails_SelectionChanged;
            // 
            // chkDietMenuIsEnabled
            // 
            chkDietMenuIsEnabled.AutoSize = true;
            chkDietMenuIsEnabled.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            chkDietMenuIsEnabled.Location = new System.Drawing.Point(0, 214);
            chkDietMenuIsEnabled.Name = "chkDietMenuIsEnabled";
            chkDietMenuIsEnabled.Size = new System.Drawing.Size(57, 19);
            chkDietMenuIsEnabled.TabIndex = 32;
            chkDietMenuIsEnabled.Text = "Activo";
            chkDietMenuIsEnabled.UseVisualStyleBackColor = true;
            chkDietMenuIsEnabled.KeyDown += chkDietMenuIsEnabled_KeyDown;
            chkDietMenuIsEnabled.MouseDown += chkDietMenuIsEnabled_MouseDown;
            // 
            // label11
            // 
            label11.AutoSize = true;
            label11.Location = new System.Drawing.Point(6, 81);
            label11.Name = "label11";
            label11.Size = new System.Drawing.Size(69, 15);
            label11.TabIndex = 30;
            label11.Text = "Descripcion";
            // 
            // txbDietMenuDesc
            // 
            txbDietMenuDesc.Location = new System.Drawing.Point(6, 99);
            txbDietMenuDesc.MaxLength = 50;
            txbDietMenuDesc.Multiline = true;
            txbDietMenuDesc.Name = "txbDietMenuDesc";
            txbDietMenuDesc.ReadOnly = true;
            txbDietMenuDesc.Size = new System.Drawing.Size(264, 109);
            txbDietMenuDesc.TabIndex = 29;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(txbSunPluName);
            groupBox1.Controls.Add(txbSatPluName);
            groupBox1.Controls.Add(txbFriPluName);
            groupBox1.Controls.Add(txbThuPluName);
            groupBox1.Controls.Add(txbWedPluName);
            groupBox1.Controls.Add(txbTuePluName);
            groupBox1.Controls.Add(txbMonPluName);
            groupBox1.Controls.Add(lblDowMon);
            groupBox1.Controls.Add(txbMonPlu);
            groupBox1.Controls.Add(txbTuePlu);
            groupBox1.Controls.Add(lblDowTue);
            groupBox1.Controls.Add(txbWedPlu);
            groupBox1.Controls.Add(lblDowWed);
            groupBox1.Controls.Add(txbThuPlu);
            groupBox1.Controls.Add(lblDowThu);
            groupBox1.Controls.Add(txbFriPlu);
            groupBox1.Controls.Add(lblDowFri);
            groupBox1.Controls.Add(txbSatPlu);
            groupBox1.Controls.Add(lblDowSat);
            groupBox1.Controls.Add(txbSunPlu);
            groupBox1.Controls.Add(lblDowSun);
            groupBox1.Location = new System.Drawing.Point(588, 22);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(434, 211);
            groupBox1.TabIndex = 27;
            groupBox1.TabStop = false;
            groupBox1.Text = "Plus";
            groupBox1.Enter += groupBox1_Enter;
            // 
            // txbSunPluName
            // 
            txbSunPluName.Location = new System.Drawing.Point(214, 182);
            txbSunPluName.Name = "txbSunPluName";
            txbSunPluName.ReadOnly = true;
            txbSunPluName.Size = new System.Drawing.Size(205, 23);
            txbSunPluName.TabIndex = 21;
            // 
            // txbSatPluName
            // 
            txbSatPluName.Location = new System.Drawing.Point(214, 155);
            txbSatPluName.Name = "txbSatPluName";
            txbSatPluName.ReadOnly = true;
            txbSatPluName.Size = new System.Drawing.Size(205, 23);
            txbSatPluName.TabIndex = 20;
            // 
            // txbFriPluName
            // 
            txbFriPluName.Location = new System.Drawing.Point(214, 128);
            txbFriPluName.Name = "txbFriPluName";
            txbFriPluName.ReadOnly = true;
            txbFriPluName.Size = new System.Drawing.Size(205, 23);
            txbFriPluName.TabIndex = 19;
            // 
            // txbThuPluName
            // 
            txbThuPluName.Location = new System.Drawing.Point(214, 101);
            txbThuPluName.Name = "txbThuPluName";
            txbThuPluName.ReadOnly = true;
            txbThuPluName.Size = new System.Drawing.Size(205, 23);
            txbThuPluName.TabIndex = 18;
            // 
            // txbWedPluName
            // 
            txbWedPluName.Location = new System.Drawing.Point(214, 74);
            txbWedPluName.Name = "txbWedPluName";
            txbWedPluName.ReadOnly = true;
            txbWedPluName.Size = new System.Drawing.Size(205, 23);
            txbWedPluName.TabIndex = 17;
            // 
            // txbTuePluName
            // 
            txbTuePluName.Location = new System.Drawing.Point(214, 47);
            txbTuePluName.Name = "txbTuePluName";
            txbTuePluName.ReadOnly = true;
            txbTuePluName.Size = new System.Drawing.Size(205, 23);
            txbTuePluName.TabIndex = 16;
            // 
            // txbMonPluName
            // 
            txbMonPluName.Location = new System.Drawing.Point(214, 20);
            txbMonPluName.Name = "txbMonPluName";
            txbMonPluName.ReadOnly = true;
            txbMonPluName.Size = new System.Drawing.Size(205, 23);
            txbMonPluName.TabIndex = 15;
            // 
            // lblDowMon
            // 
            lblDowMon.AutoSize = true;
            lblDowMon.Location = new System.Drawing.Point(26, 23);
            lblDowMon.Name = "lblDowMon";
            lblDowMon.Size = new System.Drawing.Size(38, 15);
            lblDowMon.TabIndex = 2;
            lblDowMon.Text = "Lunes";
            // 
            // txbMonPlu
            // 
            txbMonPlu.Location = new System.Drawing.Point(70, 20);
            txbMonPlu.Name = "txbMonPlu";
            txbMonPlu.ReadOnly = true;
            txbMonPlu.Size = new System.Drawing.Size(138, 23);
            txbMonPlu.TabIndex = 3;
            // 
            // txbTuePlu
            // 
            txbTuePlu.Location = new System.Drawing.Point(70, 47);
            txbTuePlu.Name = "txbTuePlu";
            txbTuePlu.ReadOnly = true;
            txbTuePlu.Size = new System.Drawing.Size(138, 23);
            txbTuePlu.TabIndex = 4;
            // 
            // lblDowTue
            // 
            lblDowTue.AutoSize = true;
            lblDowTue.Location = new System.Drawing.Point(21, 50);
            lblDowTue.Name = "lblDowTue";
            lblDowTue.Size = new System.Drawing.Size(43, 15);
            lblDowTue.TabIndex = 4;
            lblDowTue.Text = "Martes";
            // 
            // txbWedPlu
            // 
            txbWedPlu.Location = new System.Drawing.Point(70, 74);
            txbWedPlu.Name = "txbWedPlu";
            txbWedPlu.ReadOnly = true;
            txbWedPlu.Size = new System.Drawing.Size(138, 23);
            txbWedPlu.TabIndex = 5;
            // 
            // lblDowWed
            // 
            lblDowWed.AutoSize = true;
            lblDowWed.Location = new System.Drawing.Point(6, 77);
            lblDowWed.Name = "lblDowWed";
            lblDowWed.Size = new System.Drawing.Size(58, 15);
            lblDowWed.TabIndex = 6;
            lblDowWed.Text = "Miercoles";
            // 
            // txbThuPlu
            // 
            txbThuPlu.Location = new System.Drawing.Point(70, 101);
            txbThuPlu.Name = "txbThuPlu";
            txbThuPlu.ReadOnly = true;
            txbThuPlu.Size = new System.Drawing.Size(138, 23);
            txbThuPlu.TabIndex = 6;
            // 
            // lblDowThu
            // 
            lblDowThu.AutoSize = true;
            lblDowThu.Location = new System.Drawing.Point(23, 104);
            lblDowThu.Name = "lblDowThu";
            lblDowThu.Size = new System.Drawing.Size(41, 15);
            lblDowThu.TabIndex = 8;
            lblDowThu.Text = "Jueves";
            // 
            // txbFriPlu
            // 
            txbFriPlu.Location = new System.Drawing.Point(70, 128);
            txbFriPlu.Name = "txbFriPlu";
            txbFriPlu.ReadOnly = true;
            txbFriPlu.Size = new System.Drawing.Size(138, 23);
            txbFriPlu.TabIndex = 7;
            // 
            // lblDowFri
            // 
            lblDowFri.AutoSize = true;
            lblDowFri.Location = new System.Drawing.Point(19, 131);
            lblDowFri.Name = "lblDowFri";
            lblDowFri.Size = new System.Drawing.Size(45, 15);
            lblDowFri.TabIndex = 10;
            lblDowFri.Text = "Viernes";
            // 
            // txbSatPlu
            // 
            txbSatPlu.Location = new System.Drawing.Point(70, 155);
            txbSatPlu.Name = "txbSatPlu";
            txbSatPlu.ReadOnly = true;
            txbSatPlu.Size = new System.Drawing.Size(138, 23);
            txbSatPlu.TabIndex = 8;
            // 
            // lblDowSat
            // 
            lblDowSat.AutoSize = true;
            lblDowSat.Location = new System.Drawing.Point(18, 159);
            lblDowSat.Name = "lblDowSat";
            lblDowSat.Size = new System.Drawing.Size(46, 15);
            lblDowSat.TabIndex = 12;
            lblDowSat.Text = "Sabado";
            // 
            // txbSunPlu
            // 
            txbSunPlu.Location = new System.Drawing.Point(70, 182);
            txbSunPlu.Name = "txbSunPlu";
            txbSunPlu.ReadOnly = true;
            txbSunPlu.Size = new System.Drawing.Size(138, 23);
            txbSunPlu.TabIndex = 9;
            // 
            // lblDowSun
            // 
            lblDowSun.AutoSize = true;
            lblDowSun.Location = new System.Drawing.Point(7, 186);
            lblDowSun.Name = "lblDowSun";
            lblDowSun.Size = new System.Drawing.Size(57, 15);
            lblDowSun.TabIndex = 14;
            lblDowSun.Text = "Domingo";
            // 
            // label10
            // 
            label10.AutoSize = true;
            label10.Location = new System.Drawing.Point(6, 34);
            label10.Name = "label10";
            label10.Size = new System.Drawing.Size(51, 15);
            label10.TabIndex = 24;
            label10.Text = "Nombre";
            // 
            // txbDietMenuName
            // 
            txbDietMenuName.Location = new System.Drawing.Point(6, 52);
            txbDietMenuName.MaxLength = 50;
            txbDietMenuName.Name = "txbDietMenuName";
            txbDietMenuName.ReadOnly = true;
            txbDietMenuName.Size = new System.Drawing.Size(264, 23);
            txbDietMenuName.TabIndex = 0;
            // 
            // FrmDisplay
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1049, 267);
            Controls.Add(groupBox2);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FrmDisplay";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Menus de Dietas";
            Load += FrmDisplay_Load;
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)dgvDietMenuDetails).EndInit();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.CheckBox chkDietMenuIsEnabled;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox txbDietMenuDesc;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox txbSunPluName;
        private System.Windows.Forms.TextBox txbSatPluName;
        private System.Windows.Forms.TextBox txbFriPluName;
        private System.Windows.Forms.TextBox txbThuPluName;
        private System.Windows.Forms.TextBox txbWedPluName;
        private System.Windows.Forms.TextBox txbTuePluName;
        private System.Windows.Forms.TextBox txbMonPluName;
        private System.Windows.Forms.Label lblDowMon;
        private System.Windows.Forms.TextBox txbMonPlu;
        private System.Windows.Forms.TextBox txbTuePlu;
        private System.Windows.Forms.Label lblDowTue;
        private System.Windows.Forms.TextBox txbWedPlu;
        private System.Windows.Forms.Label lblDowWed;
        private System.Windows.Forms.TextBox txbThuPlu;
        private System.Windows.Forms.Label lblDowThu;
        private System.Windows.Forms.TextBox txbFriPlu;
        private System.Windows.Forms.Label lblDowFri;
        private System.Windows.Forms.TextBox txbSatPlu;
        private System.Windows.Forms.Label lblDowSat;
        private System.Windows.Forms.TextBox txbSunPlu;
        private System.Windows.Forms.Label lblDowSun;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox txbDietMenuName;
        private System.Windows.Forms.DataGridView dgvDietMenuDetails;
    }
}
