/*
 * Loads the terminal and employee catalogs from the web API into shared global tables and converts
 * text columns of a DataTable to DateTime in place. It binds the sales type, terminal and server
 * combo boxes to their catalogs and selects the current codes, padding them with zeros where
 * needed. It exchanges assist order parameters and user profile data with the API. It also drives
 * a delayed tooltip for PLU cells in the orders grid. CellMouseEnter builds the text and starts a
 * timer; the timer tick shows the tooltip; Popup sizes it from _pluLastText; Draw paints a bold
 * header line over a normal body.
 */
using Serilog;
using System.Data;
using System.Globalization;

namespace BelteLor
{
    public partial class FrmMain : Form
    {
        /// <summary>
        /// Returns without touching DtCatTerminals when there is no settings file or the web API is
        /// not healthy, so the previously loaded catalog stays in place.
        /// </summary>
        private async Task FetchTerminals()
        {
            // Valida Config.Json
            if (!_varGlobals.GlobalSettingsFile)
            {
                return;
            }

            // Valida Web Api Disponible
            if (!_varGlobals.GlobalIsWebApiHealthy)
            {
                return;
            }

            // The table is reset before the call. If the fetch throws, the catalog is left empty
            // rather than holding stale rows.
            _varGlobals.DtCatTerminals = new DataTable();

            try
            {
                _varGlobals.DtCatTerminals = await _subsFunctions.FetchTerminalsCatalogAsync();
            }
            catch (Exception ex)
            {
                // Only the message is logged and the exception is swallowed, so startup continues
                // with the empty table.
                Log.Warning("Error al leer Catalogo Terminales - {ex}", ex.Message);
            }
        }

        /// <summary>
        /// Same flow as FetchTerminals, for the employee catalog in DtCatEmployees: it skips on
        /// missing settings or an unhealthy API, resets to an empty table, then fetches.
        /// </summary>
        private async Task FetchEmployees()
        {
            // Valida Config.Json
            if (!_varGlobals.GlobalSettingsFile)
            {
                return;
            }

            // Valida Web Api Disponible
            if (!_varGlobals.GlobalIsWebApiHealthy)
            {
                return;
            }

            _varGlobals.DtCatEmployees = new DataTable();

            try
            {
                _varGlobals.DtCatEmployees = await _subsFunctions.FetchEmployeesCatalogAsync();
            }
            catch (Exception ex)
            {
                Log.Warning("Error al leer Catalogo Empleados - {ex}", ex.Message);
            }
        }

