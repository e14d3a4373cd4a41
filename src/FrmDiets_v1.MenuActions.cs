/*
 * Carries out the diet-menu editing actions of the diets form. It clears the editor, starts a new
 * menu or detail, reselects grid rows by a cell value, saves a detail, and deletes one menu, one
 * diet/meal detail or all menu data through the HTTP client. The `_isLoading` and
 * `_isLoadingDetails` flags are shared by these methods: they are raised while grids are changed
 * from code and lowered afterwards, and lowering `_isLoadingDetails` lets detail selection reload
 * again. Each delete shows a top-most wait form and sets `GlobalIsWebApiHealthy` to true before
 * the request. It then closes the form and shows an error only if that flag is false by then. A
 * successful delete is copied into the in-memory binding sources, so the grids change without a
 * full reload.
 */
using Serilog;
using System.Data;
using DataGridView = System.Windows.Forms.DataGridView;
using UI = BelteLor.Classes.UiMessageService;


namespace BelteLor
{
    public partial class FrmDiets_v1 : Form
    {
        /// <summary>
        /// Puts the menu editor into its no-selection state. It empties the header fields, disables
        /// editing and every menu and detail button, and gives the detail binding source an empty
        /// list.
        /// </summary>
        private void ClearDietMenu()
        {
            lblDietMenuId.Text = "";
            txbDietMenuName.Clear();
            txbDietMenuDesc.Clear();
            _selectedDietMenuName = string.Empty;

            chkDietMenuIsEnabled.Checked = false;
            txbDietMenuName.Enabled = false;
            txbDietMenuDesc.Enabled = false;

            btnDelDietMenu.Enabled = false;
            btnSaveDietMenu.Enabled = false;

            btnDupDietMenu.Enabled = false;
            btnShowDietMenu.Enabled = false;

            btnDelDietDetail.Enabled = false;
            btnNewDietDetail.Enabled = false;
            btnRandomPlus.Enabled = false;
            chkForceRandom.Enabled = false;
            btnSaveDietDetail.Enabled = false;

            // chkContinue follows the save-detail button, which was just disabled, so it ends
            // disabled as well.
            chkContinue.Enabled = btnSaveDietDetail.Enabled;

            // The detail grid stays bound to BsDietsMenus and gets an empty list: a grid unbound
            // and then painted throws under Mono.
            _varGlobals.BsDietMenusDetails.Sort = null;
            // Both sorts are cleared before the sources are swapped, so no old sort expression is
            // applied again to the new lists.
            _varGlobals.BsDietsMenus.Sort = null;
            _varGlobals.BsDietMenusDetails.DataSource = null;
            _varGlobals.BsDietsMenus.DataSource = new List<AssistDietMenuDetailDiet>();
            // This is the same group that btnNewDietDetail_Click enables when a detail entry
            // starts.
            groupBox4.Enabled = false;
        }
        /// <summary>
        /// Empties the diet and meal combos and the detail id label. The single `enabled` argument
        /// controls both whether the combos can be edited and whether delete-detail is available.
        /// Callers pass true when a new detail starts and false after deletes or when a new menu
        /// starts.
        /// </summary>
        private void ClearDietDetail(bool enabled)
        {
            cboDietId.SelectedIndex = -1;
            cboMealId.SelectedIndex = -1;
            cboDietId.Enabled = enabled;
            cboMealId.Enabled = enabled;

            lblDietMenuDetailIds.Text = string.Empty;

            btnDelDietDetail.Enabled = enabled;
        }

