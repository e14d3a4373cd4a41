using System.Data;
using BelteLor.Classes;

namespace BelteLor
{
    /// <summary>
    /// This form allows users to manage diet menus by selecting diets and meals,
    /// viewing and editing menu details, and adjusting day-specific PLUs.
    /// It provides functionality to filter available PLUs by diet, meal, category, and modifier status,
    /// and supports adding, replacing, and removing PLUs for specific days.
    /// It also includes features for randomizing day PLUs based on filter criteria and managing PLU catalogs.
    /// </summary>
    public partial class FrmDiets_v1 : Form
    {
        /// <summary>
        /// Handles the CellFormatting event of the dgvDayPlus DataGridView.
        /// </summary>
        private void dgvDayPlus_CellFormatting(object? sender, DataGridViewCellFormattingEventArgs e)
        {
            // Formatting fires for header cells too (index -1); those have no data row to read.
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
                return;

            var dgv = (DataGridView)sender!;
            var row = dgv.Rows[e.RowIndex];

            // Nunca hacemos null-check sobre el valor, todo se resuelve como string "seguro"
            string plu = (Convert.ToString(row.Cells["Plu"].Value) ?? "").Trim();

            // A null or non-bool value in Mod counts as not a modifier, so empty cells never
            // throw.
            bool isMod = row.Cells["Mod"].Value is bool b && b; // Tratamos Mod como bool, con fallback false

            // ---- Fondo por tipo de PLU ----
            Color backColor;
            // Codes shorter than five characters, including an empty or null code, get their own
            // colour before any prefix test, so "88" or "9" is blue, not yellow.
            if (plu.Length < 5)
            {
                backColor = Color.LightBlue;
            }
            else if (plu.StartsWith("888") || plu.StartsWith("889") ||
                     plu.StartsWith("89") || plu.StartsWith('9'))
            {
                backColor = Color.Yellow;
            }
            else if (plu.Length == 5)
            {
                // Only five-character codes outside those prefixes reach here; the Mod flag then
                // picks between the two greens.
                backColor = isMod ? Color.LemonChiffon : Color.GreenYellow;
            }
            else
            {
                // Any code longer than five characters that escaped the prefix test also ends up
                // yellow.
                backColor = Color.Yellow;
            }

            e.CellStyle.BackColor = backColor;

            // ---- Comprobar “coincidencia” con el catálogo ----
            bool atypical = false;
            string mismatchMsg = "";

            // The catalogue check runs only for five-character codes found in the index; any other
            // code is never marked as differing, whatever its name or Mod.
            if (plu.Length == 5 &&
                _varGlobals.idxCatPlus != null &&
                _varGlobals.idxCatPlus.TryGetValue(plu, out DataRow? catRow) &&
                catRow != null)
            {
                var nameInPlu = (Convert.ToString(row.Cells["Nombre"].Value) ?? "").Trim();
                var nameInCat = (Convert.ToString(catRow["Nombre_Largo"]) ?? "").Trim();

                // The catalogue Mod is read as text and only "1" means modifier; null becomes "0",
                // and any other value such as "true" or "2" counts as base.
                string modInCatStr = (Convert.ToString(catRow["Mod"]) ?? "0").Trim();
                bool modInCat = modInCatStr == "1";

                // Comparación de nombre: sin espacios exteriores y sin distinguir mayúsculas/minúsculas
                if (!string.Equals(nameInPlu, nameInCat, StringComparison.OrdinalIgnoreCase))
                {
                    // Both checks run, so a row can collect both messages, for example "Nombre
                    // distinto al catálogo. MOD distinto al catálogo."
                    atypical = true;
                    mismatchMsg += "Nombre distinto al catálogo. ";
                }

                // Comparación de MOD: simple igualdad bool
                if (isMod != modInCat)
                {
                    atypical = true;
                    mismatchMsg += "MOD distinto al catálogo.";
                }
            }

            if (atypical)
            {
                e.CellStyle.ForeColor = Color.DarkRed;

                // The fonts are applied only when set, so before they exist the grid keeps its
                // default font.
                if (_dayPlusFontMismatch != null)
                    e.CellStyle.Font = _dayPlusFontMismatch;

                // Formatting is raised once per cell, but the tooltip belongs to the Plu cell
                // only, so it is written just while that column is formatted.
                if (dgv.Columns[e.ColumnIndex].Name == "Plu")
                {
                    var tip =
                        "Este PLU no coincide con el catálogo actual.\n" +
                        "Se conserva el valor histórico.\n" +
                        mismatchMsg;

                    // Setting ToolTipText on a cell can raise another formatting pass, so it is
                    // assigned only when the text really changes.
                    if (row.Cells["Plu"].ToolTipText != tip)
                        row.Cells["Plu"].ToolTipText = tip;
                }
            }
            else
            {
                e.CellStyle.ForeColor = SystemColors.ControlText;

                if (_dayPlusFontRegular != null)
                    e.CellStyle.Font = _dayPlusFontRegular;

                // Clearing only when non-empty likewise avoids an extra repaint on every
                // formatting pass.
                if (dgv.Columns[e.ColumnIndex].Name == "Plu" &&
                    row.Cells["Plu"].ToolTipText.Length > 0)
                {
                    row.Cells["Plu"].ToolTipText = "";
                }
            }
        }

