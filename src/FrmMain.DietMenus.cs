using System.Data;
using Microsoft.Extensions.DependencyInjection;
using Serilog;


namespace BelteLor;

public partial class FrmMain : Form
{
    // ================ DIETAS

    private async Task FetchDietMenus()
    {
        // VALIDAR ARCHIVO DE CONFIGURACION
        if (_varGlobals.GlobalSettingsFile == false)
            return;

        // VALIDAR QUE **EL API LOCAL ESTE SALUDABLE**
        if (_varGlobals.GlobalIsWebApiHealthy == false)
            return;

        // A fresh table is set first so that a failed fetch leaves an empty catalog instead of the
        // previous one.
        _varGlobals.DtCatDietMenus = new DataTable();
        try
        {
            _varGlobals.DtCatDietMenus = await _subsFunctions.FetchDietMenusAsync();

            _varGlobals.BsCatDietMenus.DataSource = _varGlobals.DtCatDietMenus;

            // GARANTIZAR COLUMNAS Y SORT DE DATA SOURCE
            if (_varGlobals.DtCatDietMenus.Columns.Contains("dietmenuname"))
                _varGlobals.BsCatDietMenus.Sort = "DietMenuName ASC";

            // EnsureColumns runs after the sort so the grid always has these columns even when the
            // service returns none.
            _subsFunctions.EnsureColumns(_varGlobals.DtCatDietMenus, _varGlobals.BsCatDietMenus,
                ("DietMenuId", typeof(int)),
                ("DietMenuName", typeof(string)),
                ("DietMenuDescription", typeof(string)),
                ("DietMenuIsEnabled", typeof(int)));

            // APLICAR FORMATO DE COLUMNAS, BSG OBTENIDO DESDE PROPIEDAD .TAG
            _subsFunctions.DgvFormat(dgvDietMenus, true);

            // PASAR DATA A DGV POR MEDIO DEL BSG
            dgvDietMenus.DataSource = _varGlobals.BsCatDietMenus;

            // Formatting is applied again after binding, because binding regenerates the grid
            // columns.
            _subsFunctions.DgvFormat(dgvDietMenus, true);

            // ACTUALIZAR CONTADOR DE REGISTROS EN LABEL LBLCOUNT
            lblCountDietMenus.Text = dgvDietMenus.RowCount.ToString("N0");
        }
        catch (Exception ex)
        {
            // Errors are only logged; the grid keeps whatever it was bound to before.
            Log.Warning("Error al leer Catalogo Menus de Dietas - {ex}", ex.Message);
        }
    }

    private async Task FetchDietMenuSchedules()
    {
        // VALIDAR ARCHIVO DE CONFIGURACION
        if (_varGlobals.GlobalSettingsFile == false)
            return;

        // VALIDAR QUE **EL API LOCAL ESTE SALUDABLE**
        if (_varGlobals.GlobalIsWebApiHealthy == false)
            return;


        // Same reset as for the menus, so a failed fetch leaves an empty schedule table.
        _varGlobals.DtCatDietMenuSchedules = new DataTable();
        try
        {

            _varGlobals.DtCatDietMenuSchedules = await _subsFunctions.FetchDietMenuSchedulesCatalogAsync();
            _varGlobals.BsCatDietMenuSchedules.DataSource = _varGlobals.DtCatDietMenuSchedules;

            // GARANTIZAR COLUMNAS Y SORT DE DATA SOURCE
            if (_varGlobals.DtCatDietMenuSchedules.Columns.Contains("dietMenuScheduleId"))
                _varGlobals.BsCatDietMenuSchedules.Sort = "DietMenuScheduleId ASC";

            // These columns are read by name and by position in the save, select and overlap code.
            _subsFunctions.EnsureColumns(_varGlobals.DtCatDietMenuSchedules, _varGlobals.BsCatDietMenuSchedules,
                ("DietMenuScheduleId", typeof(int)),
                ("DietMenuScheduleName", typeof(string)),
                ("DietMenuId", typeof(int)),
                ("DietMenuName", typeof(string)),
                ("StartDate", typeof(DateTime)),
                ("EndDate", typeof(DateTime)),
                ("DietMenuScheduleIsEnabled", typeof(int)));

            // APLICAR FORMATO DE COLUMNAS, BSG OBTENIDO DESDE PROPIEDAD .TAG
            _subsFunctions.DgvFormat(dgvDietMenuSchedules, true);

            // PASAR DATA A DGV POR MEDIO DEL BSG
            dgvDietMenuSchedules.DataSource = _varGlobals.BsCatDietMenuSchedules;

            _subsFunctions.DgvFormat(dgvDietMenuSchedules, true);

            // ACTUALIZAR CONTADOR DE REGISTROS EN LABEL LBLCOUNT
            lblCountDietMenuSchedules.Text = dgvDietMenuSchedules.RowCount.ToString("N0");
        }
        catch (Exception ex)
        {
            Log.Warning("Error al leer Catalogo Programacion de Menus de Dietas - {ex}", ex.Message);
        }
    }

