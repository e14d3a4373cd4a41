/*
 * Saves the diet menu form and runs its day-of-week selection and per-day PLU grid. Saving posts
 * the menu header first, takes the id the server returns, then posts the chosen diet and meal with
 * its per-day PLUs under that id. Each response is merged into the shared lists and binding
 * sources in _varGlobals, so the grids refresh without a reload. The day code maps day numbers 1–7
 * (Sunday first) and label names to day keys such as "mon", highlights one label, and wires the
 * buttons and grid events that add, replace, move and remove PLU rows in the current day.
 * StoreOriginalLabelProperties has to run before PaintLabelColors, so that the original colour and
 * font can be put back.
 */
using System.Data;
using System.Diagnostics;
using Serilog;
using BelteLor.Common;

namespace BelteLor
{
    /// <summary>
    /// Diet menu editor form
    /// - Weekday labels: Click + selection highlight
    /// - PLU grid: dedicated columns (Plu, Qty, Nombre, Mod) + Move Up/Down
    /// </summary>
    public partial class FrmDiets_v1 : Form
    {
        /// <summary>
        /// Runs the save only when ValidateTxb passes. Any exception that gets this far is logged,
        /// and is shown in a message box unless the app started minimized.
        /// </summary>
        private async void btnSaveDietMenu_Click(object sender, EventArgs e)
        {
            try
            {
                if (ValidateTxb())
                {
                    await SaveDietMenu();
                }
            }
            catch (Exception ex)
            {
                if (!_varGlobals.GlobalStartMinimized)
                {
                    MessageBox.Show(ex.Message);
                }
                Log.Error(ex, "SaveDietMenu - {ex}", ex.Message);
            }
        }

        /// <summary>
        /// Saves in two steps: the menu header, then the diet detail under the header's id. The
        /// detail is only sent once the server has returned a menu with an id. Errors are caught
        /// here and are not passed on to the click handler.
        /// </summary>
        private async Task SaveDietMenu()
        {
            try
            {
                AssistDietMenu savedDietMenu = new AssistDietMenu();

                // A label text that doesn't parse leaves id at 0, so it is handled the same as an
                // empty label: as a new record.
                _ = int.TryParse(lblDietMenuId.Text, out int id);
                bool isNewRecord = id == 0;

                // DietMenuIsEnabled is always sent as 1, so saving from this form leaves the menu
                // enabled.
                AssistDietMenu dietMenu = new AssistDietMenu
                {
                    DietMenuDescription = txbDietMenuDesc.Text,
                    DietMenuIsEnabled = 1,
                    DietMenuName = txbDietMenuName.Text,
                    DietMenuId = id
                };

                ApiResult<List<AssistDietMenu>> postDietMenuResponse = await _httpRequestsClient.PostDietMenuAsync(dietMenu);

                if (postDietMenuResponse.Success)
                {
                    if (postDietMenuResponse.Data != null && postDietMenuResponse.Data.Count > 0)
                    {
                        // Only the first returned menu is used. Its values, not the text typed
                        // into the form, are what the grid shows afterwards.
                        savedDietMenu = postDietMenuResponse.Data.First();

                        if (isNewRecord)
                        {
                            // A new menu becomes a row appended to the DataTable behind the
                            // catalog binding source. This cast expects that source to be a
                            // DataTable.
                            DataRow dataRow = ((DataTable)_varGlobals.BsCatDietMenus.DataSource).NewRow();
                            dataRow["DietMenuId"] = savedDietMenu.DietMenuId;
                            dataRow["DietMenuName"] = savedDietMenu.DietMenuName;
                            dataRow["DietMenuDescription"] = savedDietMenu.DietMenuDescription;
                            dataRow["DietMenuIsEnabled"] = savedDietMenu.DietMenuIsEnabled;
                            ((DataTable)_varGlobals.BsCatDietMenus.DataSource).Rows.Add(dataRow);
                        }
                        else
                        {
                            // An existing menu is updated in place in the visible grid. Only the
                            // first row whose DietMenuId matches is changed, and if no row
                            // matches, nothing in the grid changes.
                            foreach (DataGridViewRow row in dgvDietMenus.Rows)
                            {
                                if (Convert.ToInt32(row.Cells["DietMenuId"].Value) == savedDietMenu.DietMenuId)
                                {
                                    row.Cells["DietMenuName"].Value = savedDietMenu.DietMenuName;
                                    row.Cells["DietMenuDescription"].Value = savedDietMenu.DietMenuDescription;
                                    row.Cells["DietMenuIsEnabled"].Value = savedDietMenu.DietMenuIsEnabled;
                                    break;
                                }
                            }
                        }
                    }
                }

                // If the menu post failed or returned no rows, savedDietMenu is still the empty
                // instance made above, with no id: the detail is not sent without its menu.
                int dietmenuid = savedDietMenu.DietMenuId;
                if (dietmenuid == 0)
                    throw new InvalidOperationException(postDietMenuResponse.ErrorMessage ?? "el servidor no devolvió el menú");

                bool saveDietDetailOk = await SaveDietMenuDetail(dietmenuid);
                if (!saveDietDetailOk)
                {
                    // A false result covers both an unselected diet or meal combo and a failed
                    // detail save. In either case the menu and detail inputs are cleared.
                    ClearDietMenu();
                    ClearDietDetail(false);
                }

                dgvDietMenuDetails.ClearSelection();
            }
            catch (Exception ex)
            {
                if (!_varGlobals.GlobalStartMinimized)
                {
                    MessageBox.Show("Error al grabar menu de dieta - " + ex.Message);
                }
                Log.Error(ex, "Error al grabar menu de dieta - {ex}", ex.Message);
            }
        }