        /// <summary>
        /// Handles the SelectionChanged event of the dgvDayPlus DataGridView.
        /// </summary>
        private void dgvDayPlus_SelectionChanged(object? sender, EventArgs e)
        {
            // While the grid is being refilled the selection jumps around; reacting here would
            // copy passing rows into the edit boxes.
            if (_isSyncingDayGrid)
                return; // do nothing while syncing

            // Si estamos gestionando Ctrl+click a mano, ignoramos este evento
            if (_ignoreDayPlusSelectionChanged)
                return; // some handler is managing selection changes manually, so we ignore this event to prevent double-processing or interference.

            var drv = dgvDayPlus.CurrentRow;

            // A current row that is not selected, as after a Ctrl-click has deselected it, is
            // treated as no row at all, so editing stops and the boxes are emptied.
            if (drv == null || !drv.Selected)
            {
                _editingDayPlusRowIndex = -1;
                txbDayPlu.Clear();
                txbDayPluQty.Clear();
                txbDayPluName.Clear();
                return;
            }

            // Memorizamos el índice que se está editando
            _editingDayPlusRowIndex = drv.Index;

            txbDayPlu.Text = Convert.ToString(drv.Cells["Plu"].Value) ?? "";
            txbDayPluQty.Text = Convert.ToString(drv.Cells["Qty"].Value) ?? "";
            txbDayPluName.Text = Convert.ToString(drv.Cells["Nombre"].Value) ?? "";
        }

        private void dgvDayPlus_CellMouseDown(object? sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex < 0)
                return;

            // Solo nos interesa cuando se pulsa Ctrl
            if ((ModifierKeys & Keys.Control) != Keys.Control)
            {
                // Resetting here keeps a stale Ctrl-press from an earlier click from being matched
                // in MouseUp.
                _ctrlMouseDownRowWasSelected = false;
                _ctrlMouseDownRowIndex = -1;
                return;
            }

            _ctrlMouseDownRowIndex = e.RowIndex;
            // The selection state is taken before the grid's own Ctrl-click toggle runs; MouseUp
            // uses it to decide the final state.
            _ctrlMouseDownRowWasSelected = dgvDayPlus.Rows[e.RowIndex].Selected;
            // NO determinamos el estado final aquí; lo hacemos en MouseUp.
        }
        private void dgvDayPlus_CellMouseUp(object? sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex < 0)
                return;

            // Solo manejamos el caso Ctrl + clic
            if ((ModifierKeys & Keys.Control) != Keys.Control)
                return;

            // Y sólo si lo que se arrancó en MouseDown es la misma fila
            if (_ctrlMouseDownRowIndex != e.RowIndex)
                return;