    private async Task FetchDietMenuDetails()
    {
        // VALIDAR ARCHIVO DE CONFIGURACION
        if (_varGlobals.GlobalSettingsFile == false)
            return;

        // VALIDAR QUE **EL API LOCAL ESTE SALUDABLE**
        if (_varGlobals.GlobalIsWebApiHealthy == false)
            return;


        // A fresh list is set first so a failed fetch leaves no stale details.
        _varGlobals.LstDietMenusDetails = new List<AssistDietMenuDetail>();
        try
        {
            _varGlobals.LstDietMenusDetails = await _subsFunctions.FetchDietMenuDetailsAsync();

            _varGlobals.BsDietMenusDetails.DataSource = _varGlobals.LstDietMenusDetails;

            // The sort is only set when the list has items, and only where the source can sort (a
            // List<T> can't).
            if (_varGlobals.LstDietMenusDetails != null && _varGlobals.LstDietMenusDetails.Count > 0
                && _varGlobals.BsDietMenusDetails.SupportsSorting)
                _varGlobals.BsDietMenusDetails.Sort = "DietMenuId ASC";
        }
        catch (Exception ex)
        {
            Log.Warning("Error al leer Catalogo Detalles de Menus de Dietas - {ex}", ex.Message);
        }
    }

    private async void BtnAddDiet_Click(object sender, EventArgs e)
    {
        try
        {
            // LLAMAR AL FORM DE DIETAS
            var frm = _serviceProvider.GetRequiredService<FrmDiets_v1>();
            // ShowDialog blocks until the diets form closes, so the save and reload below see its
            // changes.
            frm.ShowDialog();

            // REFRESCAR PdvPluRoot
            _pdvPluRoot = _varGlobals.GlobalFilterRoot;

            // GUARDAR DATOS
            SaveData(silent: true);

            // REFRESCAR DGVS
            await LoadCatalogs(withLoadDelay: false);


        }
        catch
        {
            // IGNORED
        }
    }

    private async void btnAddSchedule_Click(object sender, EventArgs e)
    {
        try
        {
            await AddDietSchedule();
        }
        catch
        {
            // IGNORED
        }
    }

    private async Task AddDietSchedule()
    {
        try
        {
            // OBTENER VARIABLES
            _ = int.TryParse(lblDietMenuScheduleId.Text, out var dietmenuscheduleid);
            DateTime start = dtpStart.Value;
            DateTime end = dtpEnd.Value;
            int enabled = (ChkEnabled.Checked == true) ? 1 : 0;

            // VALIDAR DiasTraslapados
            // EN CASO DE SER RECORD NUEVO, TRAERA EL PRIMERO QUE SE TRASLAPE
            // EN CASO DE SER ACTUALIZACIÓN, SOLO REVISARA DENTRO DE LAS FECHAS DEL FILTRO DE UPDATE
            int? idTraslapado = RangoTraslapado(_varGlobals.DtCatDietMenuSchedules, start, end, dietmenuscheduleid);

            // LEVANTAR ADVERTENCIA
            if (idTraslapado != null)
            {
                // In silent mode or when started minimized the overlap is refused without any
                // message, so the caller only sees that nothing was saved.
                if (IsSilentMode == false && _varGlobals.GlobalStartMinimized == false)
                    System.Windows.Forms.MessageBox.Show(
                                "El rango de fechas se traslapa con uno existente." +
                                Environment.NewLine + Environment.NewLine +
                                idTraslapado
                                , "Error"
                                , MessageBoxButtons.OK
                                , MessageBoxIcon.Warning);

                // Returning here means SaveDietMenuSchedule never runs, so neither the web service
                // nor the local table changes.
                return;
            }

            // **-------   CREAR/ACTUALIZAR MENÚ DE DIETA DEL DÍA   -------** //
            // A refused save keeps the selections, and with them the inputs, as they were.
            if (!await SaveDietMenuSchedule(dietmenuscheduleid, start, end, enabled))
                return;

            // BORRAR SELECCIONES DE DGV
            dgvDietMenus.ClearSelection();
            dgvDietMenuSchedules.ClearSelection();
        }
        catch (Exception ex)
        {
            if (IsSilentMode == false && _varGlobals.GlobalStartMinimized == false)
                System.Windows.Forms.MessageBox.Show(ex.Message);
        }
    }