        /// <summary>
        /// Sends the selected diet/meal pair with all seven days of PLUs, then merges what the
        /// server returns into the local lists. It returns false only when a combo has no selection
        /// or an exception is caught. Otherwise it reaches true whatever the response held.
        /// </summary>
        public async Task<bool> SaveDietMenuDetail(int dietmenuid)
        {
            try
            {
                if (cboDietId.SelectedIndex == -1 || cboMealId.SelectedIndex == -1)
                {
                    return false;
                }

                // dietId here is the combo's position, not its value. It is only written to the
                // debug output; the request below reads SelectedValue instead.
                int dietId = cboDietId.SelectedIndex;
                int mealId = Convert.ToInt32(cboMealId.SelectedValue);
                Debug.WriteLine($"DEBUG: dietId: {dietId}, mealId: {mealId}");

                // Pending cell edits are committed before the grid is copied into the current day.
                // Without that, a value still being typed would be left out of the saved PLUs.
                CommitDayGridEdits();
                SaveGridToCurrentDay();

                if (_currentDetail == null)
                {
                    _currentDetail = new AssistDietMenuDetailDiet();
                }

                // Every day key is made present before the PLUs are cloned. The request then
                // carries a copy, so later grid edits to _currentDetail don't change what was
                // sent.
                PlusCompat.EnsureAllDays(_currentDetail.PlusByDay);
                AssistDietMenuDetailDiet dietMenuDetailDiet = new AssistDietMenuDetailDiet
                {
                    DietId = int.Parse(cboDietId.SelectedValue.ToString()),
                    DietIdName = cboDietId.Text,
                    MealId = int.Parse(cboMealId.SelectedValue.ToString()),
                    MealIdName = cboMealId.Text,
                    PlusByDay = PlusCompat.ClonePlus(_currentDetail.PlusByDay)
                };

                AssistDietMenuDetail httpRequest = new AssistDietMenuDetail
                {
                    DietMenuId = dietmenuid,
                    DietMenuIdName = txbDietMenuName.Text,
                    Diets = new List<AssistDietMenuDetailDiet> { dietMenuDetailDiet }
                };

                ApiResult<List<AssistDietMenuDetail>> dietMenuDetailResponse = await _httpRequestsClient.PostDietMenuDetailAsync(httpRequest);

                if (dietMenuDetailResponse.Success)
                {
                    if (dietMenuDetailResponse.Data != null && dietMenuDetailResponse.Data.Count > 0)
                    {
                        List<AssistDietMenuDetailDiet> diets = dietMenuDetailResponse.Data[0].Diets;

                        if (diets != null && diets.Count > 0)
                        {
                            foreach (AssistDietMenuDetailDiet dietMenuDetailDietResponse in dietMenuDetailResponse.Data[0].Diets)
                            {
                                // DetailExists matches on the DietId and MealId pair in the
                                // diet/meal list, not on Id. If that list isn't bound, every
                                // returned diet counts as new.
                                bool isNew = !DetailExists(dietMenuDetailDietResponse.DietId, dietMenuDetailDietResponse.MealId);
                                var clonedPlus = PlusCompat.ClonePlus(dietMenuDetailDietResponse.PlusByDay);

                                if (isNew)
                                {
                                    // With no bound list, a new diet is not added anywhere
                                    // locally, neither to this list nor to LstDietMenusDetails.
                                    if (_varGlobals.BsDietsMenus.DataSource != null)
                                    {
                                        List<AssistDietMenuDetailDiet> dataSource =
                                            (List<AssistDietMenuDetailDiet>)_varGlobals.BsDietsMenus.DataSource;

                                        AssistDietMenuDetailDiet dietNew = new AssistDietMenuDetailDiet
                                        {
                                            Id = dietMenuDetailDietResponse.Id,
                                            DietId = dietMenuDetailDietResponse.DietId,
                                            DietIdName = dietMenuDetailDietResponse.DietIdName,
                                            MealId = dietMenuDetailDietResponse.MealId,
                                            MealIdName = dietMenuDetailDietResponse.MealIdName,
                                            PlusByDay = clonedPlus
                                        };

                                        dataSource.Add(dietNew);

                                        // The list is re-sorted by diet name, then by the meal's
                                        // rank in MealOrder (trimmed name), then by meal name. A
                                        // meal missing from MealOrder gets rank 99, so it sorts
                                        // after ranked meals of the same diet. ToList makes a new
                                        // list, which becomes the data source in place of the one
                                        // just added to.
                                        _varGlobals.BsDietsMenus.DataSource = dataSource
                                            .OrderBy(d => d.DietIdName)
                                            .ThenBy(d => MealOrder.TryGetValue((d.MealIdName ?? "").Trim(), out int o) ? o : 99)
                                            .ThenBy(d => (d.MealIdName?.Trim()) ?? "")
                                            .ToList();

                                        _varGlobals.BsDietsMenus.ResetBindings(false);

                                        AssistDietMenuDetail? existingMenuDetail =
                                            _varGlobals.LstDietMenusDetails.FirstOrDefault(d => d.DietMenuId == dietMenuDetailResponse.Data[0].DietMenuId);

                                        if (existingMenuDetail != null)
                                        {
                                            // The same dietNew object is placed in both the
                                            // diet/meal list and the menu's Diets list, so a later
                                            // change to one shows in the other.
                                            existingMenuDetail.Diets.Add(dietNew);
                                        }
                                        else
                                        {
                                            // A menu that has no detail entry yet gets one here,
                                            // holding just this diet.
                                            _varGlobals.LstDietMenusDetails.Add(
                                                new AssistDietMenuDetail
                                                {
                                                    DietMenuId = dietMenuDetailResponse.Data[0].DietMenuId,
                                                    DietMenuIdName = dietMenuDetailResponse.Data[0].DietMenuIdName,
                                                    Diets = new List<AssistDietMenuDetailDiet> { dietNew }
                                                });
                                        }

                                        // The sort is cleared and the source detached before
                                        // rebinding, so the reassignment rebuilds the view. The
                                        // sort is applied again after the new source is attached,
                                        // where that source can sort (a List<T> can't).
                                        _varGlobals.BsDietMenusDetails.Sort = null;
                                        _varGlobals.BsDietMenusDetails.DataSource = null;
                                        _varGlobals.BsDietMenusDetails.DataSource = _varGlobals.LstDietMenusDetails;
                                        if (_varGlobals.BsDietMenusDetails.SupportsSorting)
                                            _varGlobals.BsDietMenusDetails.Sort = "DietMenuId ASC";
                                        _varGlobals.BsDietMenusDetails.ResetBindings(false);
                                    }
                                }
                                else
                                {
                                    // An existing diet is found in the detail grid by its Id. The
                                    // cells are updated, and so is the bound object behind the
                                    // row, so the new PLUs stay with the row after a rebind.
                                    foreach (DataGridViewRow dgvDietMenuDetailsRow in dgvDietMenuDetails.Rows)
                                    {
                                        if (Convert.ToInt32(dgvDietMenuDetailsRow.Cells["Id"].Value) == dietMenuDetailDietResponse.Id)
                                        {
                                            dgvDietMenuDetailsRow.Cells["Id"].Value = dietMenuDetailDietResponse.Id;
                                            dgvDietMenuDetailsRow.Cells["DietIdName"].Value = dietMenuDetailDietResponse.DietIdName;
                                            dgvDietMenuDetailsRow.Cells["MealIdName"].Value = dietMenuDetailDietResponse.MealIdName;

                                            if (dgvDietMenuDetailsRow.DataBoundItem is AssistDietMenuDetailDiet rowVm)
                                            {
                                                rowVm.DietIdName = dietMenuDetailDietResponse.DietIdName;
                                                rowVm.MealIdName = dietMenuDetailDietResponse.MealIdName;
                                                rowVm.PlusByDay = clonedPlus;
                                            }
                                        }
                                    }
                                    // Resets the bindings so the grids show the values changed on
                                    // the bound objects.
                                    _varGlobals.BsDietsMenus.ResetBindings(false);
                                }
                            }
                        }
                    }
                }

                // The detail inputs are cleared after any save that didn't throw, including one
                // the server answered without success.
                ClearDietDetail(false);
                return true;
            }
            catch (Exception ex)
            {
                if (!_varGlobals.GlobalStartMinimized)
                {
                    MessageBox.Show("Error al grabar detalles de menu de dieta - " + ex.Message);
                }
                Log.Error(ex, "Error al grabar detalles de menu de dieta - {ex}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Moves the combo to the next higher value, by value rather than by list order. The items
        /// must be DataRowView. For example, with values 3, 1, 2 and the current value 2, the
        /// sorted list is [1, 2, 3] and 3 is selected. With the current value 3 nothing changes. If
        /// the current value isn't found, IndexOf gives -1 and the smallest value is selected.
        /// </summary>
        private void AvanzarValorCombo(ComboBox combo)
        {
            List<int> valoresOrdenados = combo.Items
                .Cast<DataRowView>()
                .Select(item => Convert.ToInt32(item[combo.ValueMember]))
                .OrderBy(val => val)
                .ToList();

            int valorActual = Convert.ToInt32(combo.SelectedValue);
            int indexActual = valoresOrdenados.IndexOf(valorActual);

            if (indexActual < valoresOrdenados.Count - 1)
            {
                combo.SelectedValue = valoresOrdenados[indexActual + 1];
            }
        }

        /// <summary>
        /// Reports whether the diet/meal list already holds this pair. It returns false when the
        /// binding source holds no List&lt;AssistDietMenuDetailDiet&gt;, including when it holds
        /// null.
        /// </summary>
        private bool DetailExists(int dietId, int mealId)
        {
            if (_varGlobals.BsDietsMenus.DataSource is not List<AssistDietMenuDetailDiet> list)
            {
                return false;
            }

            return list.Any(d => d.DietId == dietId && d.MealId == mealId);
        }

        // =====================================================================
        // DAY CONTAINERS / PLU GRID
        // =====================================================================

        private void LoadPluIntoDayTextboxes()
        {
            // Copies the first selected PLU row into the day inputs. PLU text shorter than 5
            // characters is ignored.
            if (dgvPlus.SelectedRows.Count <= 0)
            {
                return;
            }

            string pluRaw = dgvPlus.SelectedRows[0].Cells[0].Value?.ToString()?.Trim() ?? "";
            if (pluRaw.Length < 5)
            {
                return;
            }

            txbDayPlu.Text = pluRaw;
            txbDayPluName.Text = LookupPluName(pluRaw);
            // A quantity the user has already typed is kept. Only an empty box is set to 1.
            if (string.IsNullOrWhiteSpace(txbDayPluQty.Text))
            {
                txbDayPluQty.Text = "1";
            }
        }

        private void dgvPlus_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // if enabled, do not populate the  day PLU textboxes and select the dialy menu directly into
            //  the current day instead
            if (chkSendPlu.Checked)
            {
                SendPlu();
            }
            else LoadPluIntoDayTextboxes();
        }

        private void dgvPlus_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // if enabled, do not populate the  day PLU textboxes and select the dialy menu directly into
            //  the current day instead
            if (chkSendPlu.Checked)
            {
                SendPlu();
            }
            else
            {
                LoadPluIntoDayTextboxes();
                // After loading the inputs, the double-click runs the same add/replace path as
                // pressing the add button, so the PLU checks there still apply.
                btnAddDayPlu.PerformClick();
            }
        }

        /// <summary>
        /// Se ejecuta directmente la seleccion de Plu a un diw activo.
        /// </summary>
        private void SendPlu()
        {
            if (dgvPlus.SelectedRows.Count <= 0)
            {
                return;
            }

            if (cboDietId.SelectedIndex == -1 || cboMealId.SelectedIndex == -1)
            {
                return;
            }

            // Sends the selected PLU straight into the day that _dow names, with no use of the day
            // inputs. It does nothing without a selected PLU row and a selected diet and meal.
            DataGridViewRow row = dgvPlus.SelectedRows[0];
            string pluRaw = row.Cells[0].Value?.ToString()?.Trim() ?? "";
            // A null Mod value reads as "1", so a row with no Mod value counts as a modifier. Only
            // the exact text "1" makes isMod true.
            string modCell = row.Cells["Mod"].Value?.ToString()?.Trim() ?? "1";

            if (pluRaw.Length < 5)
            {
                return;
            }

            // PLUs starting with 9, 888, 889 or 89 are never sent from here.
            if (pluRaw.StartsWith('9') ||
                pluRaw.StartsWith("888") ||
                pluRaw.StartsWith("889") ||
                pluRaw.StartsWith("89"))
            {
                return;
            }

            bool isMod = modCell == "1";
            // With modifiers turned off, a modifier PLU is dropped instead of being added as a
            // plain item.
            if (!_varGlobals.GlobalUseMods && isMod)
            {
                return;
            }

            // este trozo de logica permite cargar los platillos en el dia actual sin
            //  utilizar los botones de dias.
            //  se debe utilizar la informacion de la pestaya Diets para determinar
            //  en que dia se cargara el platillo
            int tDow = _dow;
            string tDowName;
            // _dow uses 1 for Sunday through 7 for Saturday, the same numbering PaintLabelColors
            // uses. Any other value keeps the day already selected.
            switch (tDow)
            {
                case 1: tDowName = "sun"; break;
                case 2: tDowName = "mon"; break;
                case 3: tDowName = "tue"; break;
                case 4: tDowName = "wed"; break;
                case 5: tDowName = "thu"; break;
                case 6: tDowName = "fri"; break;
                case 7: tDowName = "sat"; break;
                default: tDowName = _selectedDay; break;
            }
            string targetDayKey = tDowName;
            if (
                !string.Equals(
                    targetDayKey,
                    _selectedDay,
                    StringComparison.OrdinalIgnoreCase))
            {
                // The day is switched only when it differs, compared without case, so the grid for
                // the current day isn't reloaded for nothing.
                SelectDay(targetDayKey);
            }

            if (!EnsureCurrentDetailForEditing())
            {
                return;
            }

            EnsureDayPlusGridConfigured();

            // A modifier is only added when the day already has a row whose Mod cell is true.
            // Otherwise the call does nothing.
            if (_varGlobals.GlobalUseMods && isMod)
            {
                var gridRows = dgvDayPlus.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow);
                if (!gridRows.Any(r => r.Cells["Mod"]?.Value is true))
                {
                    return;
                }
            }

            // When a row is selected, the PLU replaces it; otherwise it is appended. After either
            // one, the day inputs are cleared.
            if (!ReplaceSelectedPluInCurrentDay(pluRaw))
            {
                AddPluToCurrentDay(pluRaw);
            }

            txbDayPlu.Clear();
            txbDayPluName.Clear();
            txbDayPluQty.Clear();
        }