        /// <summary>
        /// Prepares the editor for a menu that has no id yet. It clears both grid selections and
        /// the header fields, empties the detail list, and enables only name, description and save.
        /// Delete, duplicate and show stay off because lblDietMenuId is blank.
        /// </summary>
        private void NewDietMenu()
        {
            dgvDietMenus.ClearSelection();
            dgvDietMenuDetails.ClearSelection();

            lblDietMenuId.Text = "";
            txbDietMenuName.Clear();
            txbDietMenuDesc.Clear();
            _selectedDietMenuName = string.Empty;

            ClearDietDetail(false);
            cboDietId.SelectedIndex = -1;
            cboMealId.SelectedIndex = -1;

            _varGlobals.BsDietsMenus.DataSource = new List<AssistDietMenuDetailDiet>();
            // A new menu starts out marked as enabled.
            chkDietMenuIsEnabled.Checked = true;
            txbDietMenuName.Enabled = true;
            txbDietMenuDesc.Enabled = true;
            btnSaveDietMenu.Enabled = true;
            btnDelDietMenu.Enabled = false;

            btnDupDietMenu.Enabled = false;
            btnShowDietMenu.Enabled = false;

            txbDietMenuName.Focus();

        }

        /// <summary>
        /// Finds the first row whose cell in columnName, turned into text, equals searchValue
        /// exactly, and makes it the only selected row and the current cell. Because the comparison
        /// uses ToString, searchValue "7" matches an int cell holding 7. Null cells are skipped,
        /// and if no row matches, the selection is left as it was. Unless selectDgvDietDetail is
        /// true, both loading flags are raised for the search and lowered on both exit paths.
        /// </summary>
        private void SelectRowByValue(DataGridView dgv, string columnName, string searchValue, bool moveScroll, bool selectDgvDietDetail = false)
        {
            // FirstDisplayedScrollingRowIndex is -1 when no row is shown, which is why the restore
            // below checks for >= 0.
            var visibleRows = dgv.FirstDisplayedScrollingRowIndex;

            if (!selectDgvDietDetail)
            {
                _isLoading = true;
            }
            
            if (!selectDgvDietDetail)
            {
                _isLoadingDetails = true;
            }
            foreach (DataGridViewRow row in dgv.Rows)
            {
                if (row.Cells[columnName].Value != null && row.Cells[columnName].Value.ToString() == searchValue)
                {
                    dgv.ClearSelection();
                    row.Selected = true;
                    // Setting CurrentCell can scroll the grid. The branch below either puts the
                    // found row at the top or restores the scroll position read on entry.
                    dgv.CurrentCell = row.Cells[columnName];
                    if (moveScroll)
                    {
                        dgv.FirstDisplayedScrollingRowIndex = row.Index;
                    }
                    else
                    {
                        if (visibleRows >= 0)
                        {
                            dgv.FirstDisplayedScrollingRowIndex = visibleRows;
                        }   
                    }
                    if (!selectDgvDietDetail)
                    {
                        _isLoading = false;
                    }
                                        
                    if (!selectDgvDietDetail)
                    {
                        _isLoadingDetails = false;
                    }

                    // Only the first match is used; any later rows with the same value are
                    // ignored.
                    return;
                }
            }

            if (!selectDgvDietDetail)
            {
                _isLoading = false;
            }
            if (!selectDgvDietDetail)
            {
                _isLoadingDetails = false;
            }
        }

        /// <summary>
        /// Starts a blank detail for the current menu. It drops `_currentDetail`, resets the day
        /// PLU editor starting from "mon", turns on save (and chkContinue with it) but not delete,
        /// and enables the diet and meal combos.
        /// </summary>
        private void btnNewDietDetail_Click(object sender, EventArgs e)
        {
            dgvDietMenuDetails.ClearSelection();
            _currentDetail = null;
            ResetDayPlusUiToEmpty("mon");
            btnDelDietDetail.Enabled = false;
            btnSaveDietDetail.Enabled = true;
            chkContinue.Enabled = btnSaveDietDetail.Enabled;
            ClearDietDetail(true);
            // The meal is preselected by its text. If no item has that text, SelectedIndex stays
            // -1 and ValidateCbo blocks the save until a meal is picked.
            cboMealId.Text = "DESAYUNO";
            groupBox4.Enabled = true;
        }
        /// <summary>
        /// Removes the automatic first-row selection that appears after binding. If `_isLoading`
        /// was not already set, it is raised only around ClearSelection and then lowered. If a
        /// caller had already raised it, it is left unchanged.
        /// </summary>
        private void dgvDietMenus_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            bool indicator = false;
            if (!_isLoading)
            {
                indicator = true;
                _isLoading = true;
            }