    public async Task<bool> SaveDietMenuSchedule(int dietmenuid, DateTime start, DateTime end, int enabled)
    {
        try
        {
            // A range whose end is not after its start is refused before anything is posted, and
            // false is returned without a message.
            if (end <= start)
                return false;

            // OBTENER VARIABLES
            _ = int.TryParse(lblDietMenuScheduleId.Text, out var dietmenuscheduleid);
            // An empty schedule id label parses to 0, which marks the record as new; any other
            // value is sent as an update of that id.
            var isNewRecord = dietmenuscheduleid == 0;

            var plan = new AssistDietMenuSchedule
            {
                DietMenuScheduleId = dietmenuscheduleid,
                DietMenuScheduleName = txbDietMenuScheduleName.Text,
                DietMenuId = int.Parse(lblDietMenuId.Text),
                DietMenuName = lblDietMenuName.Text,
                StartDate = start,
                EndDate = end,
                DietMenuScheduleIsEnabled = enabled,
            };

            // POST A WEBAPI ASSISTCONTROLLER
            var response = await _httpRequestsClient.PostDietMenuSchedulesCatalogAsync(plan);

            // A failed post or one with no data is reported like an error, and the inputs stay.
            if (response.Success is not true || response.Data is not { Count: > 0 })
                throw new InvalidOperationException(response.ErrorMessage ?? "el servidor no devolvió la programación");

            // RESPUESTA OBTENIDA DESDE WEBAPI, REASIGNAR DataTable A DGV
            if (response.Success is true)
            {
                // VALIDAR DATOS
                if (response.Data is { Count: > 0 })
                {
                    // REFRESCAR LAS CATEGORIAS QUE SE ACABARON DE RECIBIR RESPUESTA DE WEBAPI
                    foreach (var cat in response.Data)
                    {
                        // New records are appended to the bound DataTable so the grid shows the id
                        // assigned by the web service; updates rewrite the matching grid cells in
                        // place instead.
                        if (isNewRecord is true)
                        {
                            // AGREGAR INTERACTIVAMENTE EL DET_CAT SELECCIONADO
                            var row = ((DataTable)_varGlobals.BsCatDietMenuSchedules.DataSource).NewRow();
                            // These column names must match those guaranteed by EnsureColumns in
                            // FetchDietMenuSchedules, or the assignment throws.
                            row["DietMenuScheduleId"] = cat.DietMenuScheduleId;
                            row["DietMenuScheduleName"] = cat.DietMenuScheduleName;
                            row["DietMenuId"] = cat.DietMenuId;
                            row["DietMenuName"] = cat.DietMenuName;
                            row["StartDate"] = cat.StartDate;
                            row["EndDate"] = cat.EndDate;
                            row["DietMenuScheduleIsEnabled"] = cat.DietMenuScheduleIsEnabled;

                            ((DataTable)_varGlobals.BsCatDietMenuSchedules.DataSource).Rows.Add(row);
                        }
                        else
                        {
                            // RECORRER FILAS DE LA GRILLA
                            foreach (DataGridViewRow r in dgvDietMenuSchedules.Rows)
                            {
                                // VALIDAR SI ES EL MISMO REGISTRO PARA ACTUALIZAR DATOS DEL DGV
                                if (Convert.ToInt32(r.Cells["DietMenuScheduleId"].Value) == cat.DietMenuScheduleId)
                                {
                                    // Only rows whose id matches the returned record are changed;
                                    // if no row matches, the grid is left as it was.
                                    r.Cells["DietMenuScheduleName"].Value = cat.DietMenuScheduleName;
                                    r.Cells["DietMenuId"].Value = cat.DietMenuId;
                                    r.Cells["DietMenuName"].Value = cat.DietMenuName;
                                    r.Cells["StartDate"].Value = cat.StartDate;
                                    r.Cells["EndDate"].Value = cat.EndDate;
                                    r.Cells["DietMenuScheduleIsEnabled"].Value = cat.DietMenuScheduleIsEnabled;
                                }
                            }
                        }
                    }
                }
            }

            // LIMPIAR VARIABLES
            ClearDietMenuSchedules();

            // BORRAR SELECCIONES DE DGV
            dgvDietMenuSchedules.ClearSelection();
            dgvDietMenus.ClearSelection();

            // True only when the web service saved the record and sent it back.
            return true;
        }
        catch (Exception ex)
        {
            if (IsSilentMode == false && _varGlobals.GlobalStartMinimized == false)
                System.Windows.Forms.MessageBox.Show($"Error al grabar programacion de menu de dieta - {ex.Message}");

            Log.Error(ex, "Error al grabar programacion de menu de dieta - {ex}", ex.Message);

            return false;
        }
    }

