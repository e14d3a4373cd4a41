/*
 * Loads the kitchen's diet orders into a DataTable, either from a saved JSON snapshot picked by
 * the user or from the web API for a meal filter. It then fetches today's active diet-menu
 * schedule and the details of each active menu, and builds a lookup of PLUs keyed by normalized
 * (category, meal). That lookup fills the PLU, description and PLU-list columns of every order
 * row, and the table is bound to the grid, where rows are coloured by PLU. The result is written
 * out as a numbered JSON file, and the run is logged. Any failure closes the wait window, may show
 * one error box, and is then rethrown to the caller.
 */
using Newtonsoft.Json;
using Serilog;
using BelteLor.Common;
using System.Data;
using System.Diagnostics;

namespace BelteLor
{
    /// <summary>
    /// Formulario principal del sistema que gestiona los pedidos de la cocina.
    /// </summary>
    public partial class FrmMain : Form
    {
        #region START UP
        private async Task StartUpAsync(string? filter, bool fromFile = false)
        {
            // Timed from the start so the success log reports the whole load, including both API
            // calls and the JSON write.
            Stopwatch sw = Stopwatch.StartNew();

            // Reset before any call so that the checks after each fetch, and the message box at
            // the end, reflect only this run.
            _varGlobals.GlobalIsWebApiHealthy = true;
            FrmMsg? frmWait = new FrmMsg(
                IsSilentMode,
                "Cargando datos, por favor espere...",
                FrmMsgType.Info,
                showCloseButton: false
            );
            frmWait.StartPosition = FormStartPosition.CenterScreen;
            frmWait.TopMost = true;
            // In silent mode the wait form is created but never shown; it is still closed at the
            // end like a visible one.
            if (!IsSilentMode) frmWait.Show();

            // Holds the failure so the wait form is closed and the message shown before the
            // exception leaves the method.
            Exception? thrown = null;
            // Set to 1 only when the API returns no table; in that case the grid, count label and
            // JSON file are left as they were.
            int flow = 0;

            // The outer catch only sees what escapes the inner handler, such as a failure inside
            // its logging call, so thrown is always set before the cleanup below.
            try
            {
                try
                {
                    ChkSendAll.Checked = false;
                    // Anonymous type so both branches can reassign data with the same shape; the
                    // empty table is what remains when the file dialog is cancelled, which rebinds
                    // the grid to zero rows.
                    var data = new
                    {
                        dtOrders = new DataTable(),
                    };

                    // In silent mode a file request falls through to the API branch, since no
                    // dialog can be shown.
                    if (fromFile && !IsSilentMode)
                    {
                        using var ofd = new OpenFileDialog
                        {
                            Title = "Seleccionar archivo JSON",
                            Filter = "Archivos JSON (*.json)|*.json|Todos los archivos (*.*)|*.*",
                            InitialDirectory = Path.Combine(_varGlobals.GlobalRootDocsPath, "data", "orders")
                        };

                        if (ofd.ShowDialog() == DialogResult.OK)
                        {
                            string path = ofd.FileName;
                            string json = await File.ReadAllTextAsync(path);
                            // "pluslist" is read apart: left in, the DataTable converter takes a
                            // list of objects for a nested table and fails on the null lists.
                            var savedRows = Newtonsoft.Json.Linq.JArray.Parse(json);
                            // Every element of the JSON array becomes one row in the same order,
                            // so index i of savedPlus matches row i after conversion; a missing or
                            // non-array "pluslist" becomes null.
                            var savedPlus = savedRows.Select(r =>
                            {
                                var plus = r["pluslist"];
                                ((Newtonsoft.Json.Linq.JObject)r).Remove("pluslist");
                                return plus?.Type == Newtonsoft.Json.Linq.JTokenType.Array ? plus.ToObject<List<AssistDietMenuDetailDietPlus>>() : null;
                            }).ToList();
                            // Rebuilt only after the "pluslist" properties are stripped, so the
                            // converter sees flat rows.
                            data = new { dtOrders = savedRows.ToObject<DataTable>()! };
                            data.dtOrders.Columns.Add("pluslist", typeof(List<AssistDietMenuDetailDietPlus>));
                            // Non-null lists are put back under their rows; null entries become
                            // DBNull so the cell reads as empty.
                            for (var i = 0; i < savedPlus.Count; i++)
                                data.dtOrders.Rows[i]["pluslist"] = (object?)savedPlus[i] ?? DBNull.Value;

                            if (data.dtOrders is null)
                                throw new InvalidOperationException("El archivo seleccionado no contiene es válido.");

                            filter = GetSuffix(path);
                        }
                    }
                    else
                    {
                        // SOLO API (ACTIVE SCHEDULE)
                        DataTable? apiOrders = await _subsFunctions
                            .FetchAssistOrdersAsync(filter)
                            .ConfigureAwait(true);

                        data = new { dtOrders = apiOrders! };

                        // The fetch signals failure through the health flag, not an exception, so
                        // it is tested right after the call.
                        if (!_varGlobals.GlobalIsWebApiHealthy)
                            throw new InvalidOperationException("API PDV no disponible");
                    }

                    if (data.dtOrders is null)
                    {
                        // A null table from the API skips all processing.
                        flow = 1; // no data
                    }
                    else
                    {
                        // The global holds the same table instance, so the columns and values
                        // filled in below are visible through it too.
                        _varGlobals.DtOrdersSolvelin = data.dtOrders;

                        // reset cache dietario por click
                        _plusLookupToday = new Dictionary<(string, string), List<AssistDietMenuDetailDietPlus>>(new TupleStringComparer());


                        // Date and time columns are normalized before the PLU columns are added,
                        // using the shared pattern lists.
                        EnsureDateColumn(data.dtOrders, "fecha", _varGlobals.datePatterns);
                        EnsureDateColumn(data.dtOrders, "fechaindicacion", _varGlobals.datePatterns);
                        EnsureDateColumn(data.dtOrders, "fechanacimiento", _varGlobals.datePatterns);
                        EnsureTimeColumn(data.dtOrders, "hora", _varGlobals.timePatterns);

                        // The PLU, description and PLU-list columns are added only if missing, so
                        // a table loaded from a file keeps its own columns.
                        EnsureColumn(data.dtOrders, PLU_COLUMN_NAME, typeof(string), 17);
                        EnsureColumn(data.dtOrders, "desc", typeof(string), 18);
                        EnsureColumn(data.dtOrders, "pluslist", typeof(List<AssistDietMenuDetailDietPlus>), -1);

                        // Empty-string defaults mean new rows start with blank PLU and description
                        // instead of DBNull, which the colouring step reads as empty.
                        data.dtOrders.Columns[PLU_COLUMN_NAME]!.DefaultValue = "";
                        data.dtOrders.Columns["desc"]!.DefaultValue = "";
                        data.dtOrders.Columns["pluslist"]!.DefaultValue = null;

                        // ==== PLU por cat/meal (AllDays simples + inteligente) ====
                        var clientDate = DateTime.Today;

                        // The schedule is requested for the local date as yyyyMMdd, for example
                        // 20240305 for 5 March 2024.
                        DataTable? scheduleApiDt = await _subsFunctions
                            .FetchActiveDietMenuScheduleAsync(clientDate.ToString("yyyyMMdd"))
                            .ConfigureAwait(true);

                        if (!_varGlobals.GlobalIsWebApiHealthy)
                            throw new InvalidOperationException("API PDV no disponible");

                        // Both maps share the comparer and keys of the normalized (category, meal)
                        // pair; the first holds one chosen PLU per slot and the second the whole
                        // list of today's PLUs for that slot.
                        var resolvedPluBySlot = new Dictionary<(string CatUp, string MealUp), string>(new TupleStringComparer());
                        var resolvedPlusBySlot = new Dictionary<(string CatUp, string MealUp), List<AssistDietMenuDetailDietPlus>>(new TupleStringComparer());

                        // Ordinal comparison is enough because every entry comes from
                        // NormalizeText, like the row categories checked against it.
                        var foundCats = new HashSet<string>(StringComparer.Ordinal);
                        // Set only when at least one menu detail arrives; the row fill below
                        // depends on it.
                        bool detailsLoaded = false;

                        // --- Determinar DietMenuId(s) ACTIVOS usando columna explícita ---
                        if (scheduleApiDt is not null && scheduleApiDt.Rows.Count > 0)
                        {
                            // Columna exacta observada: dietmenuid
                            // (Soportamos DietMenuId/dietmenuid si tu API cambia alias.)
                            string dietMenuIdCol = PickColumn(scheduleApiDt, "dietmenuid", "DietMenuId")!;

                            // Case-insensitive set, so two schedule rows with the same id in
                            // different case cause one detail request.
                            var activeDietMenuIdSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                            foreach (DataRow row in scheduleApiDt.Rows)
                            {
                                // A DBNull cell gives an empty string and is skipped, like a blank
                                // id.
                                string? id = row[dietMenuIdCol]?.ToString();
                                if (!string.IsNullOrWhiteSpace(id))
                                    activeDietMenuIdSet.Add(id);
                            }

                            // Para no hacer N llamadas, pedir detalles en paralelo y llenar caches
                            List<AssistDietMenuDetail> allDetails = await FetchAllDetailsAsync(activeDietMenuIdSet, maxConcurrency: 8);

                            if (allDetails.Count > 0)
                            {
                                detailsLoaded = true;
                                // A fresh cache is held in _normScope, which every NormalizeText
                                // call below receives by ref, so values cached on an earlier load
                                // are not reused.
                                _normScope.normCache = new Dictionary<string, string>(4096, StringComparer.Ordinal);
                                // PlusByDay is keyed "mon".."sun", so today's list is looked
                                // up with that key.
                                string todayKey = DayKey(clientDate.DayOfWeek);

                                foreach (AssistDietMenuDetail detail in allDetails)
                                {
                                    // Null details, and details without diets, add nothing to the
                                    // lookups.
                                    if (detail?.Diets is null || detail.Diets.Count == 0) continue;

                                    foreach (var diet in detail.Diets)
                                    {
                                        if (diet is null) continue;
                                        if (string.IsNullOrWhiteSpace(diet.DietIdName) || string.IsNullOrWhiteSpace(diet.MealIdName)) continue;

                                        string catUp = NormalizeText(diet.DietIdName, ref _normScope);
                                        string mealUp = NormalizeText(diet.MealIdName, ref _normScope);
                                        // Names that normalize to nothing are skipped so they can
                                        // never form a key.
                                        if (catUp.Length == 0 || mealUp.Length == 0) continue;

                                        // Collects every category seen in any diet, even one with
                                        // no PLU today; rows in other categories get no PLU.
                                        foundCats.Add(catUp);

                                        // llenar cache de PLUs por slot
                                        var key = (catUp, mealUp);
                                        // The first diet that yields a PLU for a slot wins. A diet
                                        // whose list for today has no usable PLU leaves the key
                                        // free, so a later diet with the same slot can still set
                                        // it.
                                        if (!resolvedPluBySlot.ContainsKey(key))
                                        {
                                            PlusCompat.EnsureAllDays(diet.PlusByDay);
                                            // Only today's list is used; a slot with no entry, or
                                            // an empty list, for today gets neither a PLU nor a
                                            // list.
                                            if (diet.PlusByDay.TryGetValue(todayKey, out var plus) && plus is not null && plus.Count > 0)
                                            {
                                                // 1) preferir no-mod
                                                var first = plus?.FirstOrDefault(x => x != null && !x.IsMod && !string.IsNullOrWhiteSpace(x.Plu))
                                                            ?? plus?.FirstOrDefault(x => x != null && !string.IsNullOrWhiteSpace(x.Plu));
                                                // Example: a list with a mod item "101" then a
                                                // non-mod item " 205 " gives "205", because the
                                                // non-mod choice is tried first and the result is
                                                // trimmed. If every item is mod, the first one with
                                                // a PLU is used.
                                                string preferredPlu = (first?.Plu ?? "").Trim();

                                                if (!string.IsNullOrWhiteSpace(preferredPlu))
                                                    resolvedPluBySlot[key] = preferredPlu;

                                                // 2) guardar "plus" ya resuelto del día
                                                if (!resolvedPlusBySlot.ContainsKey(key))
                                                    resolvedPlusBySlot[key] = PlusCompat.CloneList(plus);
                                            }
                                        }
                                    }
                                }

                                // Actualiza el lookup de hoy con la carta ACTIVA (todas las horas)
                                _plusLookupToday = resolvedPlusBySlot; // Dietas dietarias de hoy { plu, mod }

                            }
                            // Si allDetails llegó vacío, caerá al fallback más abajo.
                        }

                        // --- Construir columnas requeridas si existen en DataTable ---
                        string? descCol = data.dtOrders.Columns.Contains("Descripcion") ? "Descripcion" :
                                          data.dtOrders.Columns.Contains("descripcion") ? "descripcion" : null;

                        // Either spelling of the column is accepted; without it, iTipo is -1 and
                        // every row's food type normalizes to empty.
                        string? foodTypeCol = data.dtOrders.Columns.Contains("TipoAlimento") ? "TipoAlimento" :
                                              data.dtOrders.Columns.Contains("tipoalimento") ? "tipoalimento" : null;

                        // --- Poblar PLU/Desc/PLUs por fila ---
                        if (detailsLoaded && descCol is not null)
                        {
                            // With no filter, userMeal is null, which enables the all-day branch
                            // below; with a filter, its normalized value becomes the slot for
                            // every row.
                            string? userMeal = string.IsNullOrWhiteSpace(filter) || filter.Equals("TODOS", StringComparison.OrdinalIgnoreCase)
                                ? null : NormalizeText(filter, ref _normScope);

                            // Normalized with the same function as the keys built above, so these
                            // compare equal to the meal names coming from the API.
                            string allDayNorm = NormalizeText("TODO EL DIA", ref _normScope);
                            string allDayNorm2 = NormalizeText("TODO EL DÍA", ref _normScope);
                            string snackNorm = NormalizeText("COLACION", ref _normScope);

                            _mealScope.desayunoNorm = NormalizeText("DESAYUNO", ref _normScope);
                            _mealScope.comidaNorm = NormalizeText("COMIDA", ref _normScope);
                            _mealScope.cenaNorm = NormalizeText("CENA", ref _normScope);

                            // Cleared first so a meal found on an earlier load is not kept when no
                            // current meal row is found now.
                            _mealScope.currentMealByTime = null;
                            // The current meal row from the meal catalog feeds CurrentMealNorm,
                            // together with the active meal and the three fixed meal names,
                            // through _mealScope.
                            DataRow? fila = _subsFunctions.GetCurrentMeal(_varGlobals.DtCatMeals);
                            if (fila is not null && fila.Table.Columns.Contains("MealName"))
                                _mealScope.currentMealByTime = fila["MealName"]?.ToString();

                            _mealScope.activeMealNorm = NormalizeText(_activeMeal, ref _normScope);

                            // Ordinals are resolved once so the loop reads cells by index instead
                            // of by column name.
                            int iCat = data.dtOrders.Columns[descCol].Ordinal;
                            int iTipo = foodTypeCol is not null ? data.dtOrders.Columns[foodTypeCol].Ordinal : -1;
                            int iPlu = data.dtOrders.Columns[PLU_COLUMN_NAME].Ordinal;
                            int iDesc = data.dtOrders.Columns["desc"].Ordinal;
                            int iPlus = data.dtOrders.Columns["pluslist"].Ordinal;

                            // Catalog index from PLU to catalog row, used for descriptions; column
                            // 1 of that row is read as the description.
                            var pluIndex = _varGlobals.idxCatPlus;

                            // Load mode pauses notifications, index upkeep and constraints while
                            // every row is changed; EndLoadData in the finally restores them even
                            // if a row throws.
                            data.dtOrders.BeginLoadData();
                            try
                            {
                                foreach (DataRow row in data.dtOrders.Rows)
                                {
                                    // Each row is cleared first, so a row without a match ends
                                    // blank rather than keeping values from the file or an earlier
                                    // load.
                                    row[iPlu] = "";
                                    row[iDesc] = "";
                                    row[iPlus] = DBNull.Value;

                                    string rowCat = NormalizeText(row[iCat]?.ToString(), ref _normScope);
                                    if (rowCat.Length == 0 || !foundCats.Contains(rowCat))
                                        continue;

                                    string tipoNorm = NormalizeText(iTipo >= 0 ? row[iTipo]?.ToString() : null, ref _normScope);
                                    // A row counts as fallback when its food type is empty,
                                    // all-day in either spelling, or snack.
                                    bool needsFallback = tipoNorm.Length == 0
                                                         || tipoNorm == allDayNorm
                                                         || tipoNorm == allDayNorm2
                                                         || tipoNorm == snackNorm;

                                    // Prioridad ALL-DAY real desde API
                                    if (needsFallback && userMeal is null)
                                    {
                                        // Tried in order: all-day, all-day with accent, then
                                        // snack. Example: a "COLACION" row whose category has only
                                        // a snack slot gets the snack PLU. When none exists, the
                                        // row drops to the slot path below.
                                        if (resolvedPluBySlot.TryGetValue((rowCat, allDayNorm), out var pluAllDay) ||
                                            resolvedPluBySlot.TryGetValue((rowCat, allDayNorm2), out pluAllDay) ||
                                            resolvedPluBySlot.TryGetValue((rowCat, snackNorm), out pluAllDay))
                                        {
                                            row[iPlu] = pluAllDay; // PLU (para buscar en cat PLUs)

                                            // The ItemArray length check keeps the read of column
                                            // 1 from going out of range on a catalog row with a
                                            // single column.
                                            if (pluIndex is not null && pluIndex.TryGetValue(pluAllDay, out var catPluRow) && catPluRow is not null)
                                            {
                                                object[]? items = catPluRow.ItemArray;
                                                if (items is { Length: > 1 })
                                                    row[iDesc] = catPluRow[1]?.ToString() ?? "";
                                            }

                                            // LISTA ESTÁNDAR para este slot:
                                            // 1) ALLDAY (API)
                                            // 2) ALLDAY con acento
                                            // 3) colación (mismo día)
                                            if (_plusLookupToday.TryGetValue((rowCat, allDayNorm), out var plusAllDay))
                                                row[iPlus] = PlusCompat.CloneList(plusAllDay);
                                            else if (_plusLookupToday.TryGetValue((rowCat, allDayNorm2), out var plusAllDay2))
                                                row[iPlus] = PlusCompat.CloneList(plusAllDay2);
                                            else if (_plusLookupToday.TryGetValue((rowCat, snackNorm), out var plusSnack))
                                                row[iPlus] = PlusCompat.CloneList(plusSnack);

                                            // The row is finished; the slot path would otherwise
                                            // overwrite it.
                                            continue;
                                        }
                                    }

                                    // Slot operativo (prioridad: filtro -> tarjeta -> hora)
                                    // (si lo detectó como ALLDAY/COLACION y NO hay ALLDAY en API, lo bajamos a ACTIVO antes de hora)
                                    string slot = userMeal
                                                  ?? (needsFallback ? CurrentMealNorm(ref _normScope, ref _mealScope) : (tipoNorm.Length == 0 ? CurrentMealNorm(ref _normScope, ref _mealScope) : tipoNorm));

                                    // Prioridad 2: carta ACTIVA
                                    if (resolvedPluBySlot.TryGetValue((rowCat, slot), out var pluResolved) && !string.IsNullOrWhiteSpace(pluResolved))
                                    {
                                        // A slot with no resolved PLU leaves the row blank, so it
                                        // is coloured grey below.
                                        row[iPlu] = pluResolved;

                                        // 1. Resolvemos la descripción buscando el PLU en el índice maestro
                                        // _varGlobals.idxCatPlus es el Lookup del Catálogo Maestro de Productos, NO se toca
                                        if (pluIndex is not null && pluIndex.TryGetValue(pluResolved, out var catPluRowFixed) && catPluRowFixed is not null)
                                        {
                                            // Same guarded read of the description as in the
                                            // all-day branch.
                                            var items = catPluRowFixed.ItemArray;
                                            if (items is { Length: > 1 })
                                                row[iDesc] = catPluRowFixed[1]?.ToString() ?? "";
                                        }

                                        // 2. Guardamos la lista de PLUs del slot en la columna oculta "pluslist" (tooltip)
                                        if (_plusLookupToday.TryGetValue((rowCat, slot), out var plusForSlot))
                                        {
                                            // The list is read from _plusLookupToday, which here
                                            // is the same map filled with resolvedPlusBySlot.
                                            row[iPlus] = PlusCompat.CloneList(plusForSlot);
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                // Restores notifications so the grid bound below sees the finished
                                // values.
                                data.dtOrders.EndLoadData();
                            }
                        }
                        else
                        {
                            // Sin detalles o sin columna Descripcion → limpiar columnas materializadas (evitar stale)
                            data.dtOrders.BeginLoadData();
                            // Runs when no details loaded or the table has no description column,
                            // so no row keeps PLU values from the file or an earlier load.
                            try
                            {
                                foreach (DataRow row in data.dtOrders.Rows)
                                {
                                    row[PLU_COLUMN_NAME] = "";
                                    row["desc"] = "";
                                    if (data.dtOrders.Columns.Contains("pluslist"))
                                        row["pluslist"] = DBNull.Value;
                                }
                            }
                            finally
                            {
                                data.dtOrders.EndLoadData();
                            }
                        }

                        // Asignación y formato
                        dgvOrdersSolvelin.SuspendLayout();
                        try
                        {
                            _subsFunctions.DgvFormat(dgvOrdersSolvelin, true);
                            // The data source is replaced only when it is a different table, so
                            // reloading the same instance does not rebind the grid.
                            if (!ReferenceEquals(dgvOrdersSolvelin.DataSource, data.dtOrders))
                                dgvOrdersSolvelin.DataSource = data.dtOrders;

                            _subsFunctions.DgvFormat(dgvOrdersSolvelin, true);

                            // The grid and each row are made editable, then each column except the
                            // PLU column is locked, so only PLUs can be typed.
                            dgvOrdersSolvelin.ReadOnly = false;
                            dgvOrdersSolvelin.RowTemplate.ReadOnly = false;
                            foreach (DataGridViewRow r in dgvOrdersSolvelin.Rows)
                                r.ReadOnly = false;

                            foreach (DataGridViewColumn c in dgvOrdersSolvelin.Columns)
                                c.ReadOnly = !string.Equals(c.Name, PLU_COLUMN_NAME, StringComparison.OrdinalIgnoreCase);

                            // colorear celdas con base en campo PLU
                            var pluIndex = _varGlobals.idxCatPlus;
                            // With an empty or missing catalog index no row style is changed.
                            if (pluIndex is not null && pluIndex.Count > 0)
                            {
                                foreach (DataGridViewRow row in dgvOrdersSolvelin.Rows)
                                {
                                    if (row.IsNewRow) continue;

                                    // Colour rule: an empty PLU is grey, a PLU missing from the
                                    // catalog is yellow, and a known PLU is green with the grid's
                                    // normal text colour.
                                    var plu = row.Cells[PLU_COLUMN_NAME].Value?.ToString()?.Trim();

                                    if (string.IsNullOrWhiteSpace(plu))
                                    {
                                        row.DefaultCellStyle.BackColor = Color.Gainsboro;
                                        row.DefaultCellStyle.ForeColor = Color.DimGray;
                                    }
                                    else if (!pluIndex.ContainsKey(plu))
                                    {
                                        row.DefaultCellStyle.BackColor = Color.Yellow;
                                        row.DefaultCellStyle.ForeColor = Color.Black;
                                    }
                                    else
                                    {
                                        row.DefaultCellStyle.BackColor = Color.GreenYellow;
                                        row.DefaultCellStyle.ForeColor = dgvOrdersSolvelin.DefaultCellStyle.ForeColor;
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Runs even when formatting throws, so the grid's layout is always
                            // resumed.
                            dgvOrdersSolvelin.ResumeLayout();
                            // Under Mono the new row colours show only after a repaint.
                            dgvOrdersSolvelin.Invalidate();
                            HookPluTooltip(dgvOrdersSolvelin); // tooltip de PLUs

                        }

                        // N0 adds group separators by culture, for example 1234 shown as "1,234".
                        lblCount.Text = data.dtOrders.Rows.Count.ToString("N0");

                        // ==== Guardar JSON ====
                        var outFilter = string.IsNullOrWhiteSpace(filter) ? "TODOS" : filter;

                        // File name from the last hyphen-separated part of the app GUID, the
                        // counter padded to three digits and the filter. Example: counter 7 with
                        // no filter gives order_<part>_007_TODOS.json.
                        var outFile = Path.Combine(
                            _varGlobals.GlobalRootDocsPath!,
                            "data",
                            "orders",
                            $"order_{_varGlobals.GlobalAppGuid.Split('-').LastOrDefault()}_{_readDataCounter.ToString().PadLeft(3, '0')}_{outFilter}.json"
                        );

                        // Serialization runs on the thread pool, which keeps the UI thread free
                        // for large tables.
                        string json = await Task.Run(() => JsonConvert.SerializeObject(data.dtOrders,
                            new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));

                        // Data loaded from a file is not written back, so reopening a snapshot
                        // creates no new file. In silent mode the data came from the service.
                        if (!fromFile || IsSilentMode)
                            await _subsFunctions.SaveJsonFile(json, outFile);

                        // MENU en pantalla
                        lblMeal.Text = outFilter;

                        // Incremented after each successful load, including loads from a file that
                        // are not saved, so the next file gets a new number.
                        _readDataCounter++;
                        Log.Information("Lectura de ordenes desde Assist finalizado, (active schedule API) OK en {Elapsed} ms (registros: {Rows})",
                            sw.ElapsedMilliseconds, data.dtOrders.Rows.Count);
                    }
                }
                catch (Exception ex)
                {
                    // Logged here with the stack; showing the error and rethrowing wait until the
                    // wait form is closed.
                    Log.Error(ex, "Error en lectura de ordenes (active schedule API) - {Msg}", ex.Message);
                    thrown = ex;
                }
            }
            catch (Exception ex)
            {
                thrown = ex;
            }

            // The form is closed on its own UI thread when this continuation runs elsewhere.
            if (frmWait.InvokeRequired)
                await frmWait.InvokeAsync(() => frmWait.Close());
            else
                frmWait.Close();

            // An API failure takes precedence over the generic message, so at most one box
            // appears, and none in silent mode or when started minimized.
            if (!_varGlobals.GlobalIsWebApiHealthy)
            {
                var msg = _varGlobals.GlobalHttpErrorMessage ?? "Error desconocido";
                // Solo modal si está visible + no silent + no start minimized
                if (!IsSilentMode && !_varGlobals.GlobalStartMinimized)
                    MessageBox.Show($"API PDV no disponible ( {_varGlobals.GlobalHttpErrorCode} ): {msg}", "Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else if (thrown is not null && !IsSilentMode && !_varGlobals.GlobalStartMinimized)
            {
                MessageBox.Show($"Error en lectura de ordenes - {thrown.Message}", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            if (thrown is not null)
            {
                // Rethrown with its original stack trace kept, so the caller sees where the load
                // actually failed.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(thrown).Throw();
            }
            if (flow == 1) return;
        }

        #endregion
    }
}