            dgvDietMenus.ClearSelection();

            if (indicator)
            {
                _isLoading = false;
            }


        }

        private void dgvDietMenuDetails_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {


        }

        private void dgvPlus_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            // Clears the selection after binding so that no PLU row starts out selected.
            dgvPlus.ClearSelection();
        }
        /// <summary>
        /// Asks for confirmation, naming the menu from column 1 of the selected row and warning
        /// that its diet data and the schedules using it are also removed. On OK it runs
        /// EraseDietMenu with both loading flags raised. With no selected row, SelectedRows[0]
        /// throws; the message is shown unless the app started minimized, and it is logged.
        /// </summary>
        private async void btnDelDietMenu_Click(object sender, EventArgs e)
        {            
            try
            {
                var dietmenudescription = dgvDietMenus.SelectedRows[0].Cells[1].Value?.ToString();
                var result = MessageBox.Show($"Esta opcion eliminara este menu {dietmenudescription} junto con todos sus datos de menu de dietas y las programaciones donde se este utilizando {Environment.NewLine + Environment.NewLine}" +
                    $"¿Desea continuar?", $"Eliminar Menu de dieta {dietmenudescription}", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);

                if (result == DialogResult.OK)
                {
                    _isLoading = true;
                    _isLoadingDetails = true;

                    await EraseDietMenu();

                    // The flags are lowered only after the await, so the clearing done inside
                    // EraseDietMenu runs while they are still raised.
                    _isLoadingDetails = false;
                    _isLoading = false;
                }
            }
            catch (Exception ex)
            {
                if (!_varGlobals.GlobalStartMinimized)
                {
                    MessageBox.Show(ex.Message);
                }
                
                Log.Error(ex, "btnDelDietMenu_Click - {ex}", ex.Message);
            }
        }

        /// <summary>
        /// Deletes the menu whose id is in column 0 of the selected row and then removes it
        /// locally. A failed API result becomes an exception that is only logged. A success with a
        /// non-empty returned list removes the menu's catalog rows and empties the detail list in
        /// place. After either outcome, both editors are cleared and the wait form is closed.
        /// </summary>
        private async Task EraseDietMenu()
        {
            FrmMsg loadingForm = new FrmMsg(false, "Eliminando menu, por favor espere...", FrmMsgType.Info, false);
            loadingForm.StartPosition = FormStartPosition.CenterScreen;
            loadingForm.TopMost = true;
            loadingForm.Show();

            try
            {
                    // The flag is set to true before the request, so the check at the end reads
                    // whatever the request left in it.
                    _varGlobals.GlobalIsWebApiHealthy = true;

                    // An empty or non-numeric cell leaves dietmenuid at 0, and "0" is what gets
                    // sent.
                    int.TryParse(dgvDietMenus.SelectedRows[0].Cells[0].Value?.ToString(), out int dietmenuid);

                    var deleteResult = await _httpRequestsClient.DeleteDietMenuAsync(
                dietmenuid.ToString()
            );

                    if (!deleteResult.Success)
                    {
                        throw new InvalidOperationException("API PDV no disponible");
                    }

                    var deleteSuccess = deleteResult.Data;

                    // A null or empty Data counts as nothing deleted, and the local lists are not
                    // touched.
                    if (deleteSuccess != null && deleteSuccess.Count > 0)
                    {
                        if (_varGlobals.BsCatDietMenus.DataSource != null)
                        {
                            var dt = (DataTable)_varGlobals.BsCatDietMenus.DataSource;
                            // Select returns an array, so rows can be removed from the table while
                            // this loop runs. Every row with that DietMenuId is removed.
                            foreach (DataRow row in dt.Select($"DietMenuId = {dietmenuid}"))
                            {
                                dt.Rows.Remove(row);
                            }

                            _varGlobals.BsCatDietMenus.ResetBindings(false);


                        }

                        if (_varGlobals.BsDietsMenus.DataSource != null)
                        {
                            var MenuDetails = (List<AssistDietMenuDetailDiet>)_varGlobals.BsDietsMenus.DataSource;

                            // The loop runs over a copy, so removing items from MenuDetails does
                            // not break the enumeration. The end result is an empty list in the
                            // same object.
                            foreach (var d in new List<AssistDietMenuDetailDiet>(MenuDetails))
                            {
                                MenuDetails.Remove(d);

                            }

                            _varGlobals.BsCatDietMenus.ResetBindings(false);
                        }
                    }
                

            }
            catch (Exception ex)
            {
                Log.Error(ex, "EraseDietMenu - {ex}", ex.Message);
            }

            ClearDietMenu();
            ClearDietDetail(false);


            // Closing is marshalled to the form's UI thread when this code runs off it.
            if (loadingForm.InvokeRequired)
            {
                await loadingForm.InvokeAsync(() => loadingForm.Close());
            }
            else
            {
                loadingForm.Close();
            }

            if (!_varGlobals.GlobalIsWebApiHealthy)
            {
                var errorMessage = _varGlobals.GlobalHttpErrorMessage ?? "Error desconocido";

                if (!_varGlobals.GlobalStartMinimized)
                {
                    MessageBox.Show($"Error al eliminar menu - API PDV no disponible ( {_varGlobals.GlobalHttpErrorCode} ): {errorMessage}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                
            }
        }

        /// <summary>
        /// Both save-detail buttons run the same SaveDietDetail. Anything thrown past its own
        /// handler is discarded here.
        /// </summary>
        private async void btnSaveDietDetail_Click(object sender, EventArgs e)
        {
            try
            {
                await SaveDietDetail();
            }
            catch
            {
            }
        }
        private async void btnSaveDietDetail_2_Click(object sender, EventArgs e)
        {
            try
            {
                await SaveDietDetail();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Saves the day PLU grid for the chosen diet and meal into the menu whose id is in
        /// lblDietMenuId. The order is: confirm off-catalog PLUs, validate the combos, remember the
        /// diet id and meal name, commit grid edits and copy the grid into the current day, then
        /// call SaveDietMenuDetail. On success the PLU editor is emptied and its state refreshed,
        /// and then capture continues using the values remembered before the clear.
        /// </summary>
        private async Task SaveDietDetail()
        {
            try
            {
                // 1) Si hay PLUs inválidos: pregunta
                if (HasInvalidPlusInGrid())
                {
                    var ok = MessageBox.Show(
                        "Existen PLUs que no están en el catálogo.\n" +
                        "¿Deseas guardar de todos modos?",
                        "Advertencia",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning);

                    if (ok != DialogResult.Yes)
                        return;
                }

                // 2) Validaciones del cabecero
                if (!ValidateCbo())
                    return;

                // Guarda DietId y MealId (por NOMBRE) antes de guardar y limpiar
                int? dietIdBefore = null;
                // dietIdBefore stays null when no diet value is selected or the value is not an
                // integer.
                if (cboDietId.SelectedValue != null &&
                    int.TryParse(cboDietId.SelectedValue.ToString(), out int dInt))
                {
                    dietIdBefore = dInt;
                }

                string mealNameBefore = cboMealId.Text;

                CommitDayGridEdits();
                SaveGridToCurrentDay();

                // 3) Guardar en API
                _isLoadingDetails = true;
                // A menu that has not been saved yet has a blank label here, which gives id 0.
                int.TryParse(lblDietMenuId.Text, out int dietmenuid);

                var isSaved = await SaveDietMenuDetail(dietmenuid);

                if (isSaved)
                {
                    dgvDietMenuDetails.ClearSelection();
                    dgvDietMenuDetails.ClearSelection();
                    dgvDayPlus.ClearSelection();
                    dgvDayPlus.CurrentCell = null;
                    dgvDayPlus.Rows.Clear();
                    UpdateDayPlusCount();

                    txbDayPlu.Clear();
                    txbDayPluQty.Clear();
                    txbDayPluName.Clear();

                    // The flag is lowered before the paint-set and group-state refresh, which run
                    // after it.
                    _isLoadingDetails = false;

                    RefreshPaintSetsFromCurrentMenuDetails();
                    UpdateDayPlusGroupState();

                    // 3.4) Continuar capturando usando NOMBRES
                    ContinueCaptureIfEnabled(dietIdBefore, mealNameBefore);
                }
                else
                {
                    // A failed save lowers the flag too, so detail selection reloads again.
                    _isLoadingDetails = false;
                }
            }
            catch (Exception ex)
            {
                if (!_varGlobals.GlobalStartMinimized)
                {
                    MessageBox.Show(ex.Message);
                }

                Log.Error(ex, "SaveDietMenuDetail - {ex}", ex.Message);
            }
        }

        /// <summary>
        /// Pregunta si el PLU se agrega como modificador del PLU anterior.
        /// </summary>
        private static bool PromptForMod()
        {
            return MessageBox.Show("¿Agregar el PLU como modificador?", "Modificador",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        private bool HasInvalidPlusInGrid()
        {
            // Returns true at the first non-blank PLU that is not in idxCatPlus. If the index is
            // null, every non-blank PLU counts as invalid. For rows "", "123" with "123" missing
            // from the index, the blank row is skipped and the second row returns true. An empty
            // grid gives false.
            foreach (DataGridViewRow row in dgvDayPlus.Rows)
            {
                var plu = row.Cells["Plu"].Value?.ToString();

                // Las filas vacías se omiten
                if (string.IsNullOrWhiteSpace(plu))
                    continue;

                // Inválido = no existe en el índice del catálogo
                if (_varGlobals.idxCatPlus == null || !_varGlobals.idxCatPlus.ContainsKey(plu))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Deletes all menu, diet and schedule data after two confirmations; cancelling either one
        /// returns before any request is made. Only a successful result whose Data is true reloads
        /// the catalogs with LoadCatalogs(true). Every other outcome shows the failure message.
        /// Errors go through UI.ShowError whether or not the app started minimized.
        /// </summary>
        private async void btnCleanAll_Click(object sender, EventArgs e)
        {
            try
            {
                var res1 = MessageBox.Show($"Esta opcion eliminara todos los datos de menus, dietas, programacion, etc." +
                    $"{Environment.NewLine + Environment.NewLine}" +
                    $"¿Desea continuar?", $"Eliminar toda la informacion", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);

                if (res1 != DialogResult.OK)
                {
                    return;
                }

                var res2 = MessageBox.Show($"Estas seguro??" +
                    $"{Environment.NewLine + Environment.NewLine}" +
                    $"¿Realmente deseas continuar?", $"Eliminar toda la informacion", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                if (res2 != DialogResult.OK)
                {
                    return;
                }

                var result = await _httpRequestsClient.DeleteAllDietMenuAsync();
                var msg = string.Empty;
                if (result.Success && result.Data)
                {
                    await LoadCatalogs(true);

                    msg = $"Se ha eliminado toda la informacion de menus, dietas, programacion, etc.";

                    
                }
                else
                {
                    msg = $"No se pudo eliminar toda la informacion de menus, dietas, programacion, etc.";
                }
                UI.ShowInfo(msg);

            }
            catch (Exception ex)
            {
                UI.ShowError(ex.Message);

                Log.Error(ex, "SaveDietMenuDetail - {ex}", ex.Message);
            }
        }

       

        /// <summary>
        /// Deletes one diet/meal detail from the selected menu. The ids are read by column
        /// position: the menu id from column 0 of the menu row, and the diet and meal ids from
        /// columns 1 and 3 of the detail row. The names in the prompt come from columns 1, 2 and 4.
        /// If either grid has no selected row, SelectedRows[0] throws before the prompt, and the
        /// outer handler reports it.
        /// </summary>
        private async void btnDelDietDetail_Click(object sender, EventArgs e)
        {
            try
            {
                var rowdietmenu = dgvDietMenus.SelectedRows[0];
                var rowdietmenudetail = dgvDietMenuDetails.SelectedRows[0];
                var dietmenudescription = rowdietmenu.Cells[1].Value?.ToString();
                var dietdescription = rowdietmenudetail.Cells[2].Value?.ToString();
                var mealdescription = rowdietmenudetail.Cells[4].Value?.ToString();

                var result = MessageBox.Show($"Esta opcion eliminara los datos de dieta {dietdescription} y tipo de alimento {mealdescription} " +
                    $"{Environment.NewLine + Environment.NewLine}" +
                    $"¿Desea continuar?", $"Eliminar Datos de dieta {dietmenudescription}", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);

                if (result == DialogResult.OK)
                {
                    FrmMsg loadingForm = new FrmMsg(false, "Eliminando datos de dieta, por favor espere...", FrmMsgType.Info, false);
                    loadingForm.StartPosition = FormStartPosition.CenterScreen;
                    loadingForm.TopMost = true;
                    loadingForm.Show();

                    _isLoading = true;
                    _isLoadingDetails = true;

                    try
                    {
                        _varGlobals.GlobalIsWebApiHealthy = true;

                        int.TryParse(rowdietmenu.Cells[0].Value?.ToString(), out int dietmenuid);
                        int.TryParse(rowdietmenudetail.Cells[1].Value?.ToString(), out int dietid);
                        int.TryParse(rowdietmenudetail.Cells[3].Value?.ToString(), out int mealid);

                        // The request is sent only when BsDietsMenus has a source. Otherwise
                        // nothing is deleted, and the wait form still closes normally.
                        if (_varGlobals.BsDietsMenus.DataSource != null)
                        {
                            var deleteResult = await _httpRequestsClient.DeleteDietMenuDetailAsync(
                        dietmenuid.ToString(),
                        dietid.ToString(),
                        mealid.ToString()
                    );

                            if (!deleteResult.Success)
                            {
                                throw new InvalidOperationException("API PDV no disponible");
                            }

                            var deleteSuccess = deleteResult.Data;

                            if (deleteSuccess != null && deleteSuccess.Count > 0)
                            {
                                // Only the first menu with this id in LstDietMenusDetails is
                                // updated.
                                var menu = _varGlobals.LstDietMenusDetails
        .FirstOrDefault(d => d.DietMenuId == dietmenuid);

                                if (menu != null)
                                {
                                    var diet = menu.Diets
                                        .FirstOrDefault(d => d.DietId == dietid && d.MealId == mealid);

                                    if (diet != null)
                                    {
                                        menu.Diets.Remove(diet);
                                    }

                                    // A menu left with no diets is removed from the global list.
                                    // Its now-empty Diets list is still bound below, so the grid
                                    // ends up empty.
                                    if (!menu.Diets.Any())
                                    {
                                        _varGlobals.LstDietMenusDetails.Remove(menu);
                                    }

                                    // Sorts by diet name, then by the MealOrder rank of the
                                    // trimmed meal name, then by meal name. Names missing from
                                    // MealOrder get rank 99 and come after the listed meals; two
                                    // such meals under one diet fall back to alphabetical order. A
                                    // null name is treated as "".
                                    _varGlobals.BsDietsMenus.DataSource = menu.Diets
    .OrderBy(d => d.DietIdName)
    .ThenBy(d => MealOrder.TryGetValue((d.MealIdName ?? "").Trim(), out var ord) ? ord : 99)
    .ThenBy(d => (d.MealIdName ?? "").Trim())
    .ToList();

                                    _varGlobals.BsDietMenusDetails.ResetBindings(false);

                                    // The grid stays bound to BsDietsMenus, which holds the new
                                    // list; formatting before and after the binding lays out its
                                    // columns.
                                    _subsFunctions.DgvFormat(dgvDietMenuDetails, true);
                                    dgvDietMenuDetails.DataSource = _varGlobals.BsDietsMenus;
                                    _subsFunctions.DgvFormat(dgvDietMenuDetails, true);

                                    foreach (DataGridViewColumn column in dgvDietMenuDetails.Columns)
                                    {
                                        // The meal column is made not sortable, so clicking its
                                        // header cannot undo the meal ordering set above.
                                        if (column.Name == "MealIdName")
                                        {
                                            column.SortMode = DataGridViewColumnSortMode.NotSortable;
                                        }
                                    }

                                    _varGlobals.BsDietsMenus.ResetBindings(false);
                                    dgvDietMenuDetails.Refresh();
                                    // "N0" shows the row count with no decimals and with the
                                    // culture's group separator, for example 1234 as "1,234" in
                                    // en-US.
                                    lblCountDietMenusDetails.Text = dgvDietMenuDetails.RowCount.ToString("N0");

                                    dgvDietMenuDetails.ClearSelection();
                                    ClearDietDetail(false);
                                }
                                    

                                
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "btnDelDietDetail_Click - {ex}", ex.Message);
                    }

                    if (loadingForm.InvokeRequired)
                    {
                        await loadingForm.InvokeAsync(() => loadingForm.Close());
                    }
                    else
                    {
                        loadingForm.Close();
                    }

                    // This is the same health check as in EraseDietMenu. The error box appears
                    // only if the flag set before the request has since become false.
                    if (!_varGlobals.GlobalIsWebApiHealthy)
                    {
                        var errorMessage = _varGlobals.GlobalHttpErrorMessage ?? "Error desconocido";

                        if (!_varGlobals.GlobalStartMinimized)
                        {
                            MessageBox.Show($"Error al eliminar dieta - API PDV no disponible ( {_varGlobals.GlobalHttpErrorCode} ): {errorMessage}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }

                    }
                }

                // This runs whether or not the user confirmed, so both flags are always false on
                // the non-exception path.
                _isLoadingDetails = false;
                _isLoading = false;
            }
            catch (Exception ex)
            {
                if (!_varGlobals.GlobalStartMinimized)
                {
                    MessageBox.Show(ex.Message);
                }
                
                Log.Error(ex, "btnDelDietDetail_Click - {ex}", ex.Message);
            }
        }


        /// <summary>
        /// Requires a menu name that is not blank; a name made only of spaces fails. It sets or
        /// clears the error icon on the name box and returns the result.
        /// </summary>
        private bool ValidateTxb()
        {
            bool isValid = true;

            if (string.IsNullOrWhiteSpace(txbDietMenuName.Text))
            {
                errorProvider.SetError(txbDietMenuName, "Campo obligatorio");
                isValid = false;
            }
            else
            {
                errorProvider.SetError(txbDietMenuName, "");
            }

            return isValid;
        }

        /// <summary>
        /// Checks both combos before returning, so both error icons can show at once. The icons are
        /// placed on the labels next to the combos, not on the combos.
        /// </summary>
        private bool ValidateCbo()
        {
            bool isValid = true;

            if (cboDietId.SelectedIndex == -1)
            {
                errorProvider.SetError(lblDietId, "Seleccione una dieta");
                isValid = false;
            }
            else
            {
                errorProvider.SetError(lblDietId, "");
            }

            if (cboMealId.SelectedIndex == -1)
            {
                errorProvider.SetError(lblMealId, "Seleccione un alimento");
                isValid = false;
            }
            else
            {
                errorProvider.SetError(lblMealId, "");
            }

            return isValid;
        }

        private void btnCleanDietDetail_Click(object sender, EventArgs e)
        {
            // Only the detail grid selection is cleared; the detail fields keep their values.
            dgvDietMenuDetails.ClearSelection();
        }

        /// <summary>
        /// Runs DuplicateDietMenu. Failures are logged, and they are shown in a message box unless
        /// the app started minimized.
        /// </summary>
        private async void btnCopyDietMenu_Click(object sender, EventArgs e)
        {
            try
            {
                await DuplicateDietMenu();
            }
            catch (Exception ex)
            {
                if (!_varGlobals.GlobalStartMinimized)
                {
                    MessageBox.Show(ex.Message);
                }
                                
                Log.Error(ex, "btnCopyDietMenu_Click - {ex}", ex.Message);
            }
        }

      
    }
}