    private void dgvDietMenuSchedules_SelectionChanged(object sender, EventArgs e)
    {
        // NO EJECUTAR NADA MIENTRAS SE INICIA EL FORM
        if (_isLoading == true)
            return;

        // PREVENIR SELECCÍON INICIAL, CARGAR COMBOS Y A HACER EL PRIMER SELECTION_CHANGED
        if (_preventFirstSelection == true)
        {
            dgvDietMenuSchedules.ClearSelection();
            return;
        }

        if (dgvDietMenuSchedules.SelectedRows.Count <= 0)
        {
            // LIMPIAR VARIABLES
            ClearDietMenuSchedules();

            // BORRAR SELECCIONES DE DGV
            dgvDietMenus.ClearSelection();

            return;
        }

        if (dgvDietMenus.SelectedRows.Count > 0)
            btnAddSchedule.Text = $"          Actualizar\r\n <----------------------\r\n        Programacion";
        else
            btnAddSchedule.Text = $"             Agregar\r\n <----------------------\r\n        Programacion";

        // While this flag is set the clear routines leave the date pickers alone, so the dates
        // loaded from the selected row are not reset to today.
        _disableDtpValues = true;

        // HABILITAR OPCIONES
        btnDelDietMenuSchedule.Enabled = true;

        // The cells are read by position: 0 id, 1 name, 2 menu id, 3 menu name, 4 start, 5 end, 6
        // enabled, matching the column order given to EnsureColumns.
        var dgvrow = dgvDietMenuSchedules.SelectedRows[0];
        lblDietMenuScheduleId.Text = dgvrow.Cells[0].Value?.ToString() ?? "";
        txbDietMenuScheduleName.Text = dgvrow.Cells[1].Value?.ToString() ?? "";
        lblDietMenuId.Text = dgvrow.Cells[2].Value?.ToString() ?? "";
        lblDietMenuName.Text = dgvrow.Cells[3].Value?.ToString() ?? "";

        // Missing dates fall back to a seven day range starting today, the same default used when
        // clearing.
        // A bound empty cell holds DBNull, which takes the fallback too.
        DateTime start = dgvrow.Cells[4].Value is DateTime s ? s : DateTime.Today;
        DateTime end = dgvrow.Cells[5].Value is DateTime en ? en : DateTime.Today.AddDays(6);
        var enabled = dgvrow.Cells[6].Value is int i ? i : 1;

        // HABILITAR CONTROLES
        dtpStart.Enabled = true;
        dtpEnd.Enabled = true;
        // Setting the start fires dtpStart_ValueChanged, which moves the end to start plus six
        // days; the end is set afterwards so the stored end date wins.
        dtpStart.Value = start;
        dtpEnd.Value = end;
        ChkEnabled.Checked = (enabled == 1);
        txbDietMenuScheduleName.Enabled = true;

        // SELECCIONAR LINEA RELEVANTE
        SelectRowByValue(
            dgvDietMenus,
            "DietMenuName",
            dgvrow.Cells[3].Value.ToString(),
            true);

        // The flag is cleared only after the menu grid selection has been synced, so the handlers
        // fired by that selection also keep the loaded dates.
        _disableDtpValues = false;
    }

