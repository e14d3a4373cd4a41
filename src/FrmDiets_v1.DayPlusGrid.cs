/*
 * Lets the user edit a diet menu detail's list of PLU lines for one day of the week, and handles
 * selection in the diet menu master and detail grids. LoadDayToGrid copies the day's list from
 * _currentDetail.PlusByDay into dgvDayPlus. Cell edits, adds, removals and moves change the grid
 * first, then call SaveGridToCurrentDay, which rebuilds that day's list from the grid rows in
 * their displayed order. The _isSyncingDayGrid flag is shared by these methods so that grid events
 * raised during a load or sync skip a second sync. SelectDay saves the grid under the old day
 * before it loads the new one.
 */
using BelteLor.Common;
using System.Data;
using System.Globalization;
using System.Media;

namespace BelteLor
{
    public partial class FrmDiets_v1 : Form
    {
        /// <summary>
        /// Only a finished edit in the PLU column of a real row cleans the PLU and fills in Nombre
        /// and Mod. An edit in any column is committed and saved, so a Qty change reaches the model
        /// at once.
        /// </summary>
        private void DgvDayPlus_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // Setting cell values below, or a load already in progress, can raise this event
            // again; the flag turns that nested call into a no-op.
            if (_isSyncingDayGrid) return;

            _isSyncingDayGrid = true;
            try
            {
                if (e.RowIndex >= 0 && dgvDayPlus.Columns[e.ColumnIndex].Name == "Plu")
                {
                    var row = dgvDayPlus.Rows[e.RowIndex];

                    var plu = row.Cells["Plu"].Value?.ToString()?.Trim() ?? "";
                    // Keeps only digits, then at most five of them, e.g. " 12-34a56 " becomes
                    // "123456" and then "12345".
                    plu = new string(plu.Where(char.IsDigit).ToArray());
                    if (plu.Length > 5) plu = plu.Substring(0, 5);
                    row.Cells["Plu"].Value = plu;

                    var name = row.Cells["Nombre"].Value?.ToString()?.Trim() ?? "";
                    if (string.IsNullOrWhiteSpace(name))
                        row.Cells["Nombre"].Value = LookupPluName(plu);

                    // Si no se manejó manualmente, recién aquí asigna inicial para no machacar
                    var hasIsMod = row.Cells["Mod"].Value != null && row.Cells["Mod"].Value != DBNull.Value;
                    // Mod is set only when the cell is null or DBNull, so a value from a loaded
                    // row or from AddPluToCurrentDay is kept.
                    if (!hasIsMod)
                        row.Cells["Mod"].Value = ComputeIsModForInsertOrReplace(plu, e.RowIndex);
                }

                CommitDayGridEdits();
                SaveGridToCurrentDay();
            }
            finally
            {
                _isSyncingDayGrid = false;
                // Runs in finally so the counter refreshes even when the save returns early or
                // throws.
                UpdateDayPlusCount();
            }
        }

        /// <summary>
        /// Keeps the editor open until the PLU text holds exactly five digits once non-digits are
        /// ignored: "12a345" passes (as "12345"), while "1234" or "123456" sets the row error and
        /// cancels the leave.
        /// </summary>
        private void DgvDayPlus_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            if (dgvDayPlus.Columns[e.ColumnIndex].Name != "Plu")
                return;

            var raw = e.FormattedValue?.ToString()?.Trim() ?? "";
            var plu = new string(raw.Where(char.IsDigit).ToArray());

            if (plu.Length != 5)
            {
                e.Cancel = true;
                dgvDayPlus.Rows[e.RowIndex].ErrorText = "El PLU debe tener 5 dígitos.";
                return;
            }