        /// <summary>
        /// Turns a text column into a DateTime column with the same name and position. Each row's
        /// trimmed text is tried against the patterns in the given order, and the first exact match
        /// wins. Empty text, or text that matches no pattern, becomes DBNull. A missing column, or
        /// one that is already DateTime, is left alone.
        /// </summary>
        private static void EnsureDateColumn(DataTable dt, string columnName, params string[] patterns)
        {
            if (!dt.Columns.Contains(columnName))
            {
                return;
            }

            if (dt.Columns[columnName]?.DataType == typeof(DateTime))
            {
                return;
            }

            // The temporary column is named with a "_dt" suffix. If the table already has a column
            // with that name, Columns.Add throws.
            var newColumnName = columnName + "_dt";
            var newCol = new DataColumn(newColumnName, typeof(DateTime));
            dt.Columns.Add(newCol);

            foreach (DataRow r in dt.Rows)
            {
                var raw = r[columnName]?.ToString()?.Trim();
                if (string.IsNullOrEmpty(raw))
                {
                    r[newColumnName] = DBNull.Value;
                    continue;
                }

                var parsed = false;
                foreach (var pattern in patterns)
                {
                    // TryParseExact with DateTimeStyles.None rejects surrounding whitespace, which
                    // is why the raw value is trimmed first.
                    if (DateTime.TryParseExact(raw, pattern, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
                    {
                        r[newColumnName] = d;
                        parsed = true;
                        break;
                    }
                }

                if (!parsed)
                {
                    r[newColumnName] = DBNull.Value;
                }
            }

            // SetOrdinal moves the new column into the original column's slot and pushes the old
            // one right. Removing the old column then leaves the new one at that index. The rename
            // must come after the removal, or it would clash with the existing name.
            var ordinal = dt.Columns[columnName].Ordinal;
            newCol.SetOrdinal(ordinal);
            dt.Columns.Remove(columnName);
            newCol.ColumnName = columnName;
        }
        /// <summary>
        /// Uses the same algorithm as EnsureDateColumn, and the result is also a DateTime column.
        /// For time-only patterns, TryParseExact fills the date part with the current date, because
        /// DateTimeStyles.NoCurrentDateDefault is not set.
        /// </summary>
        private static void EnsureTimeColumn(DataTable dt, string columnName, params string[] patterns)
        {
            if (!dt.Columns.Contains(columnName))
            {
                return;
            }

            if (dt.Columns[columnName]?.DataType == typeof(DateTime))
            {
                return;
            }

            var newColumnName = columnName + "_dt";
            var newCol = new DataColumn(newColumnName, typeof(DateTime));
            dt.Columns.Add(newCol);

            foreach (DataRow r in dt.Rows)
            {
                var raw = r[columnName]?.ToString()?.Trim();
                if (string.IsNullOrEmpty(raw))
                {
                    r[newColumnName] = DBNull.Value;
                    continue;
                }

                var parsed = false;
                foreach (var pattern in patterns)
                {
                    if (DateTime.TryParseExact(raw, pattern, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
                    {
                        r[newColumnName] = d;
                        parsed = true;
                        break;
                    }
                }

                if (!parsed)
                {
                    r[newColumnName] = DBNull.Value;
                }
            }

            var ordinal = dt.Columns[columnName].Ordinal;
            newCol.SetOrdinal(ordinal);
            dt.Columns.Remove(columnName);
            newCol.ColumnName = columnName;
        }
        /// <summary>
        /// Adds the column if it is missing. If it exists with a different type, this throws
        /// instead of converting it. The ordinal is applied only when it lies between 0 and
        /// Count-1. The default of -1 leaves the column where it is, and so does an ordinal of 10
        /// in a five-column table.
        /// </summary>
        private static void EnsureColumn(DataTable dt, string columnName, Type type, int ordinal = -1)
        {
            DataColumn column;

            if (!dt.Columns.Contains(columnName))
            {
                column = dt.Columns.Add(columnName, type);
            }
            else
            {
                column = dt.Columns[columnName];

                if (column.DataType != type)
                {
                    throw new InvalidOperationException(
                        $"La columna '{columnName}' ya existe pero no es del tipo {type.Name}.");
                }
            }

            if (ordinal >= 0 && ordinal < dt.Columns.Count)
            {
                column.SetOrdinal(ordinal);
            }
        }

        /// <summary>
        /// Returns the letters after the last underscore of the file name without its extension.
        /// "report_ABC.csv" gives "ABC", "a_b_cd.txt" gives "cd", and "report_12.csv", "report.csv"
        /// or a blank name give an empty string. char.IsLetter accepts any Unicode letter, accented
        /// ones included.
        /// </summary>
        public static string GetSuffix(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return string.Empty;
            }

            try
            {
                // Nombre del archivo sin extensión
                var baseName = Path.GetFileNameWithoutExtension(fileName);

                if (string.IsNullOrEmpty(baseName))
                {
                    return string.Empty;
                }

                // Busqueda del ultimo guion bajo
                var lastUnderscoreIndex = baseName.LastIndexOf('_');
                // Covers both no underscore at all and a trailing one, as in "report_.csv".
                if (lastUnderscoreIndex < 0 || lastUnderscoreIndex == baseName.Length - 1)
                {
                    return string.Empty;
                }

                // Extraer la subcadena después del guion bajo
                var possibleSuffix = baseName[(lastUnderscoreIndex + 1)..];
                if (string.IsNullOrWhiteSpace(possibleSuffix))
                {
                    return string.Empty;
                }

                // Validar que tenga solo letras
                var onlyLetters = possibleSuffix.All(char.IsLetter);

                return !onlyLetters ? string.Empty : possibleSuffix;
            }
            catch
            {
                // Any exception while parsing the name also gives an empty suffix, so callers
                // never see a throw.
                return string.Empty;
            }
        }

        /// <summary>
        /// This is an async void handler, so an escaping exception would be rethrown on the UI
        /// context. The empty catch stops that and drops the error.
        /// </summary>
        private async void btnReadFile_Click(object sender, EventArgs e)
        {
            try
            {
                await StartUpAsync("", fromFile: true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Makes btnReadFile visible. Nothing in this code hides it again.
        /// </summary>
        private void LblVer_DoubleClick(object sender, EventArgs e)
        {
            btnReadFile.Visible = true;
        }

        /// <summary>
        /// Binds the three combos to the catalog tables, then selects the current codes. The codes
        /// go through Convert.ToInt32 so that SelectOrDefault can re-pad them, for example terminal
        /// "1" to "01".
        /// </summary>
        private void LoadCmbBoxes()
        {
            BindSalesTypeCombo(cmbSalesType, _varGlobals.DtCatSalesTypes, "Id_Des", "id");
            BindSalesTypeCombo(cmbPos, _varGlobals.DtCatTerminals, "Id_Des", "id");
            BindSalesTypeCombo(cmbServer, _varGlobals.DtCatEmployees, "Id_Des", "id");

            // Seleccionar por code
            SelectOrDefault(cmbSalesType, Convert.ToInt32(_salesType), "id");
            SelectOrDefault(cmbPos, Convert.ToInt32(_terminal), "id");
            SelectOrDefault(cmbServer, Convert.ToInt32(_server), "id");
        }
        /// <summary>
        /// Used for all three combos, not only sales type. DisplayMember and ValueMember are set
        /// before DataSource, so the binding picks them up at once. BeginUpdate and EndUpdate in
        /// the finally block hold repainting until binding is done, even if a step throws.
        /// </summary>
        private void BindSalesTypeCombo(
                ComboBox combo,
                DataTable dt,
                string displayMember,
                string valueMember)
        {
            combo.BeginUpdate();
            try
            {
                // A fresh BindingContext gives this combo its own currency manager, so its
                // position doesn't move with other controls bound to the same table.
                combo.BindingContext = new BindingContext();

                // Asignar miembros
                combo.DisplayMember = displayMember;
                combo.ValueMember = valueMember;

                // Usar BindingSource para mayor flexibilidad y consistencia
                var bs = new BindingSource
                {
                    DataSource = dt
                };

                combo.DataSource = bs;
            }
            finally
            {
                combo.EndUpdate();
            }
        }

        /// <summary>
        /// The numeric id is formatted to match the catalog's value strings: two digits for cmbPos
        /// and four for cmbServer, chosen by the control's Name. For example, terminal 3 becomes
        /// "03" and server 27 becomes "0027". If no item matches, the per-combo default is tried,
        /// then the first item. An empty combo stays with nothing selected.
        /// </summary>
        private void SelectOrDefault(ComboBox combo, int id, string columnName)
        {
            var idString = id.ToString();
            var defaultValue = "1";

            if (combo.Name == "cmbPos")
            {
                idString = id.ToString().PadLeft(2, '0');
                defaultValue = "01";
            }

            if (combo.Name == "cmbServer")
            {
                idString = id.ToString().PadLeft(4, '0');
                defaultValue = "0001";
            }

            combo.SelectedValue = idString;

            // SelectedIndex stays at -1 when the assigned SelectedValue matches no item in the
            // bound list.
            if (combo.SelectedIndex == -1)
            {
                // Forzar a seleccionar cuando no viene el valor Esperado
                if (ExistValueInCombo(combo, defaultValue))
                {
                    combo.SelectedValue = defaultValue;
                }

                // Si usa el valor forzado sigue vacio -> Forzar por indice
                if (combo.SelectedIndex == -1)
                {
                    if (combo.Items.Count > 0)
                    {
                        // Last resort: the first row of the catalog, whatever its id.
                        combo.SelectedIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Swallows errors for the same async void reason as the other click handlers.
        /// FetchAssistDataFromApi already reports its own failures.
        /// </summary>
        private async void btnGetAssistDataFromApi_Click(object sender, EventArgs e)
        {
            try
            {
                await FetchAssistDataFromApi();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the assist parameters from the API. When the result is not null, it overwrites the
        /// prefix text box and the three stored codes, then re-selects the combos. A null result
        /// changes nothing.
        /// </summary>
        private async Task FetchAssistDataFromApi()
        {
            try
            {
                var result = await _subsFunctions.FetchAssistDataFromApiAsync();

                if (result != null)
                {
                    txbOrderPrefix.Text = result.AssistOrderPrefix;
                    _salesType = result.AssistOrderSalesType;
                    _terminal = result.AssistOrderTerminal;
                    _server = result.AssistOrderServer;

                    SelectOrDefault(cmbSalesType, Convert.ToInt32(_salesType), "id");
                    SelectOrDefault(cmbPos, Convert.ToInt32(_terminal), "id");
                    SelectOrDefault(cmbServer, Convert.ToInt32(_server), "id");
                }
            }
            catch (Exception ex)
            {
                // Error dialogs are suppressed in silent mode or when the app was started
                // minimized, and the failure is dropped without logging.
                if (!IsSilentMode && !_varGlobals.GlobalStartMinimized)
                {
                    MessageBox.Show("Error al obtener datos de Assist desde el API. - " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Sends the current prefix and selected values. When a combo has no selection, it falls
        /// back to "1", "01" or "0001", the same defaults SelectOrDefault uses. The returned
        /// parameters are then written back to the UI, so it shows what the API stored.
        /// </summary>
        private async Task SendAssistDataToApi()
        {
            try
            {
                var assistParams = new AssistParameters
                {
                    AssistOrderPrefix = txbOrderPrefix.Text,
                    AssistOrderSalesType = cmbSalesType.SelectedValue?.ToString() ?? "1",
                    AssistOrderTerminal = cmbPos.SelectedValue?.ToString() ?? "01",
                    AssistOrderServer = cmbServer.SelectedValue?.ToString() ?? "0001",
                };

                // A null result counts as a failed send and shows only the error message. The UI
                // keeps what the user entered.
                var result = await _subsFunctions.SendAssistDataToApiAsync(assistParams);

                if (result == null)
                {
                    if (!IsSilentMode && !_varGlobals.GlobalStartMinimized)
                    {
                        MessageBox.Show("No se pudieron enviar los datos de Assist al API.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    if (result != null)
                    {
                        txbOrderPrefix.Text = result.AssistOrderPrefix;
                        _salesType = result.AssistOrderSalesType;
                        _terminal = result.AssistOrderTerminal;
                        _server = result.AssistOrderServer;

                        SelectOrDefault(cmbSalesType, Convert.ToInt32(_salesType), "id");
                        SelectOrDefault(cmbPos, Convert.ToInt32(_terminal), "id");
                        SelectOrDefault(cmbServer, Convert.ToInt32(_server), "id");
                    }

                    // The success message shares the same silent and minimized suppression as the
                    // error dialogs.
                    if (!IsSilentMode && !_varGlobals.GlobalStartMinimized)
                    {
                        MessageBox.Show("Datos de Assist enviados al API correctamente.", "Éxito", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                if (!IsSilentMode && !_varGlobals.GlobalStartMinimized)
                {
                    MessageBox.Show("Error al enviar datos de Assist al API. - " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private async void btnSendAssistDataToApi_Click(object sender, EventArgs e)
        {
            try
            {
                await SendAssistDataToApi();
            }
            catch
            {
            }
        }

        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any letter case, with surrounding whitespace.
        /// Null, blank or any other text returns the default, which is true unless given. For
        /// example, "False" gives false and "yes" gives true.
        /// </summary>
        private static bool GetBoolOrDefault(string value, bool defaultValue = true)
        {
            if (!bool.TryParse(value, out var result))
            {
                return defaultValue;
            }

            return result;
        }
        /// <summary>
        /// Keeps the local flag and the global request logging setting in step with the checkbox.
        /// </summary>
        private void ChkDebugMode_CheckedChanged(object sender, EventArgs e)
        {
            _enableRequestContentLog = ChkDebugMode.Checked;
            _varGlobals.GlobalRequestContentLog = _enableRequestContentLog;
        }
        private void tabConfiguracion_Click(object sender, EventArgs e)
        {
        }

        private async void btnChangeUserData_Click(object sender, EventArgs e)
        {
            try
            {
                await UpdateUserData();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends phone, first name, last name and email; the username is not part of the request.
        /// When a response comes back, all five text boxes are replaced with the server's values.
        /// Failures are only logged, and no dialog is shown.
        /// </summary>
        private async Task UpdateUserData()
        {
            try
            {
                var req = new UpdateUserProfileRequest
                {
                    PhoneNumber = txbPhone.Text,
                    FirstName = txbFirstName.Text,
                    LastName = txbLastName.Text,
                    Email = txbEmail.Text
                };


                var result = await _subsFunctions.PatchUserDataAsync(req);

                if (result != null)
                {
                    txbUsername.Text = result.Username;
                    txbEmail.Text = result.Email;
                    txbFirstName.Text = result.FirstName;
                    txbLastName.Text = result.LastName;
                    txbPhone.Text = result.PhoneNumber;
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Error al grabar datos de usuario - {ex}", ex.Message);
            }
        }

        /// <summary>
        /// The password API is called only when the dialog returns OK. The success message needs a
        /// non-null result with Changed set, so a result of Changed false shows nothing. Any
        /// exception, from the dialog or the call, shows the warning instead.
        /// </summary>
        private async void btnChangeUserPassword_Click(object sender, EventArgs e)
        {
            try
            {
                using var frm = new FrmChangePassword(_varGlobals.GlobalUsername);

                if (await frm.ShowDialogAsync() == DialogResult.OK)
                {
                    var result = await _auth.UserChangePasswordAsync(frm.ReturnCurrentPassword, frm.ReturnNewPassword);

                    if (result != null && result.Changed)
                    {
                        MessageBox.Show(
                            "Contraseña modificada",
                            "Cambio Contraseña",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
                    }
                }
            }
            catch
            {
                MessageBox.Show(
                    "No se pudo modificar contraseña",
                    "Cambio Contraseña",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Appends "(+n)" to the PLU cell, where n is the valid PLU count minus one. With three
        /// valid entries and a cell value of "1001", the cell shows "1001(+2)". When mods are
        /// excluded and every entry is a mod, the count becomes 1 and the cell is left unchanged.
        /// </summary>
        private void dgvOrdersSolvelin_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Validaciones del indice
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                return;
            }

            // validar si es la columna PLU
            if (!string.Equals(dgvOrdersSolvelin.Columns[e.ColumnIndex].Name, PLU_COLUMN_NAME, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // obtener valor de la celda
            string raw = e.Value?.ToString()?.Trim();
            if (string.IsNullOrWhiteSpace(raw))
            {
                return;
            }

            // extraer la lista de PLUs de esta fila
            if (dgvOrdersSolvelin.Rows[e.RowIndex].DataBoundItem is not DataRowView rv)
            {
                return;
            }

            // The row's "pluslist" column holds the list object itself. A null list counts as
            // zero.
            var allPlus = rv.Row.Field<List<AssistDietMenuDetailDietPlus>>("pluslist");

            // count the number of PLUs considering the mods configuration
            int count = CountValidPlusItems(allPlus, _varGlobals.GlobalUseMods);
            if (count <= 0)  // fallback to 1 if we have a first PLU but the list is empty after filtering (e.g. all PLUs are mods and mods are excluded)
            {
                count = 1;
            }
            int extras = count - 1;

            if (extras <= 0)
            {
                return;
            }

            // armar el texto: PLU(+2)
            e.Value = $"{raw}(+{extras})";
            e.FormattingApplied = true;

            // Si el mouse está encima de esta celda, detener inmediatamente el temporizador y ocultar el tooltip anterior
            if (_pluHoverRow == e.RowIndex && _pluHoverCol == e.ColumnIndex)
            {
                // CellFormatting runs on every repaint. Any repaint of the hovered PLU cell
                // cancels the pending or visible tooltip. Clearing the pending text makes the
                // timer tick do nothing until the mouse enters a cell again.
                _pluTooltipTimer.Stop();
                _pluToolTip.Hide(dgvOrdersSolvelin);
                _pluPendingText = null;
            }
        }
        /// <summary>
        /// Counts entries that are not null and have a non-blank Plu, leaving out mods unless
        /// includeMods is set. The filter is the same as in BuildPluTooltipTextFromRow, so the
        /// "(+n)" count and the tooltip list agree. A null or empty list gives 0.
        /// </summary>
        private static int CountValidPlusItems(List<AssistDietMenuDetailDietPlus> plusList, bool includeMods)
        {
            if (plusList == null || plusList.Count == 0)
            {
                return 0;
            }

            return plusList.Count(p =>
                p != null &&
                !string.IsNullOrWhiteSpace(p.Plu) &&
                (includeMods || !p.IsMod));   // excluye mods si el flag está off
        }

        // =====================================================
        // PLU TOOLTIP (2 BLOQUES)
        // =====================================================
        private void HookPluTooltip(DataGridView dgv)
        {
            // default tooltips off (we control it)
            dgv.ShowCellToolTips = false;

            // mouse events on cells
            dgv.CellMouseEnter += DgvPlu_CellMouseEnter;
            // Each call adds another set of handlers, including one more Deactivate handler on the
            // form, so this is meant to run once per grid.
            dgv.CellMouseLeave += DgvPlu_CellMouseLeave;

            // safety: hide whenever mouse leaves the grid
            dgv.MouseLeave += (_, _) =>
            {
                // Leaving the grid resets all hover state, including _pluLastText, which cell
                // leave keeps.
                _pluTooltipTimer.Stop();
                _pluToolTip.Hide(dgv);
                _pluHoverRow = -1;
                _pluHoverCol = -1;
                _pluPendingText = null;
                _pluLastText = null;
            };

            // safety: hide on scrolling
            dgv.Scroll += (_, _) =>
            {
                // Scrolling only stops and hides the tooltip. The hover fields stay set until the
                // mouse leaves the cell or the grid.
                _pluTooltipTimer.Stop();
                _pluToolTip.Hide(dgv);
            };

            // PLU tooltip size
            _pluToolTip.Popup += PluToolTip_Popup;

            // PLU tooltip draw
            _pluToolTip.Draw += PluToolTip_Draw;

            // When the form loses focus, hide the tooltip so that it doesn't linger
            Deactivate += (_, __) => { _pluTooltipTimer.Stop(); _pluToolTip.Hide(dgv); };

        }
        /// <summary>
        /// Acts only on data cells in the PLU column. The tooltip text is built right away, but the
        /// timer delays showing it. The timer starts only when there is text, so an empty row never
        /// shows a tooltip.
        /// </summary>
        private void DgvPlu_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (sender is not DataGridView dgv)
            {
                return;
            }

            if (e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                return;
            }

            if (!dgv.Columns[e.ColumnIndex].Name.Equals(PLU_COLUMN_NAME, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Cancelar cualquier temporizador pendiente e inmediatamente ocultar cualquier cuadro emergente anterior. 
            // Esto garantiza que moverse de una celda PLU a la siguiente nunca resulte en un tooltip obsoleto parpadeando.

            _pluTooltipTimer.Stop();
            _pluToolTip.Hide(dgv);

            // Establecer el foco actual y precalcular el texto, pero NO mostrar todavía.

            _pluHoverRow = e.RowIndex;
            _pluHoverCol = e.ColumnIndex;
            _pluPendingText = BuildPluTooltipTextFromRow(e.RowIndex);

            // Con retardo para mostrar el tooltip. El "tick" del temporizador comprobará si el mouse desapareció en el intervalo.

            if (!string.IsNullOrWhiteSpace(_pluPendingText))
            {
                _pluTooltipTimer.Start();
            }
        }

        /// <summary>
        /// Resets the row and column to -1. That is the signal PluTooltipTimer_Tick checks, so a
        /// tick already queued after the mouse leaves does nothing.
        /// </summary>
        private void DgvPlu_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            if (sender is not DataGridView dgv) return;

            _pluTooltipTimer.Stop();
            _pluToolTip.Hide(dgv);
            _pluHoverRow = -1;
            _pluHoverCol = -1;
            _pluPendingText = null;
        }

        /// <summary>
        /// Stopping first makes each start show at most once. The tooltip is placed 5 pixels right
        /// of and below the hovered cell's bottom-right corner, in grid coordinates.
        /// </summary>
        private void PluTooltipTimer_Tick(object sender, EventArgs e)
        {
            _pluTooltipTimer.Stop();

            // if mouse moved away already, do nothing
            if (_pluHoverRow < 0 || _pluHoverCol < 0) return;
            if (string.IsNullOrWhiteSpace(_pluPendingText)) return;

            // show tooltip near the hovered cell
            Rectangle r = dgvOrdersSolvelin.GetCellDisplayRectangle(_pluHoverCol, _pluHoverRow, true);

            // Set before Show, because Popup sizes the tooltip from _pluLastText during the Show
            // call.
            _pluLastText = _pluPendingText;
            _pluToolTip.Show(_pluPendingText, dgvOrdersSolvelin, r.Right + 5, r.Bottom + 5);
        }

        /// <summary>
        /// Paints the first line in the bold header font and the remaining lines in the body font,
        /// 4 pixels below it. There is 8 pixels of padding on each side, which matches the 16 and 4
        /// that PluToolTip_Popup adds to the measured sizes.
        /// </summary>
        private void PluToolTip_Draw(object sender, DrawToolTipEventArgs e)
        {
            e.DrawBackground();

            // Split text lines
            var lines = (e.ToolTipText ?? "")
                .Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            if (lines.Length == 0)
            {
                e.DrawBorder();
                return;
            }

            // The header is measured at the inner width. A header that wraps pushes the body down
            // instead of overlapping it.
            var headerLine = lines[0];
            var bodyText = string.Join(Environment.NewLine, lines.Skip(1));

            // Client rectangle (WinForms popup coords are client coords)
            Rectangle r = e.Bounds;

            int pad = 8; // ~8px padding
            Rectangle inner = new Rectangle(
                r.X + pad,
                r.Y + pad,
                r.Width - (pad * 2),
                r.Height - (pad * 2));

            // Draw Header (bold)
            TextRenderer.DrawText(
                e.Graphics,
                headerLine,
                _pluTtHeaderFont,
                inner,
                Color.Black,
                TextFormatFlags.NoPadding | TextFormatFlags.NoClipping);

            // Compute measured header height to position body area under it
            Size headerSize = TextRenderer.MeasureText(
                e.Graphics,
                headerLine,
                _pluTtHeaderFont,
                new Size(inner.Width, int.MaxValue),
                TextFormatFlags.NoPadding);

            // Body rectangle
            Rectangle bodyRect = new Rectangle(
                inner.X,
                inner.Y + headerSize.Height + 4, // small gap under header
                inner.Width,
                inner.Height - headerSize.Height - 4);

            // Draw Body (normal)
            TextRenderer.DrawText(
                e.Graphics,
                bodyText,
                _pluTtBodyFont,
                bodyRect,
                Color.Black,
                TextFormatFlags.NoPadding | TextFormatFlags.NoClipping);

            e.DrawBorder();
        }
        /// <summary>
        /// Sizes the tooltip from _pluLastText rather than the event's text. When that field is
        /// blank, the default size is kept. Example: a header of 200x18 and a body of 150x90 give a
        /// width of 216, capped at PLU_TOOLTIP_MAX_WIDTH, and a height of 18+4+90+16 = 128.
        /// </summary>
        private void PluToolTip_Popup(object sender, PopupEventArgs e)
        {
            // set preferred size for our 2-line formatted tooltip
            string full = _pluLastText ?? "";
            if (string.IsNullOrWhiteSpace(full)) return;

            var lines = full.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            string header = lines.Length > 0 ? lines[0] : "";
            string body = lines.Length > 1 ? string.Join(Environment.NewLine, lines.Skip(1)) : "";

            // Measure width/height roughly
            Size headerSize = TextRenderer.MeasureText(
                header,
                _pluTtHeaderFont,
                new Size(PLU_TOOLTIP_MAX_WIDTH, int.MaxValue),
                TextFormatFlags.NoPadding);

            Size bodySize = TextRenderer.MeasureText(
                body,
                _pluTtBodyFont,
                new Size(PLU_TOOLTIP_MAX_WIDTH, int.MaxValue),
                TextFormatFlags.NoPadding);

            // The 16 covers the 8-pixel padding on each side used in PluToolTip_Draw. The 4 in the
            // height is the gap between header and body.
            int w = Math.Min(Math.Max(headerSize.Width, bodySize.Width) + 16, PLU_TOOLTIP_MAX_WIDTH);
            int h = headerSize.Height + 4 + bodySize.Height + 16;

            e.ToolTipSize = new Size(w, h);
        }
        /// <summary>
        /// Returns the tooltip text for a grid row, or an empty string for an index out of range or
        /// any exception. A row not bound to a DataRowView gets a plain "PLU" header with the cell
        /// value. Otherwise the JSON PLUs are filtered by the mods setting, sorted, and capped at
        /// 30 rows.
        /// </summary>
        private string BuildPluTooltipTextFromRow(int rowIndex)
        {
            try
            {
                if (rowIndex < 0 || rowIndex >= dgvOrdersSolvelin.Rows.Count)
                {
                    return "";
                }

                var gridRow = dgvOrdersSolvelin.Rows[rowIndex];

                // This is the base PLU

                var firstPluBase = gridRow.Cells[PLU_COLUMN_NAME].Value?.ToString()?.Trim() ?? "";
                if (gridRow.DataBoundItem is not DataRowView drv)
                {
                    return firstPluBase.Length > 0 ? ("PLU\n" + firstPluBase) : "";
                }

                // This is the JSON PLUs
                var plusAll = drv.Row.Field<List<AssistDietMenuDetailDietPlus>>("pluslist");

                // other values for the tooltip
                string cuarto = "";
                string concepto = "";

                // The "cuarto" and "descripcion" columns are optional; missing columns or read
                // errors leave them empty.
                try
                {
                    cuarto = drv.Row.Table.Columns.Contains("cuarto")
                        ? (drv.Row["cuarto"]?.ToString() ?? "").Trim()
                        : "";
                    concepto = drv.Row.Table.Columns.Contains("descripcion")
                        ? (drv.Row["descripcion"]?.ToString() ?? "").Trim()
                        : "";
                }
                catch { }

                // Filtrado segun el check de mods
                var includeMods = _varGlobals.GlobalUseMods;
                var filteredPlus = (plusAll ?? new List<AssistDietMenuDetailDietPlus>())
                    .Where(p => p != null)
                    .Where(p => !string.IsNullOrWhiteSpace(p.Plu))
                    .Where(p => includeMods || !p.IsMod)
                    .ToList();

                // Sort based on LineOrder from the JSON
                filteredPlus = filteredPlus
                    .Select((p, idx) => new { p, idx })
                    .OrderBy(x => x.p.LineOrder > 0 ? x.p.LineOrder : int.MaxValue)
                    .ThenBy(x => x.idx)
                    .Select(x => x.p)
                    .ToList();

                // If there is no JSON PLUs in the row, use the base
                if (filteredPlus.Count == 0 && firstPluBase.Length > 0)
                {
                    // The single base PLU is shown with quantity "1.00" and a blank mod marker.
                    return BuildPluTooltipTextPretty(
                        "PLU (" + (includeMods ? "mods IN" : "mods OUT") + ")",
                        new List<(string plu, string name, string qty, string mod)>
                        {
                        (firstPluBase, LookupPluNameSafe(firstPluBase), "1.00", " ")
                        });
                }

                if (filteredPlus.Count == 0)
                {
                    return "PLU\n(Sin PLUs en esta fila)";
                }

                // Row build with the JSON PLUs (max 30)
                List<(string plu, string name, string qty, string mod)> rows = filteredPlus
                    .Take(30)
                    .Select(p =>
                    {
                        string plu = (p.Plu ?? "").Trim();
                        // The name from the JSON is preferred. LookupPluNameSafe is used only when
                        // that name is blank.
                        string name = !string.IsNullOrWhiteSpace(p.PluName) ? p.PluName.Trim() : LookupPluNameSafe(plu);
                        string qty = FormatQtySafe(p.Quantity);
                        // A single-character marker: "M" for mods and a space for everything else.
                        string mod = p.IsMod ? "M" : " ";
                        return (plu, name, qty, mod);
                    })
                    .ToList();

                // The full filtered count, base PLU included, unlike the "(+n)" in the cell.
                var plusCount = filteredPlus.Count;

                // Optional title bar: cuarto  / concepto
                string headerTitle = string.Join(" / ",
                    new[]
                    {
                    string.IsNullOrWhiteSpace(cuarto) ? "" : "Cuarto: " + cuarto,
                    concepto
                    }.Where(s => !string.IsNullOrWhiteSpace(s)));

                // With cuarto "12" and concepto "Dieta", the title is "Cuarto: 12 / Dieta", or
                // just "Dieta" when cuarto is empty. With neither value, the fixed title below is
                // used.
                if (string.IsNullOrWhiteSpace(headerTitle))
                {
                    headerTitle = "Detalle de PLUs";
                }

                // Header
                string title =
                    $"{headerTitle}  —  PLUs ({plusCount})  [{(includeMods ? "mods IN" : "mods OUT")}]";

                // Tooltip final
                var full = BuildPluTooltipTextPretty(title, rows);

                // The count covers every filtered PLU, but only 30 rows are listed. For 35 PLUs,
                // this adds "… y 5 más".
                if (plusCount > 30)
                {
                    full += Environment.NewLine + $"… y {plusCount - 30} más";
                }

                // This path also stores the text in _pluLastText. The timer tick overwrites the
                // field again right before the tooltip is shown.
                _pluLastText = full;
                return full;
            }
            catch
            {
                return "";
            }
        }
    }
}