    // CAMBIOS EN SELECCIÓN DE DGV DIET MENUS
    private async void dgvDietMenus_SelectionChanged(object sender, EventArgs e)
    {
        try
        {
            // NO EJECUTAR NADA MIENTRAS SE INICIA EL FORM
            if (_isLoading == true)
                return;

            // PREVENIR SELECCÍON INICIAL, CARGAR COMBOS Y A HACER EL PRIMER SELECTION_CHANGED
            if (_preventFirstSelection == true)
            {
                dgvDietMenus.ClearSelection();
                return;
            }

            if (dgvDietMenus.SelectedRows.Count <= 0)
            {
                // LIMPIAR VARIABLES
                ClearDietMenu();
                return;
            }

            // The button reads Update when a schedule row is also selected and Add otherwise,
            // matching how AddDietSchedule treats a filled schedule id.
            if (dgvDietMenuSchedules.SelectedRows.Count > 0)
                btnAddSchedule.Text = $"          Actualizar\r\n <----------------------\r\n        Programacion";
            else
                btnAddSchedule.Text = $"             Agregar\r\n <----------------------\r\n        Programacion";

            var dgvrow = dgvDietMenus.SelectedRows[0];
            lblDietMenuId.Text = dgvrow.Cells[0].Value?.ToString() ?? "";
            lblDietMenuName.Text = dgvrow.Cells[1].Value?.ToString() ?? "";

            // HABILITAR CONTROLES
            dtpStart.Enabled = true;
            dtpEnd.Enabled = true;
            btnAddSchedule.Enabled = true;
            ChkEnabled.Enabled = true;

            if (dgvDietMenuSchedules.SelectedRows.Count == 0)
            {
                // Default dates are applied only when no schedule is selected and no schedule is
                // being loaded, so choosing a menu while editing keeps the edited range.
                if(_disableDtpValues == false)
                {
                    DateTime start = DateTime.Today;
                    DateTime end = DateTime.Today;

                    // ASIGNAR FECHAS
                    end = start.AddDays(6);
                    dtpStart.Value = start;
                    dtpEnd.Value = end;
                }
            }

            // HABILITAR CONTROLES
            dtpStart.Enabled = true;
            dtpEnd.Enabled = true;

            // ASIGNAR NOMBRE AL NUEVO PLAN DE MENU DE DIETA
            var dieta = string.Empty;
            var inicio = string.Empty;
            var fin = string.Empty;

            dieta = dgvrow.Cells[1].Value?.ToString() ?? "";
            inicio = dtpStart.Value.ToString("yyyy-MM-dd");
            fin = dtpEnd.Value.ToString("yyyy-MM-dd");
            // The schedule name is built from the menu name and both dates. Example: menu "Blanda"
            // from 2 to 8 of a month gives "Blanda del yyyy-MM-dd al yyyy-MM-dd" with those two
            // dates.
            txbDietMenuScheduleName.Text = dieta + " del " + inicio + " al " + fin;
            txbDietMenuScheduleName.Enabled = true;

            // DESPLEGAR DIETA DE PLAN SELECCIONADO
            var lbl = _frmDisplay;
            // The separate display is only refreshed here when it is already open; opening it is
            // left to the Show button.
            if (lbl == null || lbl.IsDisposed)
                return;

            // PARSEAR DIETMENUID
            if(!int.TryParse(lblDietMenuId.Text,out var dietmenuid))
                return;

            // GET MENU DE DIETA DESDE WEBAPI
            var dietMenu = await _httpRequestsClient.GetDietMenuAsync(dietmenuid.ToString());
            if (dietMenu.Success is false || dietMenu.Data is null || dietMenu.Data.Count == 0)
                return;

            // GET DETALLES DE MENU DE DIETA DESDE WEBAPI
            var detalles = await _httpRequestsClient.GetDietMenuDetailsAsync(dietmenuid.ToString());
            if (detalles.Success is false || detalles.Data is null || detalles.Data.Count == 0)
                return;

            // Only the first menu record and the first detail record are passed to the display.
            _frmDisplay.Activate();
            _frmDisplay.UpdateData(dietMenu.Data[0], detalles.Data[0]);
        }
        catch
        {
            // IGNORED
        }
    }


    private void dgvDietMenuSchedules_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
    {
        // **NUEVO** BLINDAR _isLoading PARA PERMITIRLE EL AJUSTE AUTOMÁTICO DE SELECCIÓN DEL .DGV SOLO EN ESTE METODO
        // DEBIDO QUE EL _isLoading DEBE DE PROTEGER A TODOS LOS EVENTOS QUE SE EJECUTAN DESDE FrmMain_Shown
        var _notWasLoading = false;
        // If loading was not already in progress it is switched on here so the ClearSelection
        // below does not run the selection handlers, then switched back off.
        if (_isLoading == false)
        {
            _notWasLoading = true;
            _isLoading = true;
        }

        // OBTENER PARA BORRAR SELECCIÓN INICIAL
        dgvDietMenuSchedules.ClearSelection();

        // LIMPIAR VARIABLES
        ClearDietMenuSchedules();

        // RESTAURAR `_isLoading` SI LO HABÍAMOS CAMBIADO
        if (_notWasLoading == true)
            _isLoading = false;
    }

