namespace BelteLor
{
    partial class FrmCatalogs
    {
        private System.ComponentModel.IContainer components = null;
        private GroupBox grpDiets;
        private DataGridView dgvDiets;
        private TextBox txbDietName;
        private Button BtnAddDiet;
        private Button BtnToggleDiet;
        private Button BtnDelDiet;
        private GroupBox grpMeals;
        private DataGridView dgvMeals;
        private TextBox txbMealName;
        private CheckBox ChkMealUseTimeInterval;
        private DateTimePicker dtpMealStart;
        private DateTimePicker dtpMealEnd;
        private Button BtnAddMeal;
        private Button BtnToggleMeal;
        private Button BtnDelMeal;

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
            grpDiets = new GroupBox();
            dgvDiets = new DataGridView();
            txbDietName = new TextBox();
            BtnAddDiet = new Button();
            BtnToggleDiet = new Button();
            BtnDelDiet = new Button();
            grpMeals = new GroupBox();
            dgvMeals = new DataGridView();
            txbMealName = new TextBox();
            ChkMealUseTimeInterval = new CheckBox();
            dtpMealStart = new DateTimePicker();
            dtpMealEnd = new DateTimePicker();
            BtnAddMeal = new Button();
            BtnToggleMeal = new Button();
            BtnDelMeal = new Button();
            ((System.ComponentModel.ISupportInitialize)dgvDiets).BeginInit();
            ((System.ComponentModel.ISupportInitialize)dgvMeals).BeginInit();
            SuspendLayout();
            // 
            // grpDiets
            // 
            grpDiets.Location = new Point(12, 12);
            grpDiets.Name = "grpDiets";
            grpDiets.Size = new Size(460, 420);
            grpDiets.TabIndex = 0;
            grpDiets.Text = "Tipos de Dieta";
            // 
            // dgvDiets
            // 
            dgvDiets.Location = new Point(10, 22);
            dgvDiets.Name = "dgvDiets";
            dgvDiets.Size = new Size(440, 300);
            dgvDiets.TabIndex = 1;
            dgvDiets.AllowUserToAddRows = false;
            dgvDiets.ReadOnly = true;
            dgvDiets.MultiSelect = false;
            dgvDiets.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grpDiets.Controls.Add(dgvDiets);
            // 
            // txbDietName
            // 
            txbDietName.Location = new Point(10, 332);
            txbDietName.Name = "txbDietName";
            txbDietName.Size = new Size(220, 23);
            txbDietName.TabIndex = 2;
            grpDiets.Controls.Add(txbDietName);
            // 
            // BtnAddDiet
            // 
            BtnAddDiet.Location = new Point(240, 331);
            BtnAddDiet.Name = "BtnAddDiet";
            BtnAddDiet.Size = new Size(70, 26);
            BtnAddDiet.TabIndex = 3;
            BtnAddDiet.Text = "Agregar";
            BtnAddDiet.UseVisualStyleBackColor = true;
            BtnAddDiet.Click += BtnAddDiet_Click;
            grpDiets.Controls.Add(BtnAddDiet);
            // 
            // BtnToggleDiet
            // 
            BtnToggleDiet.Location = new Point(10, 370);
            BtnToggleDiet.Name = "BtnToggleDiet";
            BtnToggleDiet.Size = new Size(170, 26);
            BtnToggleDiet.TabIndex = 4;
            BtnToggleDiet.Text = "Habilitar / Deshabilitar";
            BtnToggleDiet.UseVisualStyleBackColor = true;
            BtnToggleDiet.Click += BtnToggleDiet_Click;
            grpDiets.Controls.Add(BtnToggleDiet);
            // 
            // BtnDelDiet
            // 
            BtnDelDiet.Location = new Point(190, 370);
            BtnDelDiet.Name = "BtnDelDiet";
            BtnDelDiet.Size = new Size(80, 26);
            BtnDelDiet.TabIndex = 5;
            BtnDelDiet.Text = "Eliminar";
            BtnDelDiet.UseVisualStyleBackColor = true;
            BtnDelDiet.Click += BtnDelDiet_Click;
            grpDiets.Controls.Add(BtnDelDiet);
            // 
            // grpMeals
            // 
            grpMeals.Location = new Point(484, 12);
            grpMeals.Name = "grpMeals";
            grpMeals.Size = new Size(560, 420);
            grpMeals.TabIndex = 6;
            grpMeals.Text = "Comidas";
            // 
            // dgvMeals
            // 
            dgvMeals.Location = new Point(10, 22);
            dgvMeals.Name = "dgvMeals";
            dgvMeals.Size = new Size(540, 300);
            dgvMeals.TabIndex = 7;
            dgvMeals.AllowUserToAddRows = false;
            dgvMeals.ReadOnly = true;
            dgvMeals.MultiSelect = false;
            dgvMeals.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grpMeals.Controls.Add(dgvMeals);
            // 
            // txbMealName
            // 
            txbMealName.Location = new Point(10, 332);
            txbMealName.Name = "txbMealName";
            txbMealName.Size = new Size(150, 23);
            txbMealName.TabIndex = 8;
            grpMeals.Controls.Add(txbMealName);
            // 
            // ChkMealUseTimeInterval
            // 
            ChkMealUseTimeInterval.Location = new Point(170, 334);
            ChkMealUseTimeInterval.Name = "ChkMealUseTimeInterval";
            ChkMealUseTimeInterval.Size = new Size(70, 20);
            ChkMealUseTimeInterval.TabIndex = 9;
            ChkMealUseTimeInterval.Text = "Horario";
            grpMeals.Controls.Add(ChkMealUseTimeInterval);
            // 
            // dtpMealStart
            // 
            dtpMealStart.Location = new Point(245, 332);
            dtpMealStart.Name = "dtpMealStart";
            dtpMealStart.Size = new Size(80, 23);
            dtpMealStart.TabIndex = 10;
            dtpMealStart.Format = DateTimePickerFormat.Custom;
            dtpMealStart.CustomFormat = "HH:mm";
            dtpMealStart.ShowUpDown = true;
            grpMeals.Controls.Add(dtpMealStart);
            // 
            // dtpMealEnd
            // 
            dtpMealEnd.Location = new Point(330, 332);
            dtpMealEnd.Name = "dtpMealEnd";
            dtpMealEnd.Size = new Size(80, 23);
            dtpMealEnd.TabIndex = 11;
            dtpMealEnd.Format = DateTimePickerFormat.Custom;
            dtpMealEnd.CustomFormat = "HH:mm";
            dtpMealEnd.ShowUpDown = true;
            grpMeals.Controls.Add(dtpMealEnd);
            // 
            // BtnAddMeal
            // 
            BtnAddMeal.Location = new Point(420, 331);
            BtnAddMeal.Name = "BtnAddMeal";
            BtnAddMeal.Size = new Size(70, 26);
            BtnAddMeal.TabIndex = 12;
            BtnAddMeal.Text = "Agregar";
            BtnAddMeal.UseVisualStyleBackColor = true;
            BtnAddMeal.Click += BtnAddMeal_Click;
            grpMeals.Controls.Add(BtnAddMeal);
            // 
            // BtnToggleMeal
            // 
            BtnToggleMeal.Location = new Point(10, 370);
            BtnToggleMeal.Name = "BtnToggleMeal";
            BtnToggleMeal.Size = new Size(170, 26);
            BtnToggleMeal.TabIndex = 13;
            BtnToggleMeal.Text = "Habilitar / Deshabilitar";
            BtnToggleMeal.UseVisualStyleBackColor = true;
            BtnToggleMeal.Click += BtnToggleMeal_Click;
            grpMeals.Controls.Add(BtnToggleMeal);
            // 
            // BtnDelMeal
            // 
            BtnDelMeal.Location = new Point(190, 370);
            BtnDelMeal.Name = "BtnDelMeal";
            BtnDelMeal.Size = new Size(80, 26);
            BtnDelMeal.TabIndex = 14;
            BtnDelMeal.Text = "Eliminar";
            BtnDelMeal.UseVisualStyleBackColor = true;
            BtnDelMeal.Click += BtnDelMeal_Click;
            grpMeals.Controls.Add(BtnDelMeal);
            // 
            // FrmCatalogs
            // 
            ClientSize = new Size(1056, 444);
            Controls.Add(grpDiets);
            Controls.Add(grpMeals);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Name = "FrmCatalogs";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Catalogos";
            Load += FrmCatalogs_Load;
            ((System.ComponentModel.ISupportInitialize)dgvDiets).EndInit();
            ((System.ComponentModel.ISupportInitialize)dgvMeals).EndInit();
            ResumeLayout(false);
        }
    }
}