        /// <summary>
        /// Maps a day label's name to its day key. A label with any other name changes nothing.
        /// </summary>
        private void label_Click(object? sender, EventArgs e)
        {
            if (sender is not Label senderLbl)
            {
                return;
            }

            string selectedDay;
            switch (senderLbl.Name)
            {
                case "lblDowSun":
                    selectedDay = "sun";
                    break;

                case "lblDowMon":
                    selectedDay = "mon";
                    break;

                case "lblDowTue":
                    selectedDay = "tue";
                    break;

                case "lblDowWed":
                    selectedDay = "wed";
                    break;

                case "lblDowThu":
                    selectedDay = "thu";
                    break;

                case "lblDowFri":
                    selectedDay = "fri";
                    break;

                case "lblDowSat":
                    selectedDay = "sat";
                    break;

                default:
                    selectedDay = string.Empty;
                    break;
            }

            if (!string.IsNullOrWhiteSpace(selectedDay))
            {
                SelectDay(selectedDay);
            }
        }

        /// <summary>
        /// Every day label is reset first, so at most one label is highlighted at a time. A dow
        /// outside 1–7 leaves them all unhighlighted.
        /// </summary>
        private void PaintLabelColors(int dow)
        {
            ResetLabelColors(this);

            string? lblDowName;
            switch (dow)
            {
                case 1:
                    lblDowName = "lblDowSun";
                    break;

                case 2:
                    lblDowName = "lblDowMon";
                    break;

                case 3:
                    lblDowName = "lblDowTue";
                    break;

                case 4:
                    lblDowName = "lblDowWed";
                    break;

                case 5:
                    lblDowName = "lblDowThu";
                    break;

                case 6:
                    lblDowName = "lblDowFri";
                    break;

                case 7:
                    lblDowName = "lblDowSat";
                    break;

                default:
                    lblDowName = null;
                    break;
            }

            if (lblDowName == null)
            {
                return;
            }

            Label? lbl = FindLabelByName(this, lblDowName);
            if (lbl != null)
            {
                lbl.ForeColor = Color.Blue;
                // A new Font is made from the current one. The stored original font is what puts
                // it back, and ResetLabelColors releases this one.
                lbl.Font = new Font(lbl.Font, FontStyle.Bold);
            }
        }