    private void dgvDietMenus_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
    {
        // **NUEVO** BLINDAR _isLoading PARA PERMITIRLE EL AJUSTE AUTOMÁTICO DE SELECCIÓN DEL .DGV SOLO EN ESTE METODO
        // DEBIDO QUE EL _isLoading DEBE DE PROTEGER A TODOS LOS EVENTOS QUE SE EJECUTAN DESDE FrmMain_Shown
        var _notWasLoading = false;
        // Same guard as for the schedules grid: selection changes caused by binding are kept from
        // reaching the selection handler.
        if (_isLoading == false)
        {
            _notWasLoading = true;
            _isLoading = true;
        }

        // BORRAR SELECCIÓN INICIAL
        dgvDietMenus.ClearSelection();

        // RESTAURAR `_isLoading` SI LO HABÍAMOS CAMBIADO
        if (_notWasLoading == true)
            _isLoading = false;
    }

    private void ClearDietMenu()
    {
        // LIMPIAR VARIABLES
        lblDietMenuId.Text = "";
        txbDietMenuScheduleName.Clear();

        // DESHABILITAR CONTROLES
        txbDietMenuScheduleName.Enabled = false;
        btnAddSchedule.Enabled = false;
        ChkEnabled.Enabled = false;

        // The dates are only reset when no schedule is being loaded or selected, so a clear fired
        // during selection keeps the dates of the selected schedule.
        if (_disableDtpValues == false && dgvDietMenuSchedules.SelectedRows.Count == 0)
        {
            dtpStart.Value = DateTime.Today;
            dtpEnd.Value = DateTime.Today.AddDays(6);
        }

        // DESHABILITAR CONTROLES
        dtpStart.Enabled = false;
        dtpEnd.Enabled = false;
    }

    private void ClearDietMenuSchedules()
    {
        //DESHABILITAR BOTON DE DELETE
        btnDelDietMenuSchedule.Enabled = false;

        //LIMPIAR VARIABLES
        lblDietMenuScheduleId.Text = "";
        lblDietMenuId.Text = "";
        txbDietMenuScheduleName.Clear();

        // DESHABILITAR CONTROLES
        txbDietMenuScheduleName.Enabled = false;
        btnAddSchedule.Enabled = false;
        ChkEnabled.Enabled = false;

        if (_disableDtpValues == false)
        {
            dtpStart.Value = DateTime.Today;
            dtpEnd.Value = DateTime.Today.AddDays(6);
        }

        // DESHABILITAR CONTROLES
        dtpStart.Enabled = false;
        dtpEnd.Enabled = false;
    }

    private void dtpStart_ValueChanged(object sender, EventArgs e)
    {
        // Raising MinDate first keeps the end picker from holding a date before the new start; the
        // end is then set to six days after the start.
        dtpEnd.MinDate = dtpStart.Value;
        // This assignment also fires dtpEnd_ValueChanged, which rebuilds the name once more with
        // the same values.
        dtpEnd.Value = dtpStart.Value.AddDays(6);

        if (dgvDietMenus.SelectedRows.Count <= 0)
            return;

        // ASIGNAR NOMBRE AL NUEVO PLAN DE MENU DE DIETA
        var dgvrow = dgvDietMenus.SelectedRows[0];
        var dieta = dgvrow.Cells[1].Value?.ToString() ?? "";
        var inicio = dtpStart.Value.ToString("yyyy-MM-dd");
        var fin = dtpEnd.Value.ToString("yyyy-MM-dd");

        txbDietMenuScheduleName.Text = dieta + " del " + inicio + " al " + fin;
    }

    private void dtpEnd_ValueChanged(object sender, EventArgs e)
    {
        if (dgvDietMenus.SelectedRows.Count <= 0)
            return;

        // ASIGNAR NOMBRE AL NUEVO PLAN DE MENU DE DIETA
        var dgvrow = dgvDietMenus.SelectedRows[0];
        var dieta = dgvrow.Cells[1].Value?.ToString() ?? "";
        var inicio = dtpStart.Value.ToString("yyyy-MM-dd");
        var fin = dtpEnd.Value.ToString("yyyy-MM-dd");
        txbDietMenuScheduleName.Text = dieta + " del " + inicio + " al " + fin;
    }