            // The error text stays on the row until a valid value clears it here.
            dgvDayPlus.Rows[e.RowIndex].ErrorText = "";
        }

        /// <summary>
        /// Builds the columns only once; when columns already exist the call does nothing, which
        /// lets load and add call it freely. Rows.Add and Rows.Insert elsewhere pass values by
        /// position, so they depend on this order: RowId, LineOrder, Plu, Qty, Nombre, Mod.
        /// </summary>
        private void EnsureDayPlusGridConfigured()
        {
            if (dgvDayPlus.Columns.Count > 0)
                return;

            dgvDayPlus.AutoGenerateColumns = false;
            dgvDayPlus.AllowUserToAddRows = false;
            dgvDayPlus.AllowUserToDeleteRows = false;
            dgvDayPlus.MultiSelect = false;
            dgvDayPlus.RowHeadersVisible = false;
            dgvDayPlus.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvDayPlus.ReadOnly = false;
            dgvDayPlus.EditMode = DataGridViewEditMode.EditOnEnter;

            // 1) Id interno (RowId/minId)
            dgvDayPlus.Columns.Add(new DataGridViewTextBoxColumn
            {
                Name = "RowId",
                HeaderText = "RowId",
                Visible = false
            });

            // 2) Orden
            dgvDayPlus.Columns.Add(new DataGridViewTextBoxColumn
            {
                Name = "LineOrder",
                HeaderText = "O",
                Visible = true,
                Width = 25
            });

            // 3) PLU
            dgvDayPlus.Columns.Add(new DataGridViewTextBoxColumn
            {
                Name = "Plu",
                HeaderText = "PLU",
                Width = 70
            });

            // 4) Qty
            dgvDayPlus.Columns.Add(new DataGridViewTextBoxColumn
            {
                Name = "Qty",
                HeaderText = "Qty",
                Width = 50
            });

            // 5) Nombre
            dgvDayPlus.Columns.Add(new DataGridViewTextBoxColumn
            {
                Name = "Nombre",
                HeaderText = "Nombre",
                AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill
            });

            // 6) Mod (sistema)
            dgvDayPlus.Columns.Add(new DataGridViewCheckBoxColumn
            {
                Name = "Mod",
                HeaderText = "Mod",
                Width = 45,
                ReadOnly = true,
                ThreeState = false,
                TrueValue = true,
                FalseValue = false,
                ValueType = typeof(bool),
                DefaultCellStyle = { Alignment = DataGridViewContentAlignment.MiddleCenter }
            });
            // Nombre is only ever filled from LookupPluName, never typed.
            dgvDayPlus.Columns["Nombre"].ReadOnly = true; //Nombre en readonly siempre

            _subsFunctions.DgvFormat(dgvDayPlus, true);

            // The ??= keeps the same Font objects across calls instead of creating new ones.
            _dayPlusFontRegular ??= new Font("Consolas", 8, FontStyle.Regular);
            _dayPlusFontMismatch ??= new Font("Consolas", 8, FontStyle.Italic);

            // Removing before adding leaves exactly one subscription, even if this code runs more
            // than once.
            dgvDayPlus.CellFormatting -= dgvDayPlus_CellFormatting;
            dgvDayPlus.CellFormatting += dgvDayPlus_CellFormatting;

            // Seleccionado azul
            dgvDayPlus.DefaultCellStyle.SelectionBackColor = Color.DodgerBlue;
            dgvDayPlus.DefaultCellStyle.SelectionForeColor = Color.White;

            // Que el tema/estilo no ignore tu color
            dgvDayPlus.EnableHeadersVisualStyles = false;
        }

        /// <summary>
        /// Splits on commas, trims and drops blank entries, e.g. " 12345, ,67890," gives ["12345",
        /// "67890"]; null or whitespace input gives an empty list.
        /// </summary>
        private List<string> CsvToList(string csv)
        {
            if (string.IsNullOrWhiteSpace(csv))
                return new List<string>();

            return csv.Split(',', StringSplitOptions.RemoveEmptyEntries)
                      .Select(plu => plu.Trim())
                      .Where(plu => !string.IsNullOrWhiteSpace(plu))
                      .ToList();
        }

        /// <summary>
        /// Fills the grid from the model for one day. The sync flag stays up for the whole fill, so
        /// Rows.Add does not trigger saves. With no current detail the grid is left empty, and the
        /// finally block still lowers the flag.
        /// </summary>
        private void LoadDayToGrid(string day)
        {
            if (_isSyncingDayGrid) return;
            _isSyncingDayGrid = true;
            try
            {
                EnsureDayPlusGridConfigured();

                dgvDayPlus.Rows.Clear();
                if (_currentDetail == null) { UpdateDayPlusCount(); return; }

                day = PlusCompat.NormalizeDay(day);
                // Makes sure every day key exists, so the indexer below can read any normalized
                // day.
                PlusCompat.EnsureAllDays(_currentDetail.PlusByDay);

                // Lines with a positive LineOrder come first in ascending order; lines with zero
                // or negative order go last in their stored order, because idx breaks ties.
                // Example: orders [3, 0, 1] load as 1, 3, 0.
                var items = (_currentDetail.PlusByDay[day] ?? new List<AssistDietMenuDetailDietPlus>())
                            .Select((x, idx) => new { x, idx })
                            .OrderBy(t => t.x.LineOrder > 0 ? t.x.LineOrder : 999999)
                            .ThenBy(t => t.idx)
                            .Select(t => t.x)
                            .ToList();

                foreach (var it in items)
                {
                    // Quantity is formatted with the current culture, e.g. 1.50 shows as "1.5", or
                    // as "1,5" under a comma culture, and 2 shows as "2".
                    dgvDayPlus.Rows.Add(
                        it.Id?.ToString() ?? "",
                        it.LineOrder.ToString(),
                        it.Plu,
                        it.Quantity.ToString("0.##"),
                        it.PluName,
                        it.IsMod
                    );
                }

                // Leaves no current cell, so EditOnEnter does not open an editor on the first row
                // after a load.
                dgvDayPlus.ClearSelection();
                dgvDayPlus.CurrentCell = null;
                UpdateDayPlusCount();
            }
            finally
            {
                _isSyncingDayGrid = false;
            }
        }

        /// <summary>
        /// Replaces the list for _selectedDay with the grid contents. Rows with a blank PLU are
        /// skipped. The rest get LineOrder 1, 2, 3... in grid order, and that number is also
        /// written back to the row's LineOrder cell. A blank quantity stays 1.
        /// </summary>
        private void SaveGridToCurrentDay()
        {
            if (_currentDetail == null) return;

            // Reads _selectedDay rather than taking a parameter, so a caller must save before
            // changing _selectedDay, or the grid would be stored under the wrong day.
            var day = PlusCompat.NormalizeDay(_selectedDay);
            PlusCompat.EnsureAllDays(_currentDetail.PlusByDay);

            var list = new List<AssistDietMenuDetailDietPlus>();
            int order = 1;

            foreach (DataGridViewRow r in dgvDayPlus.Rows)
            {
                if (r.IsNewRow) continue;

                var plu = Convert.ToString(r.Cells["Plu"].Value)?.Trim() ?? "";
                if (string.IsNullOrWhiteSpace(plu)) continue;

                var qtyText = (Convert.ToString(r.Cells["Qty"].Value) ?? "").Trim();
                decimal qty = 1;

                if (!string.IsNullOrWhiteSpace(qtyText))
                {
                    // Tries invariant format first ("1.5", no thousands separator, so "1,5" is not
                    // read as 15), then the current culture ("1,5"); a failed parse leaves 0, which
                    // becomes 1 below.
                    if (!decimal.TryParse(qtyText, NumberStyles.Number & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out qty))
                        decimal.TryParse(qtyText, NumberStyles.Number, CultureInfo.CurrentCulture, out qty);

                    // Zero, negative or unparsable quantities become 1, e.g. "-2" or "abc" are
                    // stored as 1.
                    if (qty <= 0) qty = 1;
                }

                // si existe PluName en grid, úsalo; si no, busca
                var name = (Convert.ToString(r.Cells["Nombre"].Value) ?? "").Trim();
                if (string.IsNullOrWhiteSpace(name))
                    name = LookupPluName(plu);

                bool isMod;
                var mv = r.Cells["Mod"].Value;
                // Accepts a real bool, or the text "1", "true" or "True"; null, DBNull and any
                // other value count as not a mod.
                if (mv is bool b) isMod = b;
                else isMod = (mv?.ToString() is "1" or "true" or "True");


                int? rowId = null;
                var idText = Convert.ToString(r.Cells["RowId"].Value)?.Trim();
                // New rows carry an empty RowId, so their Id stays null; only text that parses as
                // an int keeps an existing Id.
                if (int.TryParse(idText, out var parsed))
                    rowId = parsed;

                list.Add(new AssistDietMenuDetailDietPlus
                {
                    Id = rowId,
                    LineOrder = order++,
                    Plu = plu,
                    Quantity = qty,
                    PluName = name,
                    IsMod = isMod
                });
                // refleja el orden seleccionado en el grid
                r.Cells["LineOrder"].Value = (order - 1).ToString();
            }
            // With mods enabled, a non-empty day made only of mods is refused, e.g. [Mod, Mod] is
            // refused and [base, Mod] is saved. An empty day passes. On refusal the model is not
            // written and the grid is reloaded from the stored list, which drops the unsaved grid
            // changes.
            if (_varGlobals.GlobalUseMods)
            {
                if (list.Count > 0 && !list.Any(x => x.IsMod == false))
                {
                    SystemSounds.Beep.Play();
                    MessageBox.Show(
                        "No se puede guardar: este día tiene solo MODs.\nAgrega al menos un PLU base (Mod=0).",
                        "Validación",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    // Queued, so it runs once the grid handler that got here has lowered the sync
                    // flag, which would otherwise make LoadDayToGrid return at once.
                    BeginInvoke(new Action(() => LoadDayToGrid(_selectedDay)));
                    return;
                }
            }
            else
            {
                // With mods disabled, mod lines are left out of the saved list and the list is
                // renumbered. The grid rows and LineOrder cells written above stay as they are
                // until the next load.
                list = list.Where(x => x.IsMod == false).ToList();

                // opcional: re-ordenar secuencia para que quede limpia
                for (int i = 0; i < list.Count; i++)
                    list[i].LineOrder = i + 1;
            }

            // Assigns a new list, so the previous list object for the day is no longer referenced
            // from PlusByDay.
            _currentDetail.PlusByDay[day] = list;
        }

        /// <summary>
        /// Returns an empty string for a blank PLU, a marker text when the catalog index is null or
        /// has no such key, and otherwise the text of the second column of the catalog row. Marker
        /// texts end up in Nombre cells and are saved as names, because SaveGridToCurrentDay looks
        /// up a name only when the cell is blank.
        /// </summary>
        private string LookupPluName(string plu)
        {
            if (string.IsNullOrWhiteSpace(plu))
                return string.Empty;

            // Si el diccionario aún no está listo, Indica Erorr
            if (_varGlobals.idxCatPlus == null)
                return "⚠ catálogo no cargado";

            if (_varGlobals.idxCatPlus.TryGetValue(plu, out var row))
            {
                // A null row or a null or DBNull value gives "(sin nombre)".
                return row?[1] is DBNull ? "(sin nombre)" : row?[1]?.ToString() ?? "(sin nombre)";
            }

            // No existe en el dictionary
            return "❌ PLU no existe";
        }

        /// <summary>
        /// The comparison ignores case, so "MON" and "mon" count as the same day and cause no
        /// reload.
        /// </summary>
        private void SelectDay(string day)
        {
            // Si NO cambió de día, no hagas nada (evita recargas/resets)
            if (string.Equals(_selectedDay, day, StringComparison.OrdinalIgnoreCase))
                return;

            // Si no hay detalle seleccionado, crea uno vacío "listo para usar"
            if (_currentDetail == null)
                EnsureCurrentDetailForEditing();

            // Termina edición pendiente y commitea ANTES de cambiar de día
            if (dgvDayPlus.IsCurrentCellInEditMode)
            {
                dgvDayPlus.EndEdit();
                // Pushes the open editor's value into the cell, so the save below includes text
                // that is still being typed.
                dgvDayPlus.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
            CommitDayGridEdits();
            // Saves while _selectedDay still names the old day; doing this after the assignment
            // below would write the old grid into the new day.
            SaveGridToCurrentDay();

            // Cambia día y actualiza UI
            _selectedDay = day;
            UpdateSelectedDayUi(day);
            HighlightDayButton(day);

            // Maps day codes to 1–7 with Sunday as 1, after lowercasing, so "Wed" gives 4; an
            // unrecognized code keeps the previous _dow.
            var newDow =day.ToLower() switch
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
            _dow = newDow;

            // Carga el grid con los PLUs del día seleccionado
            LoadDayToGrid(day);
        }

        /// <summary>
        /// Appends one row with quantity 1 and empty RowId and LineOrder cells; the save right
        /// after assigns the LineOrder.
        /// </summary>
        private void AddPluToCurrentDay(string plu)
        {
            // Stops if no detail can be prepared for editing.
            if (!EnsureCurrentDetailForEditing()) return;
            EnsureDayPlusGridConfigured(); 

            decimal qty = 1;

            // Because AllowUserToAddRows is false there is no placeholder row, so the current
            // count is the index the new row will get.
            var newIndex = dgvDayPlus.Rows.Count; //Index nueva fila
            dgvDayPlus.Rows.Add(
                "",                         // RowId/minId
                "",                         // LineOrder
                plu,                        // PLU
                qty.ToString("0.##"),       // Qty
                LookupPluName(plu),         // Nombre
                ComputeIsModForInsertOrReplace(plu, newIndex)
            );

            // Guardar de inmediato => cuenta al toque
            CommitDayGridEdits();
            SaveGridToCurrentDay();
            dgvDayPlus.ClearSelection();
            dgvDayPlus.CurrentCell = null;
            UpdateDayPlusCount();
        }

        /// <summary>
        /// Removes the first selected row, saves, then selects the row now at the same index, or
        /// the last row if the removed one was last. Example: removing index 4 of 5 rows leaves 4
        /// rows and selects index 3.
        /// </summary>
        private void RemoveSelectedRow()
        {
            if (!EnsureCurrentDetailForEditing())
                return;

            if (dgvDayPlus.SelectedRows.Count <= 0) return;
            var idx = dgvDayPlus.SelectedRows[0].Index;
            if (idx < 0 || idx >= dgvDayPlus.Rows.Count) return;

            dgvDayPlus.Rows.RemoveAt(idx);

            // Guardar YA (para que el contador baje sin navegar de día)
            CommitDayGridEdits();
            SaveGridToCurrentDay();

            // Si ya no quedan filas, limpia selección y sal
            if (dgvDayPlus.Rows.Count == 0)
            {
                dgvDayPlus.ClearSelection();
                dgvDayPlus.CurrentCell = null;
                UpdateDayPlusCount();
                return;
            }

            // Selecciona una fila válida (la misma posición, o la última)
            var newIndexToSelect = idx;
            if (newIndexToSelect >= dgvDayPlus.Rows.Count)
                newIndexToSelect = dgvDayPlus.Rows.Count - 1;

            dgvDayPlus.ClearSelection();
            dgvDayPlus.Rows[newIndexToSelect].Selected = true;
            dgvDayPlus.CurrentCell = dgvDayPlus.Rows[newIndexToSelect].Cells["Plu"];
            // Scrolls so up to two rows show above the selection, e.g. index 1 scrolls to 0 and
            // index 6 scrolls to 4.
            dgvDayPlus.FirstDisplayedScrollingRowIndex = Math.Max(0, newIndexToSelect - 2);
            UpdateDayPlusCount();
        }

        /// <summary>
        /// Moves the selected row by delta positions (for example -1 up, +1 down); a target outside
        /// the rows does nothing, e.g. -1 on the top row. The sync flag is raised so the remove and
        /// insert do not start their own saves; the explicit save then renumbers LineOrder.
        /// </summary>
        private void MoveSelectedRow(int delta)
        {
            if (!EnsureCurrentDetailForEditing())
                return;

            if (dgvDayPlus.SelectedRows.Count <= 0)
                return;

            CommitDayGridEdits();

            var row = dgvDayPlus.SelectedRows[0];
            if (row.IsNewRow) return;

            var idx = row.Index;
            var newIndex = idx + delta;
            if (newIndex < 0 || newIndex >= dgvDayPlus.Rows.Count) return;

            _isSyncingDayGrid = true;
            try
            {
                // guarda copia de valores (como fila visual)
                var id = Convert.ToString(row.Cells["RowId"].Value);
                var order = Convert.ToString(row.Cells["LineOrder"].Value); // se recalcula luego, pero la dejamos
                var plu = Convert.ToString(row.Cells["Plu"].Value);
                var qty = Convert.ToString(row.Cells["Qty"].Value);
                var name = Convert.ToString(row.Cells["Nombre"].Value);
                var isMod = Convert.ToBoolean(row.Cells["Mod"].Value ?? false);

                // elimina y reinserta
                dgvDayPlus.Rows.RemoveAt(idx);
                // Inserting at idx + delta after the removal puts the row in the right place.
                // Example: moving index 2 down in 5 rows removes it, leaving 4, and inserts it at
                // 3, after the row that used to be at 3.
                dgvDayPlus.Rows.Insert(newIndex, id, order, plu, qty, name, isMod);

                // re-selección
                dgvDayPlus.ClearSelection();
                dgvDayPlus.Rows[newIndex].Selected = true;
                dgvDayPlus.CurrentCell = dgvDayPlus.Rows[newIndex].Cells["Plu"];

                // ESTO HACE QUE SE REFLEJE AL TOQUE
                SaveGridToCurrentDay();
                UpdateDayPlusCount();
            }
            finally
            {
                _isSyncingDayGrid = false;
            }
        }

        #region "Detalles Menus Dietas (Maestro)

        // === MAESTRO (arriba) ===
        private void dgvDietMenus_SelectionChanged(object? sender, EventArgs e)
        {
            // Loads the selected master menu into the edit fields, binds its details sorted for
            // display, and then resets the detail and day editors to an empty state on Monday.
            if (_isLoading)
                return;

            // While this flag is set, any selection is cleared and nothing loads; the
            // SelectionChanged raised by clearing ends up here again and returns.
            if (_preventFirstSelection)
            {
                dgvDietMenus.ClearSelection();
                return;
            }
            if (dgvDietMenus.SelectedRows.Count <= 0)
            {
                ClearDietMenu();
                return;
            }
            // Makes dgvDietMenuDetails_SelectionChanged return early while the details grid is
            // rebound below; it is lowered again after the count label is set.
            _isLoadingDetails = true;
            var row = dgvDietMenus.SelectedRows[0];

            lblDietMenuId.Text = row.Cells[0].Value?.ToString() ?? "";
            txbDietMenuName.Text = row.Cells[1].Value?.ToString() ?? "";
            txbDietMenuDesc.Text = row.Cells[2].Value?.ToString() ?? "";
            _selectedDietMenuName = row.Cells[1].Value?.ToString() ?? "";
            // The enabled box is checked only when cell 3's text is exactly "1".
            chkDietMenuIsEnabled.Checked = row.Cells[3].Value?.ToString() == "1";
            txbDietMenuName.Enabled = true;
            txbDietMenuDesc.Enabled = true;
            chkDietMenuIsEnabled.Enabled = true;
            btnSaveDietMenu.Enabled = true;
            btnDelDietMenu.Enabled = true;
            btnDupDietMenu.Enabled = true;
            btnShowDietMenu.Enabled = true;
            btnNewDietDetail.Enabled = true;
            btnRandomPlus.Enabled = true;
            chkForceRandom.Enabled = true;
            // A failed parse leaves 0, so the search then looks for a menu whose id is 0 and
            // otherwise gives null.
            int.TryParse(row.Cells[0].Value?.ToString(), out var dietMenuId);
            _selectedDietMenu = _varGlobals.LstDietMenusDetails.FirstOrDefault(d => d.DietMenuId == dietMenuId);

            if (_selectedDietMenu != null)
            {
                // Sorts by DietIdName, then by the MealOrder rank of the trimmed meal name (99 for
                // names not in MealOrder, so unknown meals go last), then by the meal name itself.
                _varGlobals.BsDietsMenus.DataSource = _selectedDietMenu.Diets
                .OrderBy(d => d.DietIdName)
                .ThenBy(d => MealOrder.TryGetValue((d.MealIdName ?? "").Trim(), out var o) ? o : 99)
                .ThenBy(d => (d.MealIdName ?? "").Trim())
                .ToList();
            }
            else
            {
                // Clears any sort expression before binding an empty list.
                _varGlobals.BsDietsMenus.Sort = null;
                _varGlobals.BsDietsMenus.DataSource = new List<AssistDietMenuDetailDiet>();
            }
            _varGlobals.BsDietsMenus.ResetBindings(false);
            _subsFunctions.DgvFormat(dgvDietMenuDetails, true);
            dgvDietMenuDetails.DataSource = _varGlobals.BsDietsMenus;

            // Formatea PRIMERO
            _subsFunctions.DgvFormat(dgvDietMenuDetails, true);

            // Opcional: sin sort para MealIdName (o con ICollectionView si quieres ordenar)
            foreach (DataGridViewColumn col in dgvDietMenuDetails.Columns)
            {
                if (col.Name == nameof(AssistDietMenuDetailDiet.MealIdName))
                    col.SortMode = DataGridViewColumnSortMode.NotSortable;
            }

            dgvDietMenuDetails.Refresh();

            dgvDietMenuDetails.ClearSelection();
            lblCountDietMenusDetails.Text = dgvDietMenuDetails.RowCount.ToString("N0");
            _isLoadingDetails = false;

            // ⬇️ Después de cargar el maestro, pero antes de dar valor a _selectedDay
            _currentDetail = null;

            // Este setea dietId a -1 y otros controles en mon, en el siguiente evento === DETALLE (abajo) ===
            ClearDietDetail(false);

            // Runs after _currentDetail is set to null, so the day editor is reset with no detail
            // behind it.
            ResetDayPlusUiToEmpty("mon");
            txbDayPlu.Clear();
            txbDayPluName.Clear();
            txbDayPluQty.Clear();
            btnDelDietDetail.Enabled = false;
            btnSaveDietDetail.Enabled = true;
            // The continue box follows the save button's state.
            chkContinue.Enabled = btnSaveDietDetail.Enabled; 
            RefreshPaintSetsFromCurrentMenuDetails();
        }

        /// <summary>
        /// Does nothing while the master is rebinding the details or a combo change is in progress.
        /// It sets _isUpdatingFromGrid for the whole call, and any exception is logged, and also
        /// shown unless the app started minimized.
        /// </summary>
        private void dgvDietMenuDetails_SelectionChanged(object? sender, EventArgs e)
        {
            if (_isLoadingDetails || _isUpdatingFromCombo)
                return;

            _isUpdatingFromGrid = true;

            try
            {
                bool hasSelection = dgvDietMenuDetails.SelectedRows.Count > 0;
                btnDelDietDetail.Enabled = hasSelection;
                btnSaveDietDetail.Enabled = hasSelection;
                chkContinue.Enabled = hasSelection;
                if (!hasSelection)
                {
                    _currentDetail = null;
                    ClearDietDetail(false);
                    ResetDayPlusUiToEmpty("mon");
                    btnDelDietDetail.Enabled = false;
                    // Overrides the value set from hasSelection above, so with no row the end
                    // state is delete off, save on and continue on.
                    btnSaveDietDetail.Enabled = true;
                    chkContinue.Enabled = btnSaveDietDetail.Enabled;
                    UpdateDayPlusGroupState();
                    groupBox4.Enabled = false;
                    return;
                }

                LlenarDetallesDesdeFilaSeleccionada();

                // Día por defecto solo si no hay uno válido
                if (string.IsNullOrWhiteSpace(_selectedDay))
                    _selectedDay = "mon";

                // Habilita controles del detalle
                cboDietId.Enabled = true;
                cboMealId.Enabled = true;

                UpdateDayPlusGroupState();
            }
            catch (Exception e3)
            {
                if (!_varGlobals.GlobalStartMinimized)
                    MessageBox.Show("Error al mostrar detalle de menu dieta - " + e3.Message);

                Serilog.Log.Error(e3, "Error al mostrar detalle de menu dieta - {ex}", e3.Message);
            }
            finally
            {
                _isUpdatingFromGrid = false;
            }
        }

        /// <summary>
        /// Ignored while the form is still loading.
        /// </summary>
        private void btnNewDietMenu_Click(object sender, EventArgs e)
        {
            if (_isLoading)
                return;

            NewDietMenu();
        }

        #endregion  
    }
}
