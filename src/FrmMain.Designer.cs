using System.ComponentModel;

namespace BelteLor;

public partial class FrmMain : Form
{
    /// <summary>
    /// Designer-generated layout; child controls are added while layout is suspended and resumed in
    /// reverse order, avoiding repeated relayout.
    /// </summary>
    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(FrmMain));
        splitContainer1 = new SplitContainer();
        BtnCat = new Button();
        tabControl1 = new TabControl();
        tabOrdenes = new TabPage();
        btnDietSheetPdf = new Button();
        btnReadFile = new Button();
        ChkSendAll = new CheckBox();
        lblMeal = new Label();
        btnSendToApi = new Button();
        lblCount = new Label();
        BtnAll = new Button();
        btnDinning = new Button();
        BtnLunch = new Button();
        btnBreakfast = new Button();
        dgvOrdersSolvelin = new DataGridView();
        tabDietas = new TabPage();
        lblDietMenuName = new Label();
        ChkEnabled = new CheckBox();
        label7 = new Label();
        txbDietMenuScheduleName = new TextBox();
        label9 = new Label();
        label8 = new Label();
        btnAddSchedule = new Button();
        dtpEnd = new DateTimePicker();
        dtpStart = new DateTimePicker();
        groupBox5 = new GroupBox();
        BtnShowDietMenuSchedule = new Button();
        btnDelDietMenuSchedule = new Button();
        lblDietMenuScheduleId = new Label();
        btnNewDietMenuSchedule = new Button();
        lblDietMenuId = new Label();
        lblCountDietMenuSchedules = new Label();
        dgvDietMenuSchedules = new DataGridView();
        groupBox2 = new GroupBox();
        BtnShowDiet = new Button();
        lblCountDietMenus = new Label();
        dgvDietMenus = new DataGridView();
        BtnAddDiet = new Button();
        tabConfiguracion = new TabPage();
        groupBox6 = new GroupBox();
        btnChangeUserData = new Button();
        btnChangeUserPassword = new Button();
        label11 = new Label();
        txbPhone = new TextBox();
        label10 = new Label();
        txbEmail = new TextBox();
        label6 = new Label();
        txbLastName = new TextBox();
        label5 = new Label();
        txbFirstName = new TextBox();
        label4 = new Label();
        txbUsername = new TextBox();
        groupBox3 = new GroupBox();
        ChkAutoAddDietTypes = new CheckBox();
        ChkDebugMode = new CheckBox();
        chkUseMod = new CheckBox();
        ChkAutoAddMeals = new CheckBox();
        ChkEnableNewDietTypes = new CheckBox();
        ChkEnableNewMeals = new CheckBox();
        btnAuditDb = new Button();
        BtnLogs = new Button();
        groupBox1 = new GroupBox();
        ChkUseDietClientPerPlu = new CheckBox();
        btnSendAssistDataToApi = new Button();
        btnGetAssistDataFromApi = new Button();
        cmbSalesType = new ComboBox();
        cmbServer = new ComboBox();
        cmbPos = new ComboBox();
        label2 = new Label();
        txbOrderPrefix = new TextBox();
        label20 = new Label();
        label1 = new Label();
        label3 = new Label();
        lblGuid = new Label();
        groupBox4 = new GroupBox();
        label16 = new Label();
        txbPdvWebApi = new TextBox();
        btnReadCfg = new Button();
        btnSaveCfg = new Button();
        LblLoggedRole = new Label();
        LblVer = new Label();
        LblLoggedUsername = new Label();
        BtnCatReload = new Button();
        btnAssistTask = new Button();
        ((ISupportInitialize)splitContainer1).BeginInit();
        splitContainer1.Panel1.SuspendLayout();
        splitContainer1.Panel2.SuspendLayout();
        splitContainer1.SuspendLayout();
        tabControl1.SuspendLayout();
        tabOrdenes.SuspendLayout();
        ((ISupportInitialize)dgvOrdersSolvelin).BeginInit();
        tabDietas.SuspendLayout();
        groupBox5.SuspendLayout();
        ((ISupportInitialize)dgvDietMenuSchedules).BeginInit();
        groupBox2.SuspendLayout();
        ((ISupportInitialize)dgvDietMenus).BeginInit();
        tabConfiguracion.SuspendLayout();
        groupBox6.SuspendLayout();
        groupBox3.SuspendLayout();
        groupBox1.SuspendLayout();
        groupBox4.SuspendLayout();
        SuspendLayout();
        // 
        // splitContainer1
        // 
        splitContainer1.IsSplitterFixed = true;
        splitContainer1.Location = new Point(2, 6);
        splitContainer1.Name = "splitContainer1";
        splitContainer1.Orientation = Orientation.Horizontal;
        // 
        // splitContainer1.Panel1
        // 
        splitContainer1.Panel1.Controls.Add(BtnCat);
        splitContainer1.Panel1.Controls.Add(tabControl1);
        // 
        // splitContainer1.Panel2
        // 
        splitContainer1.Panel2.Controls.Add(LblLoggedRole);
        splitContainer1.Panel2.Controls.Add(LblVer);
        splitContainer1.Panel2.Controls.Add(LblLoggedUsername);
        splitContainer1.Size = new Size(979, 539);
        splitContainer1.SplitterDistance = 510;
        splitContainer1.TabIndex = 0;
        // 
        // BtnCat
        // 
        BtnCat.Location = new Point(891, 3);
        BtnCat.Name = "BtnCat";
        BtnCat.Size = new Size(75, 24);
        BtnCat.TabIndex = 29;
        BtnCat.Text = "Catalogos";
        BtnCat.UseVisualStyleBackColor = true;
        BtnCat.Click += BtnCat_Click;
        // 
        // tabControl1
        // 
        tabControl1.Controls.Add(tabOrdenes);
        tabControl1.Controls.Add(tabDietas);
        tabControl1.Controls.Add(tabConfiguracion);
        tabControl1.Location = new Point(3, 6);
        tabControl1.Name = "tabControl1";
        tabControl1.SelectedIndex = 0;
        tabControl1.Size = new Size(973, 501);
        tabControl1.TabIndex = 0;
        tabControl1.SelectedIndexChanged += tabControl1_SelectedIndexChanged;
        tabControl1.Selecting += tabControl1_Selecting;
        // 
        // tabOrdenes
        // 
        tabOrdenes.Controls.Add(btnDietSheetPdf);
        tabOrdenes.Controls.Add(btnReadFile);
        tabOrdenes.Controls.Add(ChkSendAll);
        tabOrdenes.Controls.Add(lblMeal);
        tabOrdenes.Controls.Add(btnSendToApi);
        tabOrdenes.Controls.Add(lblCount);
        tabOrdenes.Controls.Add(BtnAll);
        tabOrdenes.Controls.Add(btnDinning);
        tabOrdenes.Controls.Add(BtnLunch);
        tabOrdenes.Controls.Add(btnBreakfast);
        tabOrdenes.Controls.Add(dgvOrdersSolvelin);
        tabOrdenes.Location = new Point(4, 24);
        tabOrdenes.Name = "tabOrdenes";
        tabOrdenes.Padding = new Padding(3);
        tabOrdenes.Size = new Size(965, 473);
        tabOrdenes.TabIndex = 0;
        tabOrdenes.Text = "Ordenes";
        tabOrdenes.UseVisualStyleBackColor = true;
        // 
        // btnDietSheetPdf
        // 
        btnDietSheetPdf.Location = new Point(6, 427);
        btnDietSheetPdf.Name = "btnDietSheetPdf";
        btnDietSheetPdf.Size = new Size(111, 37);
        btnDietSheetPdf.TabIndex = 8;
        btnDietSheetPdf.Text = "Generar PDF";
        btnDietSheetPdf.UseVisualStyleBackColor = true;
        btnDietSheetPdf.Click += btnDietSheetPdf_Click;
        // 
        // btnReadFile
        // 
        btnReadFile.Location = new Point(6, 376);
        btnReadFile.Name = "btnReadFile";
        btnReadFile.Size = new Size(111, 37);
        btnReadFile.TabIndex = 7;
        btnReadFile.Text = "Leer Json";
        btnReadFile.UseVisualStyleBackColor = true;
        btnReadFile.Click += btnReadFile_Click;
        // 
        // ChkSendAll
        // 
        ChkSendAll.AutoSize = true;
        ChkSendAll.Location = new Point(848, 445);
        ChkSendAll.Name = "ChkSendAll";
        ChkSendAll.Size = new Size(93, 19);
        ChkSendAll.TabIndex = 6;
        ChkSendAll.Text = "Enviar Todos";
        ChkSendAll.UseVisualStyleBackColor = true;
        ChkSendAll.CheckedChanged += chkSendAll_CheckedChanged;
        // 
        // lblMeal
        // 
        lblMeal.BorderStyle = BorderStyle.FixedSingle;
        lblMeal.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
        lblMeal.Location = new Point(6, 357);
        lblMeal.Name = "lblMeal";
        lblMeal.Size = new Size(111, 16);
        lblMeal.TabIndex = 5;
        lblMeal.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // btnSendToApi
        // 
        btnSendToApi.Location = new Point(848, 402);
        btnSendToApi.Name = "btnSendToApi";
        btnSendToApi.Size = new Size(111, 37);
        btnSendToApi.TabIndex = 5;
        btnSendToApi.Text = "Enviar a Pdv";
        btnSendToApi.UseVisualStyleBackColor = true;
        btnSendToApi.Click += btnSendToApi_Click;
        // 
        // lblCount
        // 
        lblCount.BorderStyle = BorderStyle.FixedSingle;
        lblCount.Location = new Point(848, 357);
        lblCount.Name = "lblCount";
        lblCount.Size = new Size(111, 16);
        lblCount.TabIndex = 4;
        lblCount.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // BtnAll
        // 
        BtnAll.Location = new Point(550, 364);
        BtnAll.Name = "BtnAll";
        BtnAll.Size = new Size(100, 75);
        BtnAll.TabIndex = 4;
        BtnAll.Text = "Todos";
        BtnAll.UseVisualStyleBackColor = true;
        BtnAll.Click += BtnAll_Click;
        // 
        // btnDinning
        // 
        btnDinning.Location = new Point(444, 364);
        btnDinning.Name = "btnDinning";
        btnDinning.Size = new Size(100, 75);
        btnDinning.TabIndex = 3;
        btnDinning.Text = "Cenas";
        btnDinning.UseVisualStyleBackColor = true;
        btnDinning.Click += btnDinning_Click;
        // 
        // BtnLunch
        // 
        BtnLunch.Location = new Point(338, 364);
        BtnLunch.Name = "BtnLunch";
        BtnLunch.Size = new Size(100, 75);
        BtnLunch.TabIndex = 2;
        BtnLunch.Text = "Comidas";
        BtnLunch.UseVisualStyleBackColor = true;
        BtnLunch.Click += BtnLunch_Click;
        // 
        // btnBreakfast
        // 
        btnBreakfast.Location = new Point(232, 364);
        btnBreakfast.Name = "btnBreakfast";
        btnBreakfast.Size = new Size(100, 75);
        btnBreakfast.TabIndex = 1;
        btnBreakfast.Text = "Desayunos";
        btnBreakfast.UseVisualStyleBackColor = true;
        btnBreakfast.Click += btnBreakfast_Click;
        // 
        // dgvOrdersSolvelin
        // 
        dgvOrdersSolvelin.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        dgvOrdersSolvelin.Location = new Point(6, 6);
        dgvOrdersSolvelin.Name = "dgvOrdersSolvelin";
        dgvOrdersSolvelin.Size = new Size(953, 352);
        dgvOrdersSolvelin.TabIndex = 0;
        dgvOrdersSolvelin.CellBeginEdit += dgvOrdersSolvelin_CellBeginEdit;
        dgvOrdersSolvelin.CellEndEdit += dgvOrdersSolvelin_CellEndEdit;
        dgvOrdersSolvelin.CellFormatting += dgvOrdersSolvelin_CellFormatting;
        dgvOrdersSolvelin.SelectionChanged += dgvOrdersSolvelin_SelectionChanged;
        // 
        // tabDietas
        // 
        tabDietas.Controls.Add(lblDietMenuName);
        tabDietas.Controls.Add(ChkEnabled);
        tabDietas.Controls.Add(label7);
        tabDietas.Controls.Add(txbDietMenuScheduleName);
        tabDietas.Controls.Add(label9);
        tabDietas.Controls.Add(label8);
        tabDietas.Controls.Add(btnAddSchedule);
        tabDietas.Controls.Add(dtpEnd);
        tabDietas.Controls.Add(dtpStart);
        tabDietas.Controls.Add(groupBox5);
        tabDietas.Controls.Add(groupBox2);
        tabDietas.Location = new Point(4, 24);
        tabDietas.Name = "tabDietas";
        tabDietas.Size = new Size(965, 473);
        tabDietas.TabIndex = 2;
        tabDietas.Text = "Dietas";
        tabDietas.UseVisualStyleBackColor = true;
        // 
        // lblDietMenuName
        // 
        lblDietMenuName.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
        lblDietMenuName.Location = new Point(649, 352);
        lblDietMenuName.Name = "lblDietMenuName";
        lblDietMenuName.Size = new Size(310, 15);
        lblDietMenuName.TabIndex = 25;
        lblDietMenuName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // ChkEnabled
        // 
        ChkEnabled.AutoSize = true;
        ChkEnabled.Location = new Point(671, 442);
        ChkEnabled.Name = "ChkEnabled";
        ChkEnabled.Size = new Size(137, 19);
        ChkEnabled.TabIndex = 24;
        ChkEnabled.Text = "Programacion Activa";
        ChkEnabled.UseVisualStyleBackColor = true;
        // 
        // label7
        // 
        label7.AutoSize = true;
        label7.Location = new Point(649, 296);
        label7.Name = "label7";
        label7.Size = new Size(175, 15);
        label7.TabIndex = 20;
        label7.Text = "Nombre Programacion de Dieta";
        // 
        // txbDietMenuScheduleName
        // 
        txbDietMenuScheduleName.Location = new Point(649, 314);
        txbDietMenuScheduleName.MaxLength = 50;
        txbDietMenuScheduleName.Multiline = true;
        txbDietMenuScheduleName.Name = "txbDietMenuScheduleName";
        txbDietMenuScheduleName.Size = new Size(310, 35);
        txbDietMenuScheduleName.TabIndex = 19;
        // 
        // label9
        // 
        label9.AutoSize = true;
        label9.Location = new Point(835, 417);
        label9.Name = "label9";
        label9.Size = new Size(32, 15);
        label9.TabIndex = 18;
        label9.Text = "Final";
        // 
        // label8
        // 
        label8.AutoSize = true;
        label8.Location = new Point(835, 373);
        label8.Name = "label8";
        label8.Size = new Size(36, 15);
        label8.TabIndex = 17;
        label8.Text = "Inicio";
        // 
        // btnAddSchedule
        // 
        btnAddSchedule.Location = new Point(671, 374);
        btnAddSchedule.Name = "btnAddSchedule";
        btnAddSchedule.Size = new Size(136, 63);
        btnAddSchedule.TabIndex = 1;
        btnAddSchedule.Text = "             Agregar\r\n <----------------------\r\n        Programacion";
        btnAddSchedule.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        btnAddSchedule.UseVisualStyleBackColor = true;
        btnAddSchedule.Click += btnAddSchedule_Click;
        // 
        // dtpEnd
        // 
        dtpEnd.CustomFormat = "dd/MM/yyyy";
        dtpEnd.Format = DateTimePickerFormat.Custom;
        dtpEnd.Location = new Point(835, 435);
        dtpEnd.Name = "dtpEnd";
        dtpEnd.Size = new Size(98, 23);
        dtpEnd.TabIndex = 16;
        dtpEnd.ValueChanged += dtpEnd_ValueChanged;
        // 
        // dtpStart
        // 
        dtpStart.CustomFormat = "dd/MM/yyyy";
        dtpStart.Format = DateTimePickerFormat.Custom;
        dtpStart.Location = new Point(835, 391);
        dtpStart.Name = "dtpStart";
        dtpStart.Size = new Size(98, 23);
        dtpStart.TabIndex = 15;
        dtpStart.ValueChanged += dtpStart_ValueChanged;
        // 
        // groupBox5
        // 
        groupBox5.Controls.Add(BtnShowDietMenuSchedule);
        groupBox5.Controls.Add(btnDelDietMenuSchedule);
        groupBox5.Controls.Add(lblDietMenuScheduleId);
        groupBox5.Controls.Add(btnNewDietMenuSchedule);
        groupBox5.Controls.Add(lblDietMenuId);
        groupBox5.Controls.Add(lblCountDietMenuSchedules);
        groupBox5.Controls.Add(dgvDietMenuSchedules);
        groupBox5.Location = new Point(3, 3);
        groupBox5.Name = "groupBox5";
        groupBox5.Size = new Size(640, 460);
        groupBox5.TabIndex = 14;
        groupBox5.TabStop = false;
        groupBox5.Text = "Programacion";
        // 
        // BtnShowDietMenuSchedule
        // 
        BtnShowDietMenuSchedule.Location = new Point(245, 410);
        BtnShowDietMenuSchedule.Name = "BtnShowDietMenuSchedule";
        BtnShowDietMenuSchedule.Size = new Size(102, 44);
        BtnShowDietMenuSchedule.TabIndex = 28;
        BtnShowDietMenuSchedule.Text = "Visualizar Programacion";
        BtnShowDietMenuSchedule.UseVisualStyleBackColor = true;
        BtnShowDietMenuSchedule.Click += BtnShowDietMenuSchedule_Click;
        // 
        // btnDelDietMenuSchedule
        // 
        btnDelDietMenuSchedule.Location = new Point(123, 410);
        btnDelDietMenuSchedule.Name = "btnDelDietMenuSchedule";
        btnDelDietMenuSchedule.Size = new Size(102, 44);
        btnDelDietMenuSchedule.TabIndex = 26;
        btnDelDietMenuSchedule.Text = "Eliminar Programa";
        btnDelDietMenuSchedule.UseVisualStyleBackColor = true;
        btnDelDietMenuSchedule.Click += btnDelDietMenuSchedule_Click;
        // 
        // lblDietMenuScheduleId
        // 
        lblDietMenuScheduleId.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
        lblDietMenuScheduleId.Location = new Point(536, 445);
        lblDietMenuScheduleId.Name = "lblDietMenuScheduleId";
        lblDietMenuScheduleId.Size = new Size(46, 15);
        lblDietMenuScheduleId.TabIndex = 25;
        lblDietMenuScheduleId.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // btnNewDietMenuSchedule
        // 
        btnNewDietMenuSchedule.Location = new Point(6, 410);
        btnNewDietMenuSchedule.Name = "btnNewDietMenuSchedule";
        btnNewDietMenuSchedule.Size = new Size(102, 44);
        btnNewDietMenuSchedule.TabIndex = 14;
        btnNewDietMenuSchedule.Text = "Nuevo Programa";
        btnNewDietMenuSchedule.UseVisualStyleBackColor = true;
        btnNewDietMenuSchedule.Click += btnNewDietMenuSchedule_Click;
        // 
        // lblDietMenuId
        // 
        lblDietMenuId.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
        lblDietMenuId.Location = new Point(588, 445);
        lblDietMenuId.Name = "lblDietMenuId";
        lblDietMenuId.Size = new Size(46, 15);
        lblDietMenuId.TabIndex = 23;
        lblDietMenuId.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // lblCountDietMenuSchedules
        // 
        lblCountDietMenuSchedules.BorderStyle = BorderStyle.FixedSingle;
        lblCountDietMenuSchedules.Location = new Point(588, 406);
        lblCountDietMenuSchedules.Name = "lblCountDietMenuSchedules";
        lblCountDietMenuSchedules.Size = new Size(46, 16);
        lblCountDietMenuSchedules.TabIndex = 13;
        lblCountDietMenuSchedules.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // dgvDietMenuSchedules
        // 
        dgvDietMenuSchedules.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        dgvDietMenuSchedules.Location = new Point(6, 22);
        dgvDietMenuSchedules.Name = "dgvDietMenuSchedules";
        dgvDietMenuSchedules.Size = new Size(628, 385);
        dgvDietMenuSchedules.TabIndex = 1;
        dgvDietMenuSchedules.DataBindingComplete += dgvDietMenuSchedules_DataBindingComplete;
        dgvDietMenuSchedules.SelectionChanged += dgvDietMenuSchedules_SelectionChanged;
        // 
        // groupBox2
        // 
        groupBox2.Controls.Add(BtnShowDiet);
        groupBox2.Controls.Add(lblCountDietMenus);
        groupBox2.Controls.Add(dgvDietMenus);
        groupBox2.Controls.Add(BtnAddDiet);
        groupBox2.Location = new Point(649, 3);
        groupBox2.Name = "groupBox2";
        groupBox2.Size = new Size(316, 290);
        groupBox2.TabIndex = 1;
        groupBox2.TabStop = false;
        groupBox2.Text = "Dietas";
        // 
        // BtnShowDiet
        // 
        BtnShowDiet.Location = new Point(117, 240);
        BtnShowDiet.Name = "BtnShowDiet";
        BtnShowDiet.Size = new Size(102, 44);
        BtnShowDiet.TabIndex = 14;
        BtnShowDiet.Text = "Visualizar Menu de Dieta";
        BtnShowDiet.UseVisualStyleBackColor = true;
        BtnShowDiet.Click += BtnShowDiet_Click;
        // 
        // lblCountDietMenus
        // 
        lblCountDietMenus.BorderStyle = BorderStyle.FixedSingle;
        lblCountDietMenus.Location = new Point(264, 236);
        lblCountDietMenus.Name = "lblCountDietMenus";
        lblCountDietMenus.Size = new Size(46, 16);
        lblCountDietMenus.TabIndex = 13;
        lblCountDietMenus.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // dgvDietMenus
        // 
        dgvDietMenus.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        dgvDietMenus.Location = new Point(9, 22);
        dgvDietMenus.Name = "dgvDietMenus";
        dgvDietMenus.Size = new Size(301, 215);
        dgvDietMenus.TabIndex = 1;
        dgvDietMenus.DataBindingComplete += dgvDietMenus_DataBindingComplete;
        dgvDietMenus.SelectionChanged += dgvDietMenus_SelectionChanged;
        // 
        // BtnAddDiet
        // 
        BtnAddDiet.Location = new Point(9, 240);
        BtnAddDiet.Name = "BtnAddDiet";
        BtnAddDiet.Size = new Size(102, 44);
        BtnAddDiet.TabIndex = 1;
        BtnAddDiet.Text = "Menus de Dieta";
        BtnAddDiet.UseVisualStyleBackColor = true;
        BtnAddDiet.Click += BtnAddDiet_Click;
        // 
        // tabConfiguracion
        // 
        tabConfiguracion.Controls.Add(btnAssistTask);
        tabConfiguracion.Controls.Add(groupBox6);
        tabConfiguracion.Controls.Add(groupBox3);
        tabConfiguracion.Controls.Add(btnAuditDb);
        tabConfiguracion.Controls.Add(BtnLogs);
        tabConfiguracion.Controls.Add(groupBox1);
        tabConfiguracion.Controls.Add(lblGuid);
        tabConfiguracion.Controls.Add(groupBox4);
        tabConfiguracion.Controls.Add(btnReadCfg);
        tabConfiguracion.Controls.Add(btnSaveCfg);
        tabConfiguracion.Location = new Point(4, 24);
        tabConfiguracion.Name = "tabConfiguracion";
        tabConfiguracion.Padding = new Padding(3);
        tabConfiguracion.Size = new Size(965, 473);
        tabConfiguracion.TabIndex = 1;
        tabConfiguracion.Text = "Configuracion";
        tabConfiguracion.UseVisualStyleBackColor = true;
        tabConfiguracion.Click += tabConfiguracion_Click;
        // 
        // groupBox6
        // 
        groupBox6.Controls.Add(btnChangeUserData);
        groupBox6.Controls.Add(btnChangeUserPassword);
        groupBox6.Controls.Add(label11);
        groupBox6.Controls.Add(txbPhone);
        groupBox6.Controls.Add(label10);
        groupBox6.Controls.Add(txbEmail);
        groupBox6.Controls.Add(label6);
        groupBox6.Controls.Add(txbLastName);
        groupBox6.Controls.Add(label5);
        groupBox6.Controls.Add(txbFirstName);
        groupBox6.Controls.Add(label4);
        groupBox6.Controls.Add(txbUsername);
        groupBox6.Location = new Point(112, 355);
        groupBox6.Name = "groupBox6";
        groupBox6.Size = new Size(628, 112);
        groupBox6.TabIndex = 83;
        groupBox6.TabStop = false;
        groupBox6.Text = "Datos de Usuario";
        // 
        // btnChangeUserData
        // 
        btnChangeUserData.Location = new Point(446, 54);
        btnChangeUserData.Name = "btnChangeUserData";
        btnChangeUserData.Size = new Size(76, 52);
        btnChangeUserData.TabIndex = 117;
        btnChangeUserData.Text = "Cambiar Datos";
        btnChangeUserData.UseVisualStyleBackColor = true;
        btnChangeUserData.Click += btnChangeUserData_Click;
        // 
        // btnChangeUserPassword
        // 
        btnChangeUserPassword.Location = new Point(528, 54);
        btnChangeUserPassword.Name = "btnChangeUserPassword";
        btnChangeUserPassword.Size = new Size(94, 52);
        btnChangeUserPassword.TabIndex = 108;
        btnChangeUserPassword.Text = "Cambiar Contraseña";
        btnChangeUserPassword.UseVisualStyleBackColor = true;
        btnChangeUserPassword.Click += btnChangeUserPassword_Click;
        // 
        // label11
        // 
        label11.AutoSize = true;
        label11.Location = new Point(293, 54);
        label11.Name = "label11";
        label11.Size = new Size(53, 15);
        label11.TabIndex = 116;
        label11.Text = "Telefono";
        // 
        // txbPhone
        // 
        txbPhone.Location = new Point(352, 51);
        txbPhone.MaxLength = 24;
        txbPhone.Name = "txbPhone";
        txbPhone.Size = new Size(88, 23);
        txbPhone.TabIndex = 115;
        // 
        // label10
        // 
        label10.AutoSize = true;
        label10.Location = new Point(303, 25);
        label10.Name = "label10";
        label10.Size = new Size(43, 15);
        label10.TabIndex = 114;
        label10.Text = "Correo";
        // 
        // txbEmail
        // 
        txbEmail.Location = new Point(352, 22);
        txbEmail.MaxLength = 24;
        txbEmail.Name = "txbEmail";
        txbEmail.Size = new Size(270, 23);
        txbEmail.TabIndex = 113;
        // 
        // label6
        // 
        label6.AutoSize = true;
        label6.Location = new Point(15, 83);
        label6.Name = "label6";
        label6.Size = new Size(64, 15);
        label6.TabIndex = 112;
        label6.Text = "Apellido(s)";
        // 
        // txbLastName
        // 
        txbLastName.Location = new Point(85, 80);
        txbLastName.MaxLength = 24;
        txbLastName.Name = "txbLastName";
        txbLastName.Size = new Size(191, 23);
        txbLastName.TabIndex = 111;
        // 
        // label5
        // 
        label5.AutoSize = true;
        label5.Location = new Point(16, 54);
        label5.Name = "label5";
        label5.Size = new Size(64, 15);
        label5.TabIndex = 110;
        label5.Text = "Nombre(s)";
        // 
        // txbFirstName
        // 
        txbFirstName.Location = new Point(85, 51);
        txbFirstName.MaxLength = 24;
        txbFirstName.Name = "txbFirstName";
        txbFirstName.Size = new Size(191, 23);
        txbFirstName.TabIndex = 109;
        // 
        // label4
        // 
        label4.AutoSize = true;
        label4.Location = new Point(16, 25);
        label4.Name = "label4";
        label4.Size = new Size(47, 15);
        label4.TabIndex = 108;
        label4.Text = "Usuario";
        // 
        // txbUsername
        // 
        txbUsername.Location = new Point(69, 22);
        txbUsername.MaxLength = 24;
        txbUsername.Name = "txbUsername";
        txbUsername.ReadOnly = true;
        txbUsername.Size = new Size(207, 23);
        txbUsername.TabIndex = 107;
        // 
        // groupBox3
        // 
        groupBox3.Controls.Add(ChkAutoAddDietTypes);
        groupBox3.Controls.Add(ChkDebugMode);
        groupBox3.Controls.Add(chkUseMod);
        groupBox3.Controls.Add(ChkAutoAddMeals);
        groupBox3.Controls.Add(ChkEnableNewDietTypes);
        groupBox3.Controls.Add(ChkEnableNewMeals);
        groupBox3.Location = new Point(112, 187);
        groupBox3.Name = "groupBox3";
        groupBox3.Size = new Size(628, 162);
        groupBox3.TabIndex = 107;
        groupBox3.TabStop = false;
        groupBox3.Text = "Opciones";
        // 
        // ChkAutoAddDietTypes
        // 
        ChkAutoAddDietTypes.AutoSize = true;
        ChkAutoAddDietTypes.Location = new Point(45, 22);
        ChkAutoAddDietTypes.Name = "ChkAutoAddDietTypes";
        ChkAutoAddDietTypes.Size = new Size(344, 19);
        ChkAutoAddDietTypes.TabIndex = 84;
        ChkAutoAddDietTypes.Text = "Añadir automáticamente nuevos Tipos de Dieta desde Assist";
        ChkAutoAddDietTypes.UseVisualStyleBackColor = true;
        ChkAutoAddDietTypes.CheckedChanged += ChkAutoAddDietTypes_CheckedChanged;
        // 
        // ChkDebugMode
        // 
        ChkDebugMode.AutoSize = true;
        ChkDebugMode.Location = new Point(435, 22);
        ChkDebugMode.Name = "ChkDebugMode";
        ChkDebugMode.Size = new Size(122, 19);
        ChkDebugMode.TabIndex = 102;
        ChkDebugMode.Text = "Modo Depuracion";
        ChkDebugMode.UseVisualStyleBackColor = true;
        ChkDebugMode.CheckedChanged += ChkDebugMode_CheckedChanged;
        // 
        // chkUseMod
        // 
        chkUseMod.AutoSize = true;
        chkUseMod.Location = new Point(45, 134);
        chkUseMod.Name = "chkUseMod";
        chkUseMod.Size = new Size(306, 19);
        chkUseMod.TabIndex = 88;
        chkUseMod.Text = "Usar modificadores en productos de menus de dietas";
        chkUseMod.UseVisualStyleBackColor = true;
        // 
        // ChkAutoAddMeals
        // 
        ChkAutoAddMeals.AutoSize = true;
        ChkAutoAddMeals.Location = new Point(45, 79);
        ChkAutoAddMeals.Name = "ChkAutoAddMeals";
        ChkAutoAddMeals.Size = new Size(323, 19);
        ChkAutoAddMeals.TabIndex = 85;
        ChkAutoAddMeals.Text = "Añadir automáticamente nuevos Alimentos desde Assist";
        ChkAutoAddMeals.UseVisualStyleBackColor = true;
        ChkAutoAddMeals.CheckedChanged += ChkAutoAddMeals_CheckedChanged;
        // 
        // ChkEnableNewDietTypes
        // 
        ChkEnableNewDietTypes.AutoSize = true;
        ChkEnableNewDietTypes.Location = new Point(68, 45);
        ChkEnableNewDietTypes.Name = "ChkEnableNewDietTypes";
        ChkEnableNewDietTypes.Size = new Size(213, 19);
        ChkEnableNewDietTypes.TabIndex = 86;
        ChkEnableNewDietTypes.Text = "Crear como habilitados por defecto";
        ChkEnableNewDietTypes.UseVisualStyleBackColor = true;
        // 
        // ChkEnableNewMeals
        // 
        ChkEnableNewMeals.AutoSize = true;
        ChkEnableNewMeals.Location = new Point(68, 104);
        ChkEnableNewMeals.Name = "ChkEnableNewMeals";
        ChkEnableNewMeals.Size = new Size(213, 19);
        ChkEnableNewMeals.TabIndex = 87;
        ChkEnableNewMeals.Text = "Crear como habilitados por defecto";
        ChkEnableNewMeals.UseVisualStyleBackColor = true;
        // 
        // btnAuditDb
        // 
        btnAuditDb.Location = new Point(757, 214);
        btnAuditDb.Name = "btnAuditDb";
        btnAuditDb.Size = new Size(96, 52);
        btnAuditDb.TabIndex = 108;
        btnAuditDb.Text = "Auditoría BD";
        btnAuditDb.UseVisualStyleBackColor = true;
        btnAuditDb.Click += btnAuditDb_Click;
        // 
        // BtnLogs
        // 
        BtnLogs.Location = new Point(757, 153);
        BtnLogs.Name = "BtnLogs";
        BtnLogs.Size = new Size(96, 52);
        BtnLogs.TabIndex = 101;
        BtnLogs.Text = "Bitacoras";
        BtnLogs.UseVisualStyleBackColor = true;
        BtnLogs.Click += BtnLogs_Click;
        // 
        // groupBox1
        // 
        groupBox1.Controls.Add(ChkUseDietClientPerPlu);
        groupBox1.Controls.Add(btnSendAssistDataToApi);
        groupBox1.Controls.Add(btnGetAssistDataFromApi);
        groupBox1.Controls.Add(cmbSalesType);
        groupBox1.Controls.Add(cmbServer);
        groupBox1.Controls.Add(cmbPos);
        groupBox1.Controls.Add(label2);
        groupBox1.Controls.Add(txbOrderPrefix);
        groupBox1.Controls.Add(label20);
        groupBox1.Controls.Add(label1);
        groupBox1.Controls.Add(label3);
        groupBox1.Location = new Point(112, 86);
        groupBox1.Name = "groupBox1";
        groupBox1.Size = new Size(628, 95);
        groupBox1.TabIndex = 100;
        groupBox1.TabStop = false;
        groupBox1.Text = "Ordenes a Pdv";
        // 
        // ChkUseDietClientPerPlu
        // 
        ChkUseDietClientPerPlu.AutoSize = true;
        ChkUseDietClientPerPlu.Location = new Point(16, 58);
        ChkUseDietClientPerPlu.Name = "ChkUseDietClientPerPlu";
        ChkUseDietClientPerPlu.Size = new Size(224, 19);
        ChkUseDietClientPerPlu.TabIndex = 103;
        ChkUseDietClientPerPlu.Text = "Envia Datos de Cuenta y Dieta por plu";
        ChkUseDietClientPerPlu.UseVisualStyleBackColor = true;
        // 
        // btnSendAssistDataToApi
        // 
        btnSendAssistDataToApi.Location = new Point(435, 49);
        btnSendAssistDataToApi.Name = "btnSendAssistDataToApi";
        btnSendAssistDataToApi.Size = new Size(125, 35);
        btnSendAssistDataToApi.TabIndex = 106;
        btnSendAssistDataToApi.Text = "Enviar Datos a API";
        btnSendAssistDataToApi.UseVisualStyleBackColor = true;
        btnSendAssistDataToApi.Click += btnSendAssistDataToApi_Click;
        // 
        // btnGetAssistDataFromApi
        // 
        btnGetAssistDataFromApi.Location = new Point(299, 49);
        btnGetAssistDataFromApi.Name = "btnGetAssistDataFromApi";
        btnGetAssistDataFromApi.Size = new Size(125, 35);
        btnGetAssistDataFromApi.TabIndex = 103;
        btnGetAssistDataFromApi.Text = "Leer Datos desde API";
        btnGetAssistDataFromApi.UseVisualStyleBackColor = true;
        btnGetAssistDataFromApi.Click += btnGetAssistDataFromApi_Click;
        // 
        // cmbSalesType
        // 
        cmbSalesType.DropDownStyle = ComboBoxStyle.DropDownList;
        cmbSalesType.DropDownWidth = 180;
        cmbSalesType.FormattingEnabled = true;
        cmbSalesType.Location = new Point(528, 21);
        cmbSalesType.Name = "cmbSalesType";
        cmbSalesType.Size = new Size(32, 23);
        cmbSalesType.TabIndex = 105;
        // 
        // cmbServer
        // 
        cmbServer.DropDownStyle = ComboBoxStyle.DropDownList;
        cmbServer.DropDownWidth = 370;
        cmbServer.FormattingEnabled = true;
        cmbServer.Location = new Point(388, 21);
        cmbServer.Name = "cmbServer";
        cmbServer.Size = new Size(52, 23);
        cmbServer.TabIndex = 104;
        // 
        // cmbPos
        // 
        cmbPos.DropDownStyle = ComboBoxStyle.DropDownList;
        cmbPos.DropDownWidth = 340;
        cmbPos.FormattingEnabled = true;
        cmbPos.Location = new Point(274, 21);
        cmbPos.Name = "cmbPos";
        cmbPos.Size = new Size(40, 23);
        cmbPos.TabIndex = 103;
        // 
        // label2
        // 
        label2.AutoSize = true;
        label2.Location = new Point(69, 24);
        label2.Name = "label2";
        label2.Size = new Size(41, 15);
        label2.TabIndex = 93;
        label2.Text = "Prefijo";
        // 
        // txbOrderPrefix
        // 
        txbOrderPrefix.Location = new Point(111, 21);
        txbOrderPrefix.MaxLength = 24;
        txbOrderPrefix.Name = "txbOrderPrefix";
        txbOrderPrefix.Size = new Size(94, 23);
        txbOrderPrefix.TabIndex = 92;
        txbOrderPrefix.Text = "Assist";
        // 
        // label20
        // 
        label20.AutoSize = true;
        label20.Location = new Point(459, 24);
        label20.Name = "label20";
        label20.Size = new Size(63, 15);
        label20.TabIndex = 97;
        label20.Text = "Tipo venta";
        // 
        // label1
        // 
        label1.AutoSize = true;
        label1.Location = new Point(336, 24);
        label1.Name = "label1";
        label1.Size = new Size(46, 15);
        label1.TabIndex = 89;
        label1.Text = "Mesero";
        // 
        // label3
        // 
        label3.AutoSize = true;
        label3.Location = new Point(215, 24);
        label3.Name = "label3";
        label3.Size = new Size(53, 15);
        label3.TabIndex = 91;
        label3.Text = "Terminal";
        // 
        // lblGuid
        // 
        lblGuid.BorderStyle = BorderStyle.FixedSingle;
        lblGuid.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
        lblGuid.Location = new Point(769, 451);
        lblGuid.Name = "lblGuid";
        lblGuid.Size = new Size(190, 16);
        lblGuid.TabIndex = 83;
        lblGuid.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        // 
        // groupBox4
        // 
        groupBox4.Controls.Add(label16);
        groupBox4.Controls.Add(txbPdvWebApi);
        groupBox4.Location = new Point(112, 20);
        groupBox4.Name = "groupBox4";
        groupBox4.Size = new Size(628, 60);
        groupBox4.TabIndex = 82;
        groupBox4.TabStop = false;
        groupBox4.Text = "Conexion WebApi Pdv";
        // 
        // label16
        // 
        label16.AutoSize = true;
        label16.Location = new Point(45, 26);
        label16.Name = "label16";
        label16.Size = new Size(67, 15);
        label16.TabIndex = 71;
        label16.Text = "Url WebApi";
        // 
        // txbPdvWebApi
        // 
        txbPdvWebApi.Location = new Point(118, 23);
        txbPdvWebApi.Name = "txbPdvWebApi";
        txbPdvWebApi.Size = new Size(355, 23);
        txbPdvWebApi.TabIndex = 70;
        txbPdvWebApi.Text = "https://pdv-api.example";
        // 
        // btnReadCfg
        // 
        btnReadCfg.Location = new Point(757, 28);
        btnReadCfg.Name = "btnReadCfg";
        btnReadCfg.Size = new Size(96, 52);
        btnReadCfg.TabIndex = 79;
        btnReadCfg.Text = "Leer Configuracion";
        btnReadCfg.UseVisualStyleBackColor = true;
        btnReadCfg.Click += btnReadCfg_Click;
        // 
        // btnSaveCfg
        // 
        btnSaveCfg.Location = new Point(757, 89);
        btnSaveCfg.Name = "btnSaveCfg";
        btnSaveCfg.Size = new Size(96, 52);
        btnSaveCfg.TabIndex = 78;
        btnSaveCfg.Text = "Guardar Configuracion";
        btnSaveCfg.UseVisualStyleBackColor = true;
        btnSaveCfg.Click += btnSaveCfg_Click;
        // 
        // LblLoggedRole
        // 
        LblLoggedRole.BorderStyle = BorderStyle.FixedSingle;
        LblLoggedRole.Location = new Point(227, 5);
        LblLoggedRole.Name = "LblLoggedRole";
        LblLoggedRole.Size = new Size(50, 16);
        LblLoggedRole.TabIndex = 9;
        LblLoggedRole.Text = "role";
        LblLoggedRole.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // LblVer
        // 
        LblVer.BorderStyle = BorderStyle.FixedSingle;
        LblVer.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
        LblVer.Location = new Point(865, 5);
        LblVer.Name = "LblVer";
        LblVer.Size = new Size(111, 16);
        LblVer.TabIndex = 3;
        LblVer.Text = "v1.24.25000.999";
        LblVer.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        LblVer.DoubleClick += LblVer_DoubleClick;
        // 
        // LblLoggedUsername
        // 
        LblLoggedUsername.BorderStyle = BorderStyle.FixedSingle;
        LblLoggedUsername.Location = new Point(7, 5);
        LblLoggedUsername.Name = "LblLoggedUsername";
        LblLoggedUsername.Size = new Size(218, 16);
        LblLoggedUsername.TabIndex = 8;
        LblLoggedUsername.Text = "username";
        LblLoggedUsername.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // BtnCatReload
        // 
        BtnCatReload.Location = new Point(812, 9);
        BtnCatReload.Name = "BtnCatReload";
        BtnCatReload.Size = new Size(75, 24);
        BtnCatReload.TabIndex = 9;
        BtnCatReload.Text = "Recargar Catalogos";
        BtnCatReload.UseVisualStyleBackColor = true;
        BtnCatReload.Click += BtnCatReload_Click;
        // 
        // btnAssistTask
        // 
        btnAssistTask.Location = new Point(757, 273);
        btnAssistTask.Name = "btnAssistTask";
        btnAssistTask.Size = new Size(96, 52);
        btnAssistTask.TabIndex = 109;
        btnAssistTask.Text = "Tareas Programadas";
        btnAssistTask.UseVisualStyleBackColor = true;
        // 
        // FrmMain
        // 
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(984, 555);
        Controls.Add(BtnCatReload);
        Controls.Add(splitContainer1);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        Icon = (Icon)resources.GetObject("$this.Icon");
        MaximizeBox = false;
        Name = "FrmMain";
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Ordenes Cuartos a Pdv";
        FormClosing += FrmMain_FormClosing;
        Load += FrmMain_Load;
        splitContainer1.Panel1.ResumeLayout(false);
        splitContainer1.Panel2.ResumeLayout(false);
        ((ISupportInitialize)splitContainer1).EndInit();
        splitContainer1.ResumeLayout(false);
        tabControl1.ResumeLayout(false);
        tabOrdenes.ResumeLayout(false);
        tabOrdenes.PerformLayout();
        ((ISupportInitialize)dgvOrdersSolvelin).EndInit();
        tabDietas.ResumeLayout(false);
        tabDietas.PerformLayout();
        groupBox5.ResumeLayout(false);
        ((ISupportInitialize)dgvDietMenuSchedules).EndInit();
        groupBox2.ResumeLayout(false);
        ((ISupportInitialize)dgvDietMenus).EndInit();
        tabConfiguracion.ResumeLayout(false);
        groupBox6.ResumeLayout(false);
        groupBox6.PerformLayout();
        groupBox3.ResumeLayout(false);
        groupBox3.PerformLayout();
        groupBox1.ResumeLayout(false);
        groupBox1.PerformLayout();
        groupBox4.ResumeLayout(false);
        groupBox4.PerformLayout();
        ResumeLayout(false);
    }

    private IContainer components = null;
    private SplitContainer splitContainer1;
    private Button BtnCat;
    private TabControl tabControl1;
    private TabPage tabOrdenes;
    private Button btnDietSheetPdf;
    private Button btnReadFile;
    private CheckBox ChkSendAll;
    private Label lblMeal;
    private Button btnSendToApi;
    private Label lblCount;
    private Button BtnAll;
    private Button btnDinning;
    private Button BtnLunch;
    private Button btnBreakfast;
    private DataGridView dgvOrdersSolvelin;
    private TabPage tabDietas;
    private Label lblDietMenuName;
    private CheckBox ChkEnabled;
    private Label label7;
    private TextBox txbDietMenuScheduleName;
    private Label label9;
    private Label label8;
    private Button btnAddSchedule;
    private DateTimePicker dtpEnd;
    private DateTimePicker dtpStart;
    private GroupBox groupBox5;
    private Button BtnShowDietMenuSchedule;
    private Button btnDelDietMenuSchedule;
    private Label lblDietMenuScheduleId;
    private Button btnNewDietMenuSchedule;
    private Label lblDietMenuId;
    private Label lblCountDietMenuSchedules;
    private DataGridView dgvDietMenuSchedules;
    private GroupBox groupBox2;
    private Button BtnShowDiet;
    private Label lblCountDietMenus;
    private DataGridView dgvDietMenus;
    private Button BtnAddDiet;
    private TabPage tabConfiguracion;
    private GroupBox groupBox6;
    private Button btnChangeUserData;
    private Button btnChangeUserPassword;
    private Label label11;
    private TextBox txbPhone;
    private Label label10;
    private TextBox txbEmail;
    private Label label6;
    private TextBox txbLastName;
    private Label label5;
    private TextBox txbFirstName;
    private Label label4;
    private TextBox txbUsername;
    private GroupBox groupBox3;
    private CheckBox ChkAutoAddDietTypes;
    private CheckBox ChkDebugMode;
    private CheckBox chkUseMod;
    private CheckBox ChkAutoAddMeals;
    private CheckBox ChkEnableNewDietTypes;
    private CheckBox ChkEnableNewMeals;
    private Button btnAuditDb;
    private Button BtnLogs;
    private GroupBox groupBox1;
    private CheckBox ChkUseDietClientPerPlu;
    private Button btnSendAssistDataToApi;
    private Button btnGetAssistDataFromApi;
    private ComboBox cmbSalesType;
    private ComboBox cmbServer;
    private ComboBox cmbPos;
    private Label label2;
    private TextBox txbOrderPrefix;
    private Label label20;
    private Label label1;
    private Label label3;
    private Label lblGuid;
    private GroupBox groupBox4;
    private Label label16;
    private TextBox txbPdvWebApi;
    private Button btnReadCfg;
    private Button btnSaveCfg;
    private Label LblLoggedRole;
    private Label LblVer;
    private Label LblLoggedUsername;
    private Button BtnCatReload;
    private Button btnAssistTask;
}