    private void SelectRowByValue(DataGridView dgv, string columnName, string searchValue, bool moveScroll)
    {
        // The current scroll position is kept so it can be restored when the found row should not
        // be scrolled into view.
        var lastFirstDisplayedRow = dgv.FirstDisplayedScrollingRowIndex;
        foreach (DataGridViewRow row in dgv.Rows)
        {
            if (row.Cells[columnName].Value != null &&
                row.Cells[columnName].Value.ToString() == searchValue)
            {
                dgv.ClearSelection();
                row.Selected = true;

                dgv.CurrentCell = row.Cells[columnName];
                if (moveScroll == true)
                    dgv.FirstDisplayedScrollingRowIndex = row.Index;
                else
                    if (lastFirstDisplayedRow >= 0)
                    dgv.FirstDisplayedScrollingRowIndex = lastFirstDisplayedRow;

                // REINICIAR MODO CARGA
                _isLoading = false;

                // PARAR BUCLE
                return;
            }
        }
    }

    private async void btnDelDietMenuSchedule_Click(object sender, EventArgs e)
    {
        try
        {
            if (MessageBox.Show(
                    $"Esta opcion eliminara la programacion de este menu de dieta." +
                    Environment.NewLine +
                    Environment.NewLine +
                    "¿Desea continuar?"
                    , "Eliminar Programacion de menu de dieta"
                    , MessageBoxButtons.YesNo
                    , MessageBoxIcon.Warning)
                == DialogResult.Yes)
            {
                // Loading mode is held during the delete so the selection changes caused by
                // removing the row do not run the selection handlers.
                _isLoading = true;

                if (int.TryParse(lblDietMenuScheduleId.Text, out var dietmenuscheduleid) && _varGlobals.BsCatDietMenuSchedules.DataSource != null)
                {
                    // DELETE A WEBAPI ASSISTCONTROLLER
                    var response = await _httpRequestsClient.DeleteDietMenuSchedulesCatalogAsync(dietmenuscheduleid.ToString());

                    // RESPUESTA OBTENIDA DESDE WEBAPI, REASIGNAR DataTable A DGV
                    if (response.Success is true)
                    {
                        // VALIDAR DATOS
                        if (response.Data is { Count: > 0 })
                        {
                            // ACTUALIZAR EL BINDINGSOURCE DE DGV
                            var dt = (DataTable)_varGlobals.BsCatDietMenuSchedules.DataSource;
                            // The row is removed locally only after the web service confirms the
                            // delete and returns data; otherwise the grid keeps it.
                            var rows = dt.Select("DietMenuScheduleId = " + dietmenuscheduleid.ToString());
                            if (rows.Length != 0)
                                dt.Rows.Remove(rows[0]);

                            // LIMPIAR VARIABLES
                            ClearDietMenuSchedules();

                            // BORRAR SELECCIONES DE DGV
                            dgvDietMenuSchedules.ClearSelection();
                            dgvDietMenus.ClearSelection();

                        }
                    }
                }

                _isLoading = false;
            }
        }
        catch (Exception ex)
        {
            // A failed delete leaves the selection handlers working again.
            _isLoading = false;
            if (IsSilentMode == false && _varGlobals.GlobalStartMinimized == false)
                System.Windows.Forms.MessageBox.Show(ex.Message);

            Log.Error(ex, "btnDelDietMenuSchedule_Click - {ex}", ex.Message);
        }
    }

    private void btnNewDietMenuSchedule_Click(object sender, EventArgs e)
    {
        // Clearing the schedule selection and the id label makes the next save a new record, since
        // an empty id parses to 0.
        btnAddSchedule.Text = $"             Agregar\r\n <----------------------\r\n        Programacion";
        dgvDietMenuSchedules.ClearSelection();
        // The menu row is cleared too, so that picking a menu raises its selection and fills
        // lblDietMenuId.
        dgvDietMenus.ClearSelection();

        // HABILITAR CONTROLES
        btnAddSchedule.Enabled = true;
        dtpStart.Enabled = true;
        dtpEnd.Enabled = true;
        ChkEnabled.Enabled = true;
        txbDietMenuScheduleName.Enabled = true;

        // ASIGNAR VALORES
        txbDietMenuScheduleName.Text = "";
        lblDietMenuId.Text = "";
        lblDietMenuName.Text = "";
        lblDietMenuScheduleId.Text = "";
        // Setting the start also moves the end through dtpStart_ValueChanged; the end is set again
        // here to the same seven day default.
        dtpStart.Value = DateTime.Today;
        dtpEnd.Value = DateTime.Today.AddDays(6);
        ChkEnabled.Checked = true;
    }