            // The selection is changed in code below; the flag keeps SelectionChanged from running
            // during it, and finally always clears it, even on an exception.
            _ignoreDayPlusSelectionChanged = true;
            try
            {
                var row = dgvDayPlus.Rows[e.RowIndex];

                if (_ctrlMouseDownRowWasSelected)
                {
                    // Si la fila estaba seleccionada, evitamos la deselección nativa
                    // y reseteamos la selección a "nada".

                    dgvDayPlus.ClearSelection();
                    // Clearing CurrentCell too stops the grid from showing a current row after the
                    // selection is emptied.
                    dgvDayPlus.CurrentCell = null;

                    _editingDayPlusRowIndex = -1;
                    txbDayPlu.Clear();
                    txbDayPluQty.Clear();
                    txbDayPluName.Clear();
                }
                else
                {
                    // Si la fila no estaba seleccionada, forzamos la selección nosotros
                    dgvDayPlus.ClearSelection();
                    // Only this row stays selected, so a Ctrl-click never builds a multi-selection
                    // here.
                    row.Selected = true;

                    // Ponemos algo en CurrentCell para que el SelectionChanged
                    // posterior tenga CurrentRow != null y refresque todo.
                    var firstVisibleCell = row.Cells
                        .Cast<DataGridViewCell>()
                        .FirstOrDefault(c => c.Visible);

                    // A row with no visible cell leaves CurrentCell unchanged; the edit boxes are
                    // still filled from the row below.
                    if (firstVisibleCell != null)
                        dgvDayPlus.CurrentCell = firstVisibleCell;

                    // Refrescamos el estado de edición igual que haría dgvDayPlus_SelectionChanged
                    _editingDayPlusRowIndex = row.Index;
                    txbDayPlu.Text = Convert.ToString(row.Cells["Plu"].Value) ?? "";
                    txbDayPluQty.Text = Convert.ToString(row.Cells["Qty"].Value) ?? "";
                    txbDayPluName.Text = Convert.ToString(row.Cells["Nombre"].Value) ?? "";
                }
            }
            finally
            {
                _ignoreDayPlusSelectionChanged = false;
                _ctrlMouseDownRowWasSelected = false;
                _ctrlMouseDownRowIndex = -1;
            }
        }





        // -------- cmbPluFilterMod --------

        private void cboPluFilterMod_SelectedIndexChanged(object? sender, EventArgs e)
        {
            // Index 0 clears the filter, 1 keeps only base codes, 2 only modifier codes; any other
            // index leaves the text box as it is but still reruns the query.
            switch (cboPluFilterMod.SelectedIndex)
            {
                case 0: // vacío
                    txbPluFilterMod.Clear();
                    break;
                case 1: // 0  → solo base
                    txbPluFilterMod.Text = "0";
                    break;
                case 2: // 1 → solo mods
                    txbPluFilterMod.Text = "1";
                    break;
            }

            PluQryData(15);
        }
        private void RefreshPaintSetsFromCurrentMenuDetails()
        {
            // Toma siempre el DataSource "bueno": BindingSource si existe; si no, la lista directa
            var src = (dgvDietMenuDetails.DataSource as BindingSource)?.List as IEnumerable<AssistDietMenuDetailDiet>
                      ?? dgvDietMenuDetails.DataSource as IEnumerable<AssistDietMenuDetailDiet>
                      ?? Enumerable.Empty<AssistDietMenuDetailDiet>();

            // Pairs are built from whatever list the grid shows, so the combo colours follow the
            // rows on screen, not the whole database; with no data source both sets come out
            // empty.
            _pairsInCurrentMenu = src
                .Select(x => (x.DietId, x.MealId))
                .ToHashSet();

            _dietIdsWithAnyCombination = _pairsInCurrentMenu
                .Select(p => p.DietId)
                .ToHashSet();

            // The combos are owner-drawn from these sets, so they must be repainted once the sets
            // change.
            cboDietId.Invalidate();
            cboMealId.Invalidate();
        }
        private void EnableMealComboOwnerDraw()
        {
            cboMealId.DrawMode = DrawMode.OwnerDrawFixed;
            // Removing before adding keeps a second call from attaching the handler twice, which
            // would draw each item twice.
            cboMealId.DrawItem -= cboMealId_DrawItem;
            cboMealId.DrawItem += cboMealId_DrawItem;

            // Refresca al cambiar DIET (el color depende de la DIET seleccionada)
            cboDietId.SelectedValueChanged -= cboDietId_SelectedValueChanged_ForMeals;
            cboDietId.SelectedValueChanged += cboDietId_SelectedValueChanged_ForMeals;
        }

        private void cboDietId_SelectedValueChanged_ForMeals(object? sender, EventArgs e)
        {
            // Repinta MEALs cuando cambia la DIET seleccionada
            cboMealId.Invalidate();
        }

        private void cboDietId_DrawItem(object? sender, DrawItemEventArgs e)
        {
            if (e.Index < 0)
                return;

            var combo = (ComboBox)sender!;
            var item = combo.Items[e.Index];
            int valueId = 0;
            string text = combo.GetItemText(item);

            // Only DataRowView items carry an id; any other item keeps id 0, which is only marked
            // as having combinations if 0 is present in the set.
            if (item is DataRowView drv)
            {
                // Convert.ToInt32 throws if the value column holds DBNull or non-numeric text.
                valueId = Convert.ToInt32(drv[combo.ValueMember]);
            }

            bool hasAny = _dietIdsWithAnyCombination.Contains(valueId);

            bool selected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;

            var normalBack = Color.MistyRose; // sin combinaciones
            var normalFore = Color.Maroon;   // texto de aviso

            // The selection highlight always wins; the warning colours show only on unselected
            // items.
            var back = selected ? SystemColors.Highlight :
                        (hasAny ? e.BackColor : normalBack);
            var fore = selected ? SystemColors.HighlightText :
                        (hasAny ? e.ForeColor : normalFore);

            using (var b = new SolidBrush(back))
                e.Graphics.FillRectangle(b, e.Bounds);

            TextRenderer.DrawText(
                e.Graphics,
                text,
                e.Font!,
                e.Bounds,
                fore,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter
            );

            e.DrawFocusRectangle();
        }

        private void EnableDietComboOwnerDraw()
        {
            cboDietId.DrawMode = DrawMode.OwnerDrawFixed;
            cboDietId.DrawItem -= cboDietId_DrawItem;
            cboDietId.DrawItem += cboDietId_DrawItem;
        }

        private void cboMealId_DrawItem(object? sender, DrawItemEventArgs e)
        {
            if (e.Index < 0)
                return;

            var combo = (ComboBox)sender!;
            var item = combo.Items[e.Index];
            int valueId = 0;
            string text = combo.GetItemText(item);

            if (item is DataRowView drv)
                valueId = Convert.ToInt32(drv[combo.ValueMember]);

            int dietId = 0;
            // With no diet selected, dietId stays 0 and no meal is marked as missing.
            if (cboDietId.SelectedValue != null && int.TryParse(cboDietId.SelectedValue.ToString(), out int dId))
                dietId = dId;

            bool isSelected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
            bool missingInMenu = (dietId != 0 &&
                                  !_pairsInCurrentMenu.Contains((dietId, valueId)));

            // Colores: base (normal), rojo suave si la combinación no existe en el menú, y si está seleccionado manda el highlight del sistema
            var normalBack = Color.MistyRose;  // acento suave
            var normalFore = Color.Maroon;    // texto de acento
            var usedBack = isSelected ? SystemColors.Highlight : (missingInMenu ? normalBack : e.BackColor);
            var usedFore = isSelected ? SystemColors.HighlightText : (missingInMenu ? normalFore : e.ForeColor);

            using (var b = new SolidBrush(usedBack))
                e.Graphics.FillRectangle(b, e.Bounds);

            TextRenderer.DrawText(
                e.Graphics,
                text,
                e.Font!,
                e.Bounds,
                usedFore,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter
            );

            e.DrawFocusRectangle();
        }
        /// <summary>
        /// The filter group is locked first, so every early return below leaves it disabled until
        /// the user picks a new diet and meal.
        /// </summary>
        private void ContinueCaptureIfEnabled(int? dietIdBefore, string? mealNameBefore)
        {
            // 1) Lock/Unlock: mientras se re-sincroniza “bloqué”
            groupBox4.Enabled = false;

            // 2) Si chkContinue está desactivado, terminamos: “libre” y panel listo para una nueva combinación.
            if (!chkContinue.Checked)
                return;

            // 3) Si chkContinue está ACTIVADO, avanzamos a la siguiente DIET/MEAL en la secuencia fija.

            // Si no se pudo leer la DIET (combo vacío), no podemos continuar
            if (dietIdBefore == null)
                return;

            // Normaliza la MEAL de referencia tal y como estaba en la UI
            string normalizedOld = (mealNameBefore ?? "").Trim().ToUpperInvariant();

            // Localiza en qué posición de la secuencia fija está esa MEAL
            int idx = Array.IndexOf(_continueMeals, normalizedOld);

            // Si el nombre de MEAL no pertenece a la secuencia, salimos sin avanzar
            if (idx < 0)
                return;

            // The last entry of the fixed sequence ends the cycle for the current diet; every
            // earlier entry moves on to the next meal.
            int lastIndexInSequence = _continueMeals.Length - 1;

            // Caso 1: NO estamos en DINNER (última de la lista)
            // → mantenemos la misma DIET y pasamos a la siguiente MEAL de la secuencia.
            if (idx < lastIndexInSequence)
            {
                // Mantenemos la DIET actual; avanzamos a la SIGUIENTE MEAL de la secuencia
                // (BREAKFAST→MID→MEAL_1→MEAL_2→DINNER).
                SetComboSelectedValueSafe(cboDietId, dietIdBefore.Value); // Mantiene la misma DIET en el grid y en el control.
                // If the next meal name is not in the combo, the meal selection stays as it was.
                SelectMealByNameUpper(_continueMeals[idx + 1]); // Selección de la siguiente MEAL que toque en la secuencia fija, simple y segura.
                cboMealId.Focus(); // Permitimos usar el cursor directamente para visualizar la nueva combinación
                groupBox4.Enabled = true; // Dejamos Filtros de PLU listos para usar; el usuario puede ajustar si lo desea y elegir un PLU para añadir a la combinación nueva.
            }
            // Caso 2: SI estamos en DINNER (último de la lista)
            // → terminamos la secuencia para esta DIET y reseteamos ambos combos.
            else
            {
                // Estamos en DINNER → fin de secuencia para esta DIET:
                // reseteamos ambos combos para obligar a elegir una nueva combinación
                cboDietId.SelectedIndex = -1; // Seleccionar un -1 es una forma de inicializar ambos combos a "nada seleccionado", lo que obliga al usuario a elegir una nueva combinación.
                // Both combos are cleared together so no half-chosen diet and meal pair is left
                // selected.
                cboMealId.SelectedIndex = -1;
                cboDietId.Focus(); // Coloca el foco en el combo de Diets para que el usuario pueda seleccionar fácilmente la nueva combinación
                groupBox4.Enabled = false; // deja los filtros deshabilitados hasta que se seleccione una nueva combinación válida
            }
        }
        private void SetComboSelectedValueSafe(ComboBox combo, int value)
        {
            for (int i = 0; i < combo.Items.Count; i++)
            {
                if (combo.Items[i] is DataRowView drv &&
                    Convert.ToInt32(drv[combo.ValueMember]) == value)
                {
                    combo.SelectedIndex = i;
                    return;
                }
            }
            // A missing value clears the selection rather than leaving the previous diet shown.
            combo.SelectedIndex = -1; // Si no se encuentra el valor, se limpia la selección para evitar inconsistencias en el control.
        }
        private void SelectMealByNameUpper(string mealNameUpper)
        {
            for (int i = 0; i < cboMealId.Items.Count; i++)
            {
                // Names are trimmed and upper-cased on both sides, so the match ignores case and
                // spaces around the name.
                string name = cboMealId.GetItemText(cboMealId.Items[i]).Trim().ToUpperInvariant();
                if (name == mealNameUpper)
                {
                    cboMealId.SelectedIndex = i;
                    return;
                }
            }
        }
        /// <summary>
        /// Handles the KeyPress event of the txbDayPluQty TextBox.
        /// </summary>
        private void txbDayPluQty_KeyPress(object? sender, KeyPressEventArgs e)
        {
            TextBox input = (TextBox)sender!;
            // The separator follows the current culture, so a comma or a point is accepted
            // depending on the machine settings.
            string decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            // Permitir dígitos
            if (char.IsDigit(e.KeyChar))
                return;

            // Permitir teclas de control (ej: Backspace)
            if (e.KeyChar == (char)Keys.Back)
                return;

            // Permitir solo una vez el separador decimal
            if (e.KeyChar.ToString() == decimalSeparator && !input.Text.Contains(decimalSeparator))
                return;

            // Bloquear cualquier otro carácter
            e.Handled = true;
        }

        /// <summary>
        /// Handles the KeyDown event of the txbDayPluQty TextBox.
        /// </summary>
        private void txbDayPluQty_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.Handled = true; // marca el Enter como procesado
                txbDayPluName.Focus();
            }
        }

        /// <summary>
        /// Handles the KeyDown event of the txbDayPluName TextBox.
        /// </summary>
        private void txbDayPluName_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.Handled = true;
                // Enter in the name box runs the add flow the same way a button click would,
                // including any checks it makes.
                btnAddDayPlu.PerformClick();   // dispara el mismo flujo que el botón
            }
        }

        /// <summary>
        /// Updates the enabled state of the groupBox4 controls based on the current selection and data.
        /// </summary>
        private void UpdateDayPlusGroupState()
        {
            // Requiere ambos combos seleccionados
            bool haveSelections = (cboDietId.SelectedIndex >= 0)
                               && (cboMealId.SelectedIndex >= 0);

            // Sigue la lógica simple basada en si hay una fila de Diets seleccionada o combinaciones seleccionadas:
            // Abrir cuando hay algo seleccionado; Cerrar/Limpiar si no hay selección; No salir si ya estamos editando 
            bool groupActive = (_currentDetail != null) || haveSelections;

            // Si hay una fila seleccionada en dgvDietMenuDetails, consideramos
            // que ya estamos en modo edición y listo para asociar PLUs.
            bool canEditLines = dgvDietMenuDetails.SelectedRows.Count > 0;

            // The group opens when a detail row is selected, when a current detail exists, or when
            // both combos have a value.
            groupBox4.Enabled = canEditLines || groupActive;
        }

        private void btnAddDayPlu_Click(object? sender, EventArgs e)
        {
        }

        private void btnPluRemove_Click(object? sender, EventArgs e)
        {
        }

        private void EnsureDayButtonFonts()
        {
            // Fonts are built once; later calls reuse them, so the bold fonts are not created
            // again on each refresh.
            if (_dayBtnFonts.Count > 0) return;

            foreach (var b in new[] { btnMonday, btnTuesday, btnWednesday, btnThursday, btnFriday, btnSaturday, btnSunday })
            {
                var normal = b.Font; // fuente actual del control
                var bold = new Font(b.Font, FontStyle.Bold);
                _dayBtnFonts[b] = (normal, bold);
            }
        }

        /// <summary>
        /// Event handler for the FormClosed event of the FrmDiets_v1 form,
        /// which disposes of the custom font resources used in the form to prevent memory leaks.
        /// </summary>
        private void FrmDiets_v1_FormClosed(object? sender, FormClosedEventArgs e)
        {
            _dayPlusFontMismatch?.Dispose();

            foreach (var pair in _dayBtnFonts.Values)
            {
                // Only the bold fonts were created here; the normal one belongs to the button and
                // is still in use by it.
                pair.Bold.Dispose();  // sólo liberamos el bold
                // Normal es la fuente original del control -> NO se dispone
            }
        }

        /// <summary>
        /// Obtiene los PLU candidatos a partir de <see cref="VarGlobalsService.DtCatPlus"/> aplicando los filtros (raíz 8xxxx,
        /// MOD sí/no y base-only). Devuelve PLUs únicos y no vacíos.
        /// </summary>
        /// <param name="rootFilter">Prefijo del PLU (p.ej., "8"); si está vacío, no filtra por raíz.</param>
        /// <param name="onlyBase">Si es true, sólo PLUs base (Mod="0" o equivalente).</param>
        /// <param name="requirePrice">Si es true, sólo con PVP &gt; 0 (si existe columna de precio).</param>
        /// <returns>Lista de PLU distintos.</returns>
        private List<string> GetCandidatePluIds(string rootFilter, bool onlyBase, bool requirePrice = false)
        {
            // A missing or empty catalogue yields an empty list, which the random picker treats as
            // nothing to draw.
            if (_varGlobals.DtCatPlus == null || _varGlobals.DtCatPlus.Rows.Count == 0)
                return new List<string>();

            return _varGlobals.DtCatPlus.AsEnumerable()
                .Where(r =>
                {
                    var plu = r.Field<string?>("Id"); // ya sabemos que RGlb_CatItems.Id es PK y no es nullable, pero check por si acaso
                    if (string.IsNullOrWhiteSpace(plu)) return false;
                    plu = plu.Trim();

                    // Longitud exacta 5
                    if (plu.Length != 5) return false;

                    // PLUs excluidos (están en catálogo pero no admitimos)
                    if (IsModPluPrefix(plu)) return false;

                    // --- Filtros aplicados ---
                    // Filtro por raíz 8xxxx
                    if (!string.IsNullOrWhiteSpace(rootFilter) && !plu.StartsWith(rootFilter)) return false;

                    // 0 = base, 1 = modificador
                    int modFlagNum = ModFlagFrom(r); // 0/1
                    // The price is read for every row even when requirePrice is false.
                    decimal price = PrecioFrom(r);

                    if (onlyBase && modFlagNum != 0) return false;
                    if (requirePrice && price <= 0m) return false;

                    // Si GlobalUseMods está desactivado, usar solo PLU base (que no tienen modificadores asociados)
                    return _varGlobals.GlobalUseMods || modFlagNum == 0;
                })
                .Select(r => r.Field<string>("Id")!.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Selecciona aleatoriamente 'count' PLUs para un día:
        /// el primero siempre será base (por eso pasamos primeroPool), y el resto usa pool alternativo.
        /// </summary>
        private List<string> PickRandomPluForDay( int count, bool includeMods,
            List<string> firstPluPool, List<string> basePool, List<string> allPool )
        {
            if (count <= 0) return new List<string>();
            // Without any base code no day is drawn at all, rather than a day whose first code is
            // not base.
            if (firstPluPool.Count == 0 || basePool.Count == 0) // mínimos base obligatorios
                return new List<string>();

            var result = new List<string>(count);

            // --- El primero siempre es base
            var first = firstPluPool[_random.Next(firstPluPool.Count)];
            result.Add(first);

            if (count == 1)
                return result;

            // --- Resto: elige el pool que corresponda según 'includeMods'
            // Safeguard: si allPool está vacío pero includeMods=true, usamos basePool como fallback.
            var pool = includeMods ? allPool : basePool;
            // An empty modifier pool falls back to the base pool, which is known to be non-empty
            // from the check above.
            if (pool.Count == 0)
                pool = basePool; // fallback de seguridad

            for (int i = 1; i < count; i++)
            {
                var plu = pool[_random.Next(pool.Count)];
                result.Add(plu);
            }

            return result;
        }


        /// <summary>
        /// Decide el valor del campo <c>Mod</c> que debe guardarse al insertar o reemplazar una línea de PLU.
        /// </summary>
        /// <param name="plu">Código PLU tal y como se va a guardar en la UI (5 dígitos).</param>
        /// <param name="rowIndexIfKnown">Índice de fila opcional cuando el origen es la rejilla (primera fila = base).</param>
        /// <returns><see langword="true"/> si debe guardarse <c>Mod = 1</c>; en caso contrario <see langword="false"/>.</returns>
        private bool ComputeIsModForInsertOrReplace(string plu, int rowIndexIfKnown = -1)
        {
            // IsPluMod is called before the early returns, so it runs even when its result is
            // ignored.
            bool isModRes = IsPluMod(plu);

            // With modifiers switched off globally, every line is stored as base.
            if (!_varGlobals.GlobalUseMods) return false;             // Si GlobalUseMods está desactivado, forzamos base

            // The first line of a day is always stored as base, whatever the code is.
            if (rowIndexIfKnown == 0) return false;                   // Primera fila → base; 1ª línea PLU del día → base

            return isModRes;
        }
        /// <summary>
        /// Event handler for the KeyPress event of the random day count textbox.
        /// </summary>
        private void txbRandom_KeyPress(object? sender, KeyPressEventArgs e)
        {
            // Solo aceptamos dígitos y la tecla BackSpace
            if (!char.IsDigit(e.KeyChar) && e.KeyChar != (char)Keys.Back)
            {
                // Only digits and Backspace get through when typed, so the count cannot be
                // negative or fractional; pasted text is not checked here.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