        /// <summary>
        /// Searches depth-first in control order and returns the first label with that name, or
        /// null if there is none.
        /// </summary>
        private static Label? FindLabelByName(Control parentControl, string labelName)
        {
            foreach (Control ctrl in parentControl.Controls)
            {
                if (ctrl is Label lbl && lbl.Name == labelName)
                {
                    return lbl;
                }

                if (ctrl.HasChildren)
                {
                    Label? found = FindLabelByName(ctrl, labelName);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Only labels whose original colour or font was stored get them back. A label missing from
        /// the dictionaries keeps its current look.
        /// </summary>
        private void ResetLabelColors(Control parentControl)
        {
            foreach (Control ctrl in parentControl.Controls)
            {
                if (ctrl is Label lbl && lbl.Name.StartsWith("lblDow"))
                {
                    if (_originalLabelColors.ContainsKey(lbl.Name))
                    {
                        lbl.ForeColor = _originalLabelColors[lbl.Name];
                    }

                    if (_originalLabelFont.ContainsKey(lbl.Name))
                    {
                        // The highlight font made in PaintLabelColors is released once replaced.
                        var highlight = lbl.Font;
                        lbl.Font = _originalLabelFont[lbl.Name];
                        // The reference check keeps the stored original from being disposed when
                        // it is already the label's font.
                        if (!ReferenceEquals(highlight, lbl.Font)) highlight.Dispose();
                    }
                }

                if (ctrl.HasChildren)
                {
                    ResetLabelColors(ctrl);
                }
            }
        }

        /// <summary>
        /// Each call adds the handler again. Calling it twice makes one click run label_Click
        /// twice.
        /// </summary>
        private void AssignClickEvent(Control parentControl)
        {
            foreach (Control ctrl in parentControl.Controls)
            {
                if (ctrl is Label lbl && lbl.Name.StartsWith("lblDow"))
                {
                    lbl.Click += label_Click;
                }
                if (ctrl.HasChildren)
                {
                    AssignClickEvent(ctrl);
                }
            }
        }

        /// <summary>
        /// The first value stored per label is kept and is never overwritten. Run this before any
        /// highlight, or the bold font would be stored as the original.
        /// </summary>
        private void StoreOriginalLabelProperties(Control parentControl)
        {
            foreach (Control ctrl in parentControl.Controls)
            {
                if (ctrl is Label lbl && lbl.Name.StartsWith("lblDow"))
                {
                    if (!_originalLabelColors.ContainsKey(lbl.Name))
                    {
                        _originalLabelColors[lbl.Name] = lbl.ForeColor;
                    }

                    if (!_originalLabelFont.ContainsKey(lbl.Name))
                    {
                        _originalLabelFont[lbl.Name] = lbl.Font;
                    }
                }

                if (ctrl.HasChildren)
                {
                    StoreOriginalLabelProperties(ctrl);
                }
            }
        }

        private void RegisterDayPlusEvents()
        {
            // The flag makes later calls do nothing, so each grid event and button gets its
            // handler once.
            if (_dayPlusEventsRegistered)
                return;

            _dayPlusEventsRegistered = true;

            btnMonday.Click += (_, _) => SelectDay("mon");
            btnTuesday.Click += (_, _) => SelectDay("tue");
            btnWednesday.Click += (_, _) => SelectDay("wed");
            btnThursday.Click += (_, _) => SelectDay("thu");
            btnFriday.Click += (_, _) => SelectDay("fri");
            btnSaturday.Click += (_, _) => SelectDay("sat");
            btnSunday.Click += (_, _) => SelectDay("sun");

            btnPluUp.Click += (_, _) => MoveSelectedRow(-1);
            btnPluDown.Click += (_, _) => MoveSelectedRow(+1);
            btnPluRemove.Click += (_, _) => RemoveSelectedRow();
            btnPluRemove_2.Click += (_, _) => RemoveSelectedRow();

            dgvDayPlus.CellEndEdit += DgvDayPlus_CellEndEdit;

            dgvDayPlus.UserDeletedRow += (_, _) =>
            {
                // The flag blocks re-entry while the grid is being copied into the current day.
                if (_isSyncingDayGrid)
                {
                    return;
                }

                _isSyncingDayGrid = true;
                try
                {
                    CommitDayGridEdits();
                    SaveGridToCurrentDay();
                }
                finally
                {
                    _isSyncingDayGrid = false;
                }
            };

            dgvDayPlus.CellValidating += DgvDayPlus_CellValidating;

            dgvDayPlus.KeyDown += (_, e) =>
            {
                if (e.KeyCode == Keys.Delete)
                {
                    RemoveSelectedRow();
                    // Marking the key as handled makes RemoveSelectedRow the only thing that acts
                    // on Delete, so the grid doesn't act on the key as well.
                    e.Handled = true;
                }
            };

            // The count label follows row adds and removals. Cell edits don't raise these events,
            // so the add handler below updates the count itself.
            dgvDayPlus.RowsAdded += (_, _) => UpdateDayPlusCount();
            dgvDayPlus.RowsRemoved += (_, _) => UpdateDayPlusCount();

            // Removing before adding keeps the handler from being attached twice.
            dgvDayPlus.CellMouseUp -= this.dgvDayPlus_CellMouseUp;
            dgvDayPlus.CellMouseUp += this.dgvDayPlus_CellMouseUp;

            // A plain click narrows the selection to the current row. Ctrl+click is left to the
            // grid, so several rows can still be selected.
            dgvDayPlus.CellClick += (_, __) =>
            {
                if ((ModifierKeys & Keys.Control) == Keys.Control)
                {
                    return;
                }

                if (dgvDayPlus.CurrentRow == null)
                {
                    return;
                }

                dgvDayPlus.ClearSelection();

                dgvDayPlus.CurrentRow.Selected = true;
            };

            dgvDayPlus.MouseUp += (_, e) =>
            {
                if ((ModifierKeys & Keys.Control) == Keys.Control)
                {
                    return;
                }

                // A click on empty grid space clears the selection, the row being edited (-1) and
                // the day inputs. The flag is raised while this happens and is lowered in finally
                // even if a step throws.
                var hit = dgvDayPlus.HitTest(e.X, e.Y);
                if (hit.Type == DataGridViewHitTestType.None)
                {
                    _ignoreDayPlusSelectionChanged = true;
                    try
                    {
                        dgvDayPlus.ClearSelection();
                        dgvDayPlus.CurrentCell = null;
                        _editingDayPlusRowIndex = -1;
                        txbDayPlu.Clear();
                        txbDayPluQty.Clear();
                        txbDayPluName.Clear();
                    }
                    finally
                    {
                        _ignoreDayPlusSelectionChanged = false;
                    }
                }
            };

            btnAddDayPlu.Click += (_, _) =>
            {
                if (!EnsureCurrentDetailForEditing())
                {
                    return;
                }

                // Only a PLU of exactly 5 characters is accepted. LoadPluIntoDayTextboxes accepts
                // 5 or more, so a longer code it loads is rejected here.
                string plu = (txbDayPlu.Text ?? "").Trim();
                if (plu.Length != 5)
                {
                    return;
                }

                decimal qty;
                // A quantity that doesn't parse leaves 0, and any quantity of 0 or less becomes 1.
                // For example, "abc" or "-2" gives 1. The value is later written with "0.##", so
                // 2.50 is stored as "2.5".
                _ = decimal.TryParse((txbDayPluQty.Text ?? "").Trim(), out qty);
                if (qty <= 0)
                {
                    qty = 1;
                }

                string name = (txbDayPluName.Text ?? "").Trim();
                if (name.Length == 0)
                {
                    name = LookupPluName(plu);
                }

                EnsureDayPlusGridConfigured();
                CommitDayGridEdits();

                bool isMod = IsPluMod(plu);
                if (!_varGlobals.GlobalUseMods && isMod)
                {
                    return;
                }

                // With a row selected, that row is overwritten instead of a new one being added. A
                // selected new row aborts the add.
                if (dgvDayPlus.SelectedRows.Count > 0)
                {
                    DataGridViewRow row = dgvDayPlus.SelectedRows[0];
                    if (row.IsNewRow)
                    {
                        return;
                    }

                    int idx = row.Index;

                    // With modifiers on, a PLU at row 0 is never stored as a modifier, so a
                    // modifier always comes after an item. With modifiers off, Mod is always
                    // false.
                    bool newIsMod = _varGlobals.GlobalUseMods ? isMod && idx != 0 : false;
                    if (_varGlobals.GlobalUseMods && newIsMod)
                    {
                        // When the prompt returns false, the add is abandoned and the grid is left
                        // as it was.
                        if (!PromptForMod())
                        {
                            return;
                        }
                    }

                    row.Cells["Plu"].Value = plu;
                    row.Cells["Qty"].Value = qty.ToString("0.##");
                    row.Cells["Nombre"].Value = name;
                    row.Cells["Mod"].Value = newIsMod;

                    SaveGridToCurrentDay();
                    UpdateDayPlusCount();

                    txbDayPlu.Clear();
                    txbDayPluName.Clear();
                    txbDayPluQty.Clear();
                }
                else
                {
                    int count = dgvDayPlus.Rows.Count;

                    bool newIsMod = _varGlobals.GlobalUseMods ? isMod && count != 0 : false;
                    if (_varGlobals.GlobalUseMods && newIsMod)
                    {
                        if (!PromptForMod())
                        {
                            return;
                        }
                    }

                    // The values fill the columns in order: the first two stay empty, then Plu,
                    // Qty, Nombre and Mod. The rows are copied into the current day right away.
                    dgvDayPlus.Rows.Add("", "", plu, qty.ToString("0.##"), name, newIsMod);
                    SaveGridToCurrentDay();

                    // The selection is cleared after the add, so the next add appends another row
                    // instead of replacing the one just added.
                    dgvDayPlus.ClearSelection();
                    dgvDayPlus.CurrentCell = null;

                    UpdateDayPlusCount();

                    txbDayPlu.Clear();
                    txbDayPluName.Clear();
                    txbDayPluQty.Clear();
                }
            };
        }
    }
}