    /// <summary>
    /// Primer row con rango traslapado. <br/>
    /// Si idFila esta lleno, encuentra el row con ese id para comparar. <br/>
    /// Si el row esta igual regresa null, y si es diferente hace el mismo trabajo normal.<br/>
    /// Si idFila esta vacio, y encuentra el row con rango traslapado, regresa el Id del rango. <br/>
    /// Si viene vació o no encuentra traslapes retorna Null.
    /// </summary>
    private static int? RangoTraslapado(
        DataTable dt,
        DateTime nuevoStartDate,
        DateTime nuevoEndDate,
        int? idFila = null)
    {
        // COMPARAR PROPIO ROW EN SCHEDULES INICIAL
        if (idFila != null)
        {
            // When updating, the row being edited is looked up first; if its stored start and end
            // equal the new ones, nothing changed in the range and no overlap check is needed.
            var rowWithStartEnd = dt.AsEnumerable()
                .FirstOrDefault(row => row.Field<int>("dietmenuscheduleid") == idFila.Value);
            if (rowWithStartEnd != null)
            {
                var oldStart = rowWithStartEnd.Field<DateTime>("startdate");
                var oldEnd = rowWithStartEnd.Field<DateTime>("enddate");
                if (nuevoStartDate == oldStart && nuevoEndDate == oldEnd)
                    return null;
            }
        }

        // EL WHERE() FILTRA LOS ROWS QUE SE TRASLAPAN, EXCLUYENDO EL PROPIO
        // EL SELECT() DEVUELVE EL ITEM SOLICITADO DE ESE ROW
        // EL FIRSTDEFAULT() TOMA EL PRIMERO EN CASO DE HABER MUCHOS
        // EN CASO DE VIENE VACIO O DE NO ENCONTRAR NADA, FIRSTDEFAULT() DEVUELVE 0
        var id = dt.AsEnumerable()
            .Where(x =>
            {
                // Field<int> and Field<DateTime> throw if these cells hold DBNull, so every
                // schedule row is expected to carry an id and both dates.
                var rowId = x.Field<int>("dietmenuscheduleid");
                var oldStart = x.Field<DateTime>("startdate");
                var oldEnd = x.Field<DateTime>("enddate");

                // The edited schedule is skipped so that it never reports an overlap with its own
                // stored range.
                if (idFila != null && rowId == idFila.Value)
                    return false;

                // The ranges are inclusive at both ends, so two schedules that only share a
                // boundary day still count as overlapping. Example: an existing schedule from the
                // 1st to the 7th and a new one from the 7th to the 13th are refused.
                return nuevoStartDate <= oldEnd &&
                       nuevoEndDate >= oldStart;
            })
            .Select(x => x.Field<int>("dietmenuscheduleid")).FirstOrDefault();

        // FirstOrDefault yields 0 when no row overlaps or the table is empty, so a schedule id of
        // 0 can never be reported as an overlap.
        if (id != 0)
            return id;

        return null;
    }

    private async Task DisplayDietMenu()
    {
        // PARSEAR DIETMENUID
        if (!int.TryParse(lblDietMenuId.Text, out var dietmenuid))
            return;

        // GET MENU DE DIETA DESDE WEBAPI
        var dietMenu = await _httpRequestsClient.GetDietMenuAsync(dietmenuid.ToString());
        if (dietMenu.Success is false || dietMenu.Data is null || dietMenu.Data.Count == 0)
            return;

        // GET DETALLES DE MENU DE DIETA DESDE WEBAPI
        var detalles = await _httpRequestsClient.GetDietMenuDetailsAsync(dietmenuid.ToString());
        if (detalles.Success is false || detalles.Data is null || detalles.Data.Count == 0)
            return;

        // EVITAR REINSTANCIAR EL FrmDisplay
        if (_frmDisplay != null && !_frmDisplay.IsDisposed)
        {
            _frmDisplay.Activate();
            _frmDisplay.UpdateData(dietMenu.Data[0], detalles.Data[0]);

            return;
        }

        // A new display is only created when none exists or the previous one was closed.
        _frmDisplay = new FrmDisplay(dietMenu.Data[0], detalles.Data[0], _varGlobals, _subsFunctions);
        _frmDisplay.Show();
    }

    private async void BtnShowDiet_Click(object sender, EventArgs e)
    {
        try
        {
            await DisplayDietMenu();
        }
        catch
        {
            // IGNORED
        }
    }

    private void BtnShowDietMenuSchedule_Click(object sender, EventArgs e)
    {
        try
        {
            // LLAMAR AL FORM DE DATOS
            var form = _serviceProvider.GetRequiredService<FrmData>();
            form.Show();
        }
        catch
        {
            // IGNORED
        }
    }
}
