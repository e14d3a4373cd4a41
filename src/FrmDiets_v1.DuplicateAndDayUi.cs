/*
 * Duplicates a diet menu through the HTTP client and keeps the menu and detail grids, the diet and
 * meal combos and the per-day PLU grid of one diet-meal detail in step with each other. Selecting
 * a detail row fills the combos, sets _currentDetail and calls ApplyDay, which loads the chosen
 * day's PLUs into dgvDayPlus. Edits are written into the day grid first and then copied back into
 * _currentDetail by SaveGridToCurrentDay, so grid and detail agree after each add, replace or
 * consolidate. The flags _isLoading, _isLoadingDetails, _isUpdatingFromCombo and _isSyncingDayGrid
 * are raised around programmatic changes and lowered in finally blocks.
 */
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using BelteLor.Common;
using System.Data;


namespace BelteLor;

public partial class FrmDiets_v1 : Form
{
    #region Duplicate Diet Menu

    /// <summary>
    /// Copies the selected menu under a new name in three server steps: read the source menu,
    /// create the new one, then copy the first detail's diets onto it. Each step that fails throws,
    /// is logged by the inner catch, and leaves whatever was already created in place.
    /// </summary>
    private async Task DuplicateDietMenu()
    {

        try
        {


            string originalName = txbDietMenuName.Text.Trim();
            // Name and id come from the form's fields, not from the grid selection.
            string idOriginal = lblDietMenuId.Text.Trim();

            using var frmDup = new FrmDup(originalName);
            // Cancelling the name dialog ends the method before anything is shown or sent.
            if (frmDup.ShowDialog() != DialogResult.OK)
                return;

            // Mostrar el formulario de carga dentro de la aplicación
            FrmMsg loadingForm = new FrmMsg(false, "Duplicando menu, por favor espere...", FrmMsgType.Info, false);
            loadingForm.StartPosition = FormStartPosition.CenterScreen;
            loadingForm.TopMost = true;
            // Show is not modal, so the awaited requests below keep running while the message is
            // on screen.
            loadingForm.Show();

            try
            {


                string nuevoNombre = frmDup.NewName;
                // This return and the ones below still go through the finally block, which closes
                // the loading form.
                if (string.IsNullOrWhiteSpace(nuevoNombre)) return;
                // Set to true here; the error dialog after the finally appears only if it is false
                // by then.
                _varGlobals.GlobalIsWebApiHealthy = true;

                var originalMenu = await _httpRequestsClient.GetDietMenuAsync(idOriginal);
                if (!originalMenu.Success) throw new InvalidOperationException("API PDV no disponible");
                var menus = originalMenu.Data;
                if (menus is null || menus.Count <= 0) return;

                // The new menu takes its description and enabled flag from the first menu in the
                // source response and only the name from the dialog.
                var created = await _httpRequestsClient.PostDietMenuAsync(new AssistDietMenu
                {
                    DietMenuDescription = originalMenu.Data.First().DietMenuDescription,
                    DietMenuIsEnabled = originalMenu.Data.First().DietMenuIsEnabled,
                    DietMenuName = nuevoNombre
                });
                if (!created.Success) throw new InvalidOperationException("API PDV no disponible");

                menus = created.Data;
                if (menus is null || menus.Count <= 0) return;

                // These flags are raised before the grids change so that selection and binding
                // handlers stay quiet. The finally block clears them again.
                _isLoading = true;
                _isLoadingDetails = true;

                AssistDietMenu savedDietMenu = created.Data.First();

                // The new menu exists on the server from here on, so it goes into the local table
                // whether or not the source has details to copy.
                DataRow newRow = ((DataTable)_varGlobals.BsCatDietMenus.DataSource).NewRow();
                newRow["DietMenuId"] = savedDietMenu.DietMenuId;
                newRow["DietMenuName"] = savedDietMenu.DietMenuName;
                newRow["DietMenuDescription"] = savedDietMenu.DietMenuDescription;
                newRow["DietMenuIsEnabled"] = savedDietMenu.DietMenuIsEnabled;
                ((DataTable)_varGlobals.BsCatDietMenus.DataSource).Rows.Add(newRow);



                // Details are fetched by the source id, not the new one.
                var detailsResult = await _httpRequestsClient.GetDietMenuDetailsAsync(idOriginal);
                if (!detailsResult.Success) throw new InvalidOperationException("API PDV no disponible");
                var details = detailsResult.Data;
                // If the source has no details, the new menu stays empty.
                if (details is null || details.Count <= 0)
                {
                    return;
                }
                // Only the diets of the first source detail are posted, attached to the new menu's
                // id and name.
                var afterPost = await _httpRequestsClient.PostDietMenuDetailAsync(new AssistDietMenuDetail
                {
                    DietMenuId = savedDietMenu.DietMenuId,
                    DietMenuIdName = savedDietMenu.DietMenuName,
                    Diets = detailsResult.Data.First().Diets
                });
                if (!afterPost.Success) throw new InvalidOperationException("API PDV no disponible");
                details = afterPost.Data;
                if (details is null || details.Count <= 0 || afterPost.Data[0].Diets is null || afterPost.Data[0].Diets.Count <= 0)
                {
                    return;
                }

                var newDiets = new List<AssistDietMenuDetailDiet>();

                // Each diet gets the result of PlusCompat.ClonePlus rather than the response's
                // PlusByDay object.
                foreach (var d in afterPost.Data[0].Diets)
                {
                    var clonedPlus = PlusCompat.ClonePlus(d.PlusByDay);
                    var newDiet = new AssistDietMenuDetailDiet
                    {
                        Id = d.Id,
                        DietId = d.DietId,
                        DietIdName = d.DietIdName,
                        MealId = d.MealId,
                        MealIdName = d.MealIdName,
                        PlusByDay = clonedPlus
                    };
                    newDiets.Add(newDiet);
                }

                // If the global detail list is null, the cache is skipped and no error is raised.
                _varGlobals.LstDietMenusDetails?.Add(
                    new AssistDietMenuDetail
                    {
                        DietMenuId = afterPost.Data[0].DietMenuId,
                        DietMenuIdName = afterPost.Data[0].DietMenuIdName,
                        Diets = newDiets
                    });

                // Lowered before selection changes, so handlers raised by clearing and selecting
                // rows below are not suppressed by these flags.
                _isLoading = false;
                _isLoadingDetails = false;

                dgvDietMenuDetails.ClearSelection();
                dgvDietMenus.ClearSelection();

                // Emptying the detail list makes the row count 0 until the new menu is selected;
                // the grid stays bound, since an unbound grid that is painted throws under Mono.
                _varGlobals.BsDietsMenus.DataSource = new List<AssistDietMenuDetailDiet>();
                lblCountDietMenusDetails.Text = dgvDietMenuDetails.RowCount.ToString("N0");

                // Selects the new menu by its name, which the dialog supplied.
                SelectRowByValue(dgvDietMenus, "DietMenuName", nuevoNombre, true);
            }
            catch (Exception ex) { Log.Error(ex, "DuplicateDietMenu - {ex}", ex.Message); }
            finally
            {
                // A failed request or table update lowers the loading flags too.
                _isLoading = false;
                _isLoadingDetails = false;

                if (loadingForm.InvokeRequired)
                {
                    await loadingForm.InvokeAsync(() => loadingForm.Close());
                }
                else
                {
                    loadingForm.Close();
                }
            }
            // The error dialog is shown after the loading form has closed and is skipped entirely
            // when the program was started minimized.
            if (!_varGlobals.GlobalIsWebApiHealthy)
            {
                var msg = _varGlobals.GlobalHttpErrorMessage ?? "Error desconocido";
                if (!_varGlobals.GlobalStartMinimized) MessageBox.Show($"Error al duplicar menu - API PDV no disponible ( {_varGlobals.GlobalHttpErrorCode} ): {msg}", "Error",
                           MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        catch { _isLoading = false; _isLoadingDetails = false; }
    }

    #endregion

    #region Sync del DataGridView
    /// <summary>
    /// Reapplies a pending scroll position once; the flag and index are cleared so later user
    /// scrolls are left alone.
    /// </summary>
    private void dgvDietMenuDetails_Scroll(object sender, ScrollEventArgs e)
    {
        if (_forzarScrollManual && _indexScrollManual >= 0)
        {
            dgvDietMenuDetails.FirstDisplayedScrollingRowIndex = _indexScrollManual;
            _forzarScrollManual = false;
            _indexScrollManual = -1;
        }
    }

    /// <summary>
    /// Searches the detail grid for the row whose column 1 and column 3 values equal the given diet
    /// and meal ids as text. On a match that row is selected and loaded; with no match the form is
    /// prepared for a new detail without touching the combos.
    /// </summary>
    private void SeleccionarFilaPorCombinacion(string dietId, string mealId)
    {
        // A blank id on either side means no combination to look for.
        if (string.IsNullOrWhiteSpace(dietId) || string.IsNullOrWhiteSpace(mealId))
            return;

        _isUpdatingFromCombo = true;
        try
        {
            foreach (DataGridViewRow row in dgvDietMenuDetails.Rows)
            {
                var rowDietId = row.Cells[1].Value?.ToString();
                var rowMealId = row.Cells[3].Value?.ToString();

                if (rowDietId == dietId && rowMealId == mealId)
                {
                    dgvDietMenuDetails.ClearSelection();
                    row.Selected = true;

                    // Buscar celda visible
                    var visibleCell = row.Cells.Cast<DataGridViewCell>().FirstOrDefault(c => c.Visible);
                    // DataGridView throws when CurrentCell is set to a hidden cell, so only the
                    // first visible cell is used.
                    if (visibleCell != null)
                    {
                        dgvDietMenuDetails.CurrentCell = visibleCell;
                    }

                    LlenarDetallesDesdeFilaSeleccionada();
                    _isUpdatingFromCombo = false;
                    return;
                }
            }

            PrepararNuevoDetalleSinLimpiarCombos();
            _isUpdatingFromCombo = false;
        }
        finally { _isUpdatingFromCombo = false; }
    }



    /// <summary>
    /// Fills the combos, the ids label and _currentDetail from the first selected row, then shows
    /// its PLUs for the current day.
    /// </summary>
    private void LlenarDetallesDesdeFilaSeleccionada()
    {
        if (dgvDietMenuDetails.SelectedRows.Count <= 0)
            return;

        // Cells 0, 1 and 3 are read by position, so the column order of the detail grid must not
        // change.
        var row = dgvDietMenuDetails.SelectedRows[0];

        _isUpdatingFromCombo = true;
        try
        {
            // Selected by the numeric id: Mono's combo does not match the id given as text.
            SetComboSelectedValueSafe(cboDietId, Convert.ToInt32(row.Cells[1].Value));
            SetComboSelectedValueSafe(cboMealId, Convert.ToInt32(row.Cells[3].Value));
        }
        finally { _isUpdatingFromCombo = false; }

        lblDietMenuDetailIds.Text = $"{row.Cells[0].Value}  {row.Cells[1].Value}  {row.Cells[3].Value}";

        _currentDetail = row.DataBoundItem as AssistDietMenuDetailDiet;
        // A row not bound to an AssistDietMenuDetailDiet leaves no current detail and an empty day
        // grid.
        if (_currentDetail != null)
        {
            PlusCompat.EnsureAllDays(_currentDetail.PlusByDay);
        }
        else
        {
            _currentDetail = null;
            ResetDayPlusUiToEmpty();
        }
        // With no day chosen yet, Monday is shown first.
        if (string.IsNullOrWhiteSpace(_selectedDay))
            _selectedDay = "mon";

        ApplyDay(_selectedDay);

        //// ✅ IMPORTANT: nunca dejes Rows[0] como “current row”
        dgvDayPlus.ClearSelection();
        dgvDayPlus.CurrentCell = null;
    }


    /// <summary>
    /// Clears only the ids label; the parameter is not read.
    /// </summary>
    private void LimpiarSoloTextboxesDetalle(bool enabled)
    {
        lblDietMenuDetailIds.Text = string.Empty;
    }

    /// <summary>
    /// Trims each item and drops empty ones before joining, so [" 1", "", "2 "] gives "1,2".
    /// </summary>
    private static string ListToCsv(IEnumerable<string> list)
    {
        return string.Join(",", list.Select(x => x.Trim()).Where(x => x.Length > 0));
    }
    #endregion
    #region Botones del Detalle

    /// <summary>
    /// Save, delete and the continue checkbox share one enabled state.
    /// </summary>
    private void HabilitarBotonesDetalle(bool enabled)
    {
        btnDelDietDetail.Enabled = enabled;
        btnSaveDietDetail.Enabled = enabled;
        chkContinue.Enabled = enabled;
    }


    /// <summary>
    /// Unlike the method below, this one also calls ClearDietDetail, so the combos may be cleared
    /// too.
    /// </summary>
    private void PrepararNuevoDetalle()
    {
        // Forzar que nunca quede seleccionada una fila (esto evita el Add() directo)
        dgvDietMenuDetails.ClearSelection();

        // Limpia solo lo que ya es textbox, etc.
        ClearDietDetail(true);

        // Activar sólo lo necesario
        btnDelDietDetail.Enabled = false;
        btnSaveDietDetail.Enabled = true;

        // Coherencia con tu chk (opcional pero recomendado)
        chkContinue.Enabled = btnSaveDietDetail.Enabled;
    }

    /// <summary>
    /// Used when the combos name a diet-meal pair that has no row yet, so the user can build it
    /// from the current combo values.
    /// </summary>
    private void PrepararNuevoDetalleSinLimpiarCombos()
    {
        // Evita que se quede una fila seleccionada por error
        dgvDietMenuDetails.ClearSelection();

        // 1) Detalle nuevo (para no editar el anterior por accidente)
        _currentDetail = null;

        // 2) UI de días PLUs en vacío (NO toca cboDietId / cboMealId)
        ResetDayPlusUiToEmpty();

        // 3) Botones
        btnDelDietDetail.Enabled = false;
        btnSaveDietDetail.Enabled = true;
        chkContinue.Enabled = btnSaveDietDetail.Enabled;
    }
    #endregion
    /// <summary>
    /// Resolves the catalog form from the service provider; any failure, such as a missing
    /// registration, is swallowed.
    /// </summary>
    private void BtnCat_Click(object? sender, EventArgs e)
    {
        try
        {
            FrmCatalogs frmCat = _serviceProvider.GetRequiredService<FrmCatalogs>();
            frmCat.Show();
        }
        catch { return; }
    }

    /// <summary>
    /// Replaces every global catalog table and binding source with a new empty one before
    /// reloading, so the load starts from empty objects.
    /// </summary>
    private async void BtnCatReload_Click(object? sender, EventArgs e)
    {
        try
        {
            _varGlobals.DtCatPlus = new DataTable();
            _varGlobals.DtCatDiets = new DataTable();
            _varGlobals.DtCatMeals = new DataTable();
            _varGlobals.DtCatDietMenus = new DataTable();
            _varGlobals.BsCatPlus = new BindingSource();
            _varGlobals.BsCatDiets = new BindingSource();
            _varGlobals.BsCatMeals = new BindingSource();
            _varGlobals.BsCatDietMenus = new BindingSource();
            await LoadCatalogs(true);
        }
        catch { return; }
    }





    /// <summary>
    /// Opens the data view modally for the selected menu name; the using block disposes it when it
    /// closes.
    /// </summary>
    private void BtnShowDietMenu_Click(object? sender, EventArgs e)
    {
        try
        {
            using (FrmData frmData = new FrmData(_varGlobals, _subsFunctions, _httpRequestsClient, _selectedDietMenuName))
            {
                frmData.StartPosition = FormStartPosition.CenterParent;
                frmData.ShowDialog(this);
            }
        }
        catch { return; }
    }

    /// <summary>
    /// Both labels share one counter, so two clicks in any mix show the clean-all button, and
    /// nothing here hides it again.
    /// </summary>
    private void label10_Click(object sender, EventArgs e)
    {
        _labelClickCount++;
        if (_labelClickCount >= 2) btnCleanAll.Visible = true;
    }

    private void label11_Click(object sender, EventArgs e)
    {
        _labelClickCount++;
        if (_labelClickCount >= 2) btnCleanAll.Visible = true;
    }

    #region Agregar, Reemplazar y Actualizar Grid de Dias PLU

    /// <summary>
    /// Replaces the PLU in the selected day-grid row and saves the day back into _currentDetail.
    /// Returns false when no detail can be made from the combos or no row is selected.
    /// </summary>
    private bool ReplaceSelectedPluInCurrentDay(string plu)
    {
        if (!EnsureCurrentDetailForEditing())
            return false;

        EnsureDayPlusGridConfigured();

        if (dgvDayPlus.SelectedRows.Count <= 0)
            return false;

        int rowIndex = dgvDayPlus.SelectedRows[0].Index;
        if (rowIndex < 0 || rowIndex >= dgvDayPlus.Rows.Count)
            return false;

        // A cell still in edit mode would keep its own typed value over the one written below, so
        // the edit is committed first.
        if (dgvDayPlus.IsCurrentCellInEditMode)
        {
            dgvDayPlus.EndEdit();
            dgvDayPlus.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        _isSyncingDayGrid = true;
        try
        {
            dgvDayPlus.Rows[rowIndex].Cells["Plu"].Value = plu;
            dgvDayPlus.Rows[rowIndex].Cells["Nombre"].Value = LookupPluName(plu);

            var selectedRow = rowIndex;
            // The mod flag is computed for the new PLU at this row position, not copied from the
            // old row.
            bool isMod = ComputeIsModForInsertOrReplace(plu, selectedRow);
            dgvDayPlus.Rows[rowIndex].Cells["Mod"].Value = isMod;

            CommitDayGridEdits();
            SaveGridToCurrentDay();

            // The selection is cleared so no row stays marked as the one being replaced.
            dgvDayPlus.ClearSelection();
            dgvDayPlus.CurrentCell = null;

            UpdateDayPlusCount();
            return true;
        }
        finally
        {
            _isSyncingDayGrid = false;
        }
    }



    /// <summary>
    /// Any value that is not one of the seven three-letter keys is shown as given.
    /// </summary>
    private void UpdateSelectedDayUi(string day)
    {
        // Label
        lblSelectedDay.Text = day.ToLower() switch
        {
            "mon" => "Lunes",
            "tue" => "Martes",
            "wed" => "Miércoles",
            "thu" => "Jueves",
            "fri" => "Viernes",
            "sat" => "Sábado",
            "sun" => "Domingo",
            _ => day
        };
    }

    /// <summary>
    /// Resets every button in _dayBtnFonts to its normal font and the control colour, then makes
    /// the chosen day bold and light green. An unknown day leaves all buttons plain.
    /// </summary>
    private void HighlightDayButton(string day)
    {
        // Builds the normal and bold font pair per button that the loops below read.
        EnsureDayButtonFonts();

        var map = new Dictionary<string, Button>(StringComparer.OrdinalIgnoreCase)
        {
            ["mon"] = btnMonday,
            ["tue"] = btnTuesday,
            ["wed"] = btnWednesday,
            ["thu"] = btnThursday,
            ["fri"] = btnFriday,
            ["sat"] = btnSaturday,
            ["sun"] = btnSunday
        };

        // reset
        foreach (var kvp in _dayBtnFonts)
        {
            var btn = kvp.Key;
            var (normal, _) = kvp.Value;

            btn.Font = normal; // mantiene familia original
            btn.BackColor = SystemColors.Control;
        }

        // destacado el día seleccionado
        if (map.TryGetValue(day, out var selected))
        {
            var (_, bold) = _dayBtnFonts[selected];
            selected.Font = bold; // mantiene familia original, solo cambia STYLE a Bold
            selected.BackColor = Color.LightGreen;
        }
    }

    /// <summary>
    /// Sets the selected day and its _dow number, updates the label and buttons, then loads that
    /// day's PLUs or an empty grid.
    /// </summary>
    private void ApplyDay(string day)
    {
        _selectedDay = day;

        // Numbering starts at Sunday, so "wed" gives 4; an unknown day keeps the previous _dow.
        _dow = day.ToLower() switch
        {
            "sun" => 1,
            "mon" => 2,
            "tue" => 3,
            "wed" => 4,
            "thu" => 5,
            "fri" => 6,
            "sat" => 7,
            _ => _dow
        };

        UpdateSelectedDayUi(day);
        HighlightDayButton(day);

        // SIEMPRE asegurar que el grid existe
        if (_currentDetail == null)
        {
            EnsureDayPlusGridConfigured();

            dgvDayPlus.Rows.Clear();
            UpdateDayPlusCount();
            return;
        }

        // Hay datos que cargar
        LoadDayToGrid(day);
        UpdateDayPlusCount();
    }
    #endregion
    /// <summary>
    /// The grid's placeholder new row is not counted.
    /// </summary>
    private void UpdateDayPlusCount()
    {
        lblCountDayPlus.Text = dgvDayPlus.Rows
            .Cast<DataGridViewRow>()
            .Count(r => !r.IsNewRow)
            .ToString("N0");
    }
    /// <summary>
    /// Creates a new detail from the combo selections when none is loaded, with a case-insensitive
    /// day dictionary filled with every day key. Returns false only when there is no detail and
    /// ValidateCbo fails.
    /// </summary>
    private bool EnsureCurrentDetailForEditing()
    {
        if (_currentDetail != null) return true;
        if (!ValidateCbo()) return false;

        _currentDetail = new AssistDietMenuDetailDiet
        {
            DietId = int.Parse(cboDietId.SelectedValue.ToString()),
            DietIdName = cboDietId.Text,
            MealId = int.Parse(cboMealId.SelectedValue.ToString()),
            MealIdName = cboMealId.Text,
            PlusByDay = new Dictionary<string, List<AssistDietMenuDetailDietPlus>>(StringComparer.OrdinalIgnoreCase)
        };
        PlusCompat.EnsureAllDays(_currentDetail.PlusByDay);
        return true;
    }

    /// <summary>
    /// _dow is set to 2, the value ApplyDay gives "mon", whatever day is passed.
    /// </summary>
    private void ResetDayPlusUiToEmpty(string day = "mon")
    {
        _selectedDay = day;
        _dow = 2;

        // SIEMPRE dejar el grid bien configurado aunque sea vacío
        EnsureDayPlusGridConfigured();

        // limpiar filas sin tocar columnas
        dgvDayPlus.Rows.Clear();

        UpdateDayPlusCount();
        UpdateSelectedDayUi(_selectedDay);
        HighlightDayButton(_selectedDay);
    }

    /// <summary>
    /// Merges duplicate PLUs of the selected day into one entry each, summing quantities and
    /// renumbering LineOrder from 1 in first-seen order. With byPluAndName, (A,"x",2), (a,"x",0)
    /// and (B,"",1) become A "x" 3 with LineOrder 1 and B 1 with LineOrder 2.
    /// </summary>
    private void ConsolidateCurrentDay(bool byPluAndName)
    {
        if (_currentDetail == null) return;

        // asegura que siempre existan las 7 llaves
        string dayKey = PlusCompat.NormalizeDay(_selectedDay);
        PlusCompat.EnsureAllDays(_currentDetail.PlusByDay);

        // A missing or null day list is treated as empty.
        var srcListDia = _currentDetail.PlusByDay.TryGetValue(dayKey, out var x) ? x : [];
        var src = srcListDia ?? [];
        var map = new Dictionary<string, AssistDietMenuDetailDietPlus>(StringComparer.OrdinalIgnoreCase);
        var keys = new List<string>();

        foreach (var it in src)
        {
            var plu = (it.Plu ?? "").Trim();
            if (string.IsNullOrWhiteSpace(plu)) continue;

            var name = (it.PluName ?? "").Trim();
            // A zero or negative quantity counts as 1 when summed.
            var qty = it.Quantity <= 0 ? 1m : it.Quantity;

            var key = byPluAndName ? (plu + "|" + name).ToLowerInvariant() : plu.ToLowerInvariant();

            // The first entry for a key keeps its PLU spelling, name and IsMod; later ones only
            // add their quantity.
            if (map.TryGetValue(key, out var ex))
                ex.Quantity += qty;
            else
            {
                map[key] = new AssistDietMenuDetailDietPlus
                {
                    Plu = plu,
                    PluName = name,
                    Quantity = qty,
                    IsMod = it.IsMod
                };
                keys.Add(key);
            }
        }

        var merged = keys.Select(k => map[k]).ToList();
        for (int i = 0; i < merged.Count; i++) merged[i].LineOrder = i + 1;

        // The day list is replaced by new objects, so entries in the old list keep their own
        // quantities.
        _currentDetail.PlusByDay[dayKey] = merged;
    }

    private void btnConsolidateDay_Click(object sender, EventArgs e)
    {
        if (!EnsureCurrentDetailForEditing()) return;

        // Grid edits are saved into the detail first; otherwise reloading the grid after
        // consolidating would drop changes not yet copied.
        CommitDayGridEdits();
        SaveGridToCurrentDay();
        ConsolidateCurrentDay(byPluAndName: true);
        LoadDayToGrid(_selectedDay);
        UpdateDayPlusCount();
    }

    /// <summary>
    /// Writes the textbox values into the row at _editingDayPlusRowIndex and saves the day. Returns
    /// false when no row is being edited, the index is out of range or the PLU is blank.
    /// </summary>
    private bool UpdateSelectedDayPlusRowFromTextboxes()
    {
        if (_editingDayPlusRowIndex < 0)
            return false;

        if (_editingDayPlusRowIndex >= dgvDayPlus.Rows.Count)
            return false;

        string plu = (txbDayPlu.Text ?? "").Trim();
        if (string.IsNullOrWhiteSpace(plu))
            return false;

        // An unreadable or non-positive quantity becomes 1; quantities are stored as text with up
        // to two decimals, so 3 gives "3" and 1.5 gives "1.5".
        if (!decimal.TryParse((txbDayPluQty.Text ?? "").Trim(), out decimal qty) || qty <= 0)
            qty = 1m;

        string name = (txbDayPluName.Text ?? "").Trim();
        // A blank name is looked up from the PLU; the Mod cell is left as it was.
        if (string.IsNullOrWhiteSpace(name))
            name = LookupPluName(plu);

        var row = dgvDayPlus.Rows[_editingDayPlusRowIndex];
        row.Cells["Plu"].Value = plu;
        row.Cells["Qty"].Value = qty.ToString("0.##");
        row.Cells["Nombre"].Value = name;

        CommitDayGridEdits();
        SaveGridToCurrentDay();
        UpdateDayPlusCount();
        return true;
    }

    private void AddDayPlusFromTextboxes()
    {
        EnsureDayPlusGridConfigured();

        string plu = (txbDayPlu.Text ?? "").Trim();
        if (string.IsNullOrWhiteSpace(plu)) return;

        if (!decimal.TryParse((txbDayPluQty.Text ?? "").Trim(), out decimal qty) || qty <= 0)
            qty = 1m;

        string name = (txbDayPluName.Text ?? "").Trim();
        if (string.IsNullOrWhiteSpace(name))
            name = LookupPluName(plu);

        // The mod flag for a new row comes from the PLU catalog.
        bool isModCalc = IsPluMod(plu ?? "");
        // Add al DataGridView usando columnas: Nombre, Qty, Plu
        // (ponlas en orden tipo Datagridview para que no se mezclen, tal cual lo tienes)
        dgvDayPlus.Rows.Add("", "", plu, qty.ToString("0.##"), name, isModCalc);

        CommitDayGridEdits();
        SaveGridToCurrentDay();
        UpdateDayPlusCount();
        dgvDayPlus.ClearSelection();
        dgvDayPlus.CurrentCell = null;
        // Resets the edit index so a later textbox update does not overwrite an old row.
        _editingDayPlusRowIndex = -1;
    }

    /// <summary>
    /// Returns true only when the catalog index has the PLU and its "Mod" column, trimmed, equals
    /// "1".
    /// </summary>
    private bool IsPluMod(string plu)
    {
        if (string.IsNullOrWhiteSpace(plu))
            return false;

        if (_varGlobals.idxCatPlus == null)
            return false;

        if (_varGlobals.idxCatPlus.TryGetValue(plu, out var row))
        {
            return row?["Mod"]?.ToString()?.Trim() == "1";
        }

        return false;
    }

    private void CommitDayGridEdits()
    {
        if (!dgvDayPlus.IsCurrentCellInEditMode) return;

        dgvDayPlus.EndEdit();
        dgvDayPlus.CommitEdit(DataGridViewDataErrorContexts.Commit);
    }


    /// <summary>
    /// Escapes a value for a DataView filter: "[" becomes "[[]" and a single quote is doubled, so
    /// "a'b[1]" gives "a''b[[]1]". Null or empty is returned as given.
    /// </summary>
    private static string EscapeFilterValue(string? value)
    {
        if (string.IsNullOrEmpty(value)) return value;

        // Replace [ with [[]
        // Replace ' with ''
        return value.Replace("[", "[[]").Replace("'", "''");
    }
    /// <summary>
    /// Colours the whole row from the length and prefix of its id and its mod value; the header row
    /// is skipped.
    /// </summary>
    private void dgvPlus_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
    {
        if (e.RowIndex < 0) return;

        var row = ((DataGridView)sender).Rows[e.RowIndex];
        string Id = row.Cells["id"].Value?.ToString() ?? string.Empty;
        int modlnt;
        // A missing or non-numeric mod value counts as 0.
        int modlnt_long = int.TryParse(row.Cells["mod"].Value?.ToString(), out modlnt) ? modlnt : 0;

        int idRow = Id.Length;
        Color backColor;

        // "1234" is light blue, "88812" yellow, "12345" green-yellow with mod 0 or lemon chiffon
        // otherwise, and "123456" yellow.
        if (idRow < 5) backColor = Color.LightBlue;
        else if (Id.StartsWith("888") || Id.StartsWith("889") || Id.StartsWith("89") || Id.StartsWith('9')) backColor = Color.Yellow;
        else backColor = (idRow == 5 ? (modlnt_long == 0 ? Color.GreenYellow : Color.LemonChiffon) : Color.Yellow);
        row.DefaultCellStyle.BackColor = backColor;
    }
}
