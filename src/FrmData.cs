/*
 * Shows every combination of diet menu, enabled diet and enabled meal in a read-only grid with one
 * cell per weekday, and flags blank days, combinations never stored and codes absent from the PLU
 * catalog; it can also post changed combinations back and export CSV files. LoadData fetches the
 * stored menus and both catalogs from the API, keeps a deep snapshot, flattens everything into
 * _gridRows and fills _rowPlusLookup with each row's per-day entry lists. RefrescarGrid filters
 * and sorts those rows by the selected menu and the incomplete-only checkbox, then repaints the
 * highlights and summary labels. Tooltips, the invalid-code checks and the functional export read
 * the full lists from _rowPlusLookup, because a grid cell shows only the first code and a count.
 * GuardarCambiosAsync rebuilds edited days into _originalMenuList, compares them with the
 * snapshot, posts only what differs and then reloads everything.
 */
using BelteLor.Classes;
using BelteLor.Common;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Text;


namespace BelteLor
{
    public partial class FrmData : Form
    {
        /// <summary>
        /// Gives the PLU catalog table DtCatPlus, the documents root path, the API health flag with
        /// its error code and message, and the flag that suppresses message boxes.
        /// </summary>
        private readonly VarGlobalsService _varGlobals;
        /// <summary>
        /// Supplies the grid helpers: double buffering, column formatting, and the
        /// list-to-DataTable conversion used for the menu combo.
        /// </summary>
        private readonly SubsFunctions _subsFunctions;
        /// <summary>
        /// Reads the menu details and the diet and meal catalogs, and posts one changed menu at a
        /// time.
        /// </summary>
        private readonly HttpRequestsClient _httpRequestsClient;
        /// <summary>
        /// Menu name to preselect after each load; when blank, the empty combo row is selected and
        /// every menu is shown.
        /// </summary>
        private readonly string? _initialMenuFilter;

        // Filtro de dietas excluidas (por ahora: Ayuno)
        static readonly HashSet<string> _excludedDiets = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "AYUNO"
        };

        // Estado original y catálogos
        private List<AssistDietMenuDetail> _originalMenuList = new();
        /// <summary>
        /// Deep copy made by a JSON round trip at each load, so edits applied to _originalMenuList
        /// never reach it; GuardarCambiosAsync compares against it by DietMenuId and diet Id to
        /// decide what to post.
        /// </summary>
        private List<AssistDietMenuDetail> _originalMenuListSnapshot = new(); // snapshot completo inmutable
        /// <summary>
        /// Only diets whose DietIsEnabled is not 0 and that are not excluded produce rows;
        /// GetDietIdByName also maps names back to ids through this list.
        /// </summary>
        private List<AssistDiet> _dietsCatalog = new();
        /// <summary>
        /// Meals with MealIsEnabled 0 produce no rows, and GetMealIdByName resolves meal names
        /// through this list.
        /// </summary>
        private List<AssistMeal> _mealsCatalog = new();
        /// <summary>
        /// Full flattened set across all menus; the grid only ever receives a filtered, sorted
        /// copy, while saving and ValidateInvalidPlus walk this whole list.
        /// </summary>
        private List<DietMenuRow> _gridRows = new();

        // Bandera para evitar guardar durante carga
        private bool _loadingData = false;
        /// <summary>
        /// Count of blank day cells among the rows currently shown, recomputed by each
        /// RefrescarGrid.
        /// </summary>
        private int _faltantes = 0;

        /// <summary>
        /// Wraps the menu DataTable, blank first row included, and feeds CboDietSchedule; its Sort
        /// by name keeps that blank row at the top.
        /// </summary>
        private BindingSource BsDietMenu { get; set; } = new BindingSource();

        /// <summary>
        /// Built once by BuildPlusCatalogIndex and kept for the life of the form, unlike
        /// _validPlus, which LoadData rebuilds on every load.
        /// </summary>
        private HashSet<string>? _plusCatalog;

        // Lookup por fila: Key = "Menu|Dieta|Comida"
        private readonly Dictionary<string, Dictionary<string, List<AssistDietMenuDetailDietPlus>>> _rowPlusLookup =
            new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Grid column names; they must equal the DietMenuRow property names, since cells and
        /// properties are reached through these strings, and their lowercase form is the day key
        /// used in the entry dictionaries.
        /// </summary>
        static readonly string[] DiasSemana = { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
        /// <summary>
        /// Lowercase day keys in Sunday-first order.
        /// </summary>
        private static readonly string[] _days = { "sun", "mon", "tue", "wed", "thu", "fri", "sat" };
        /// <summary>
        /// Monday-first order used for the CSV day columns, the week-completeness check and the
        /// ordering of invalid codes by day.
        /// </summary>
        private static readonly string[] ExportDays = { "mon", "tue", "wed", "thu", "fri", "sat", "sun" };
        /// <summary>
        /// Delay between entering a day cell and showing its tooltip; TooltipTimer_Tick stops the
        /// timer at once, so each start fires a single time.
        /// </summary>
        private readonly System.Windows.Forms.Timer _tooltipTimer = new()
        {
            Interval = 700 // ms
        };

        /// <summary>
        /// Text built on CellMouseEnter for the hovered cell while the timer runs; cleared to null
        /// when the mouse leaves the cell or the grid.
        /// </summary>
        private string? _pendingTooltipText;

        /// <summary>
        /// Upper bound in pixels for the tooltip width that GridToolTip_Popup computes.
        /// </summary>
        private const int TOOLTIP_MAX_WIDTH = 900;

        /// <summary>
        /// Catalog ids, trimmed and without blanks, compared ignoring case; when it is empty,
        /// highlighting and save validation skip the catalog check and the CSV reports no invalid
        /// codes.
        /// </summary>
        private HashSet<string> _validPlus = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Row and column of the hovered day cell, or -1 when none; the timer shows nothing while
        /// either is negative.
        /// </summary>
        private int _hoverRow = -1;
        private int _hoverCol = -1;
        /// <summary>
        /// OwnerDraw hands painting to GridToolTip_Draw and sizing to GridToolTip_Popup; the
        /// tooltip is shown by code from TooltipTimer_Tick, not through the grid's built-in cell
        /// tooltips.
        /// </summary>
        private readonly ToolTip _gridToolTip = new ToolTip
        {
            OwnerDraw = true,
            AutoPopDelay = 20000,   // ms
            InitialDelay = 250,     // ms
            ReshowDelay = 1000,
            ShowAlways = true
        };

        /// <summary>
        /// Set before each Show so GridToolTip_Popup, whose event arguments carry no text, can
        /// measure what is about to be drawn.
        /// </summary>
        private string? _lastTooltipText;

        /// <summary>
        /// Header font for the custom tooltip; Popup and Draw both use these same fonts, so the
        /// computed box matches the drawn text.
        /// </summary>
        private readonly Font _ttHeaderFont = new Font("Segoe UI", 9.5f, FontStyle.Bold);
        /// <summary>
        /// Monospaced body font, so the padded columns built by BuildTooltipTextPretty line up.
        /// </summary>
        private readonly Font _ttBodyFont = new Font("Consolas", 9f, FontStyle.Regular);
        /// <summary>
        /// Row font applied to rows that have a blank day or an Id of 0.
        /// </summary>
        private readonly Font _rowBoldFont = new Font("Consolas", 8, FontStyle.Bold);

        // Constructor
        public FrmData(VarGlobalsService varGlobals, SubsFunctions subsFunctions, HttpRequestsClient httpRequestsClient, string? initialMenuFilter = null)
        {
            _varGlobals = varGlobals;
            _subsFunctions = subsFunctions;
            _httpRequestsClient = httpRequestsClient;
            _initialMenuFilter = initialMenuFilter;

            // InitializeComponent wires Load and the handlers for the combo, checkbox, save and
            // export buttons and the grid's dirty-state event.
            InitializeComponent();
            // Hooked once here; the timer is only started from dgv_CellMouseEnter.
            _tooltipTimer.Tick += TooltipTimer_Tick;
        }

        // Load
        private async void FrmData_Load(object sender, EventArgs e)
        {
            // Any exception during grid setup, or one escaping LoadData, is logged and shown to
            // the user; API failures are caught inside LoadData and reach the user through its
            // health-flag message instead.
            try
            {
                // The save button starts hidden and both labels start empty; RefrescarGrid fills
                // the labels once rows are bound.
                this.btnSaveChanges.Visible = false;
                _subsFunctions.EnableDoubleBuffering(this.dgvDietMenuData);
                this.lblMissing.Text = string.Empty;
                this.lblResumen.Text = string.Empty;

                // Built-in cell tooltips are turned off so they do not compete with the
                // timer-driven, owner-drawn tooltip wired below.
                this.dgvDietMenuData.ShowCellToolTips = false;
                this.dgvDietMenuData.CellMouseEnter += dgv_CellMouseEnter;
                this.dgvDietMenuData.CellMouseLeave += dgvDietMenuData_CellMouseLeave;
                _gridToolTip.Popup += GridToolTip_Popup;
                _gridToolTip.Draw += GridToolTip_Draw;

                // Leaving the grid, scrolling or deactivating the form each cancel a pending
                // tooltip and hide a visible one; only leaving the grid also clears the hovered
                // cell and the pending text.
                this.dgvDietMenuData.MouseLeave += (_, __) =>
                {
                    _tooltipTimer.Stop();
                    _gridToolTip.Hide(dgvDietMenuData);
                    _hoverRow = _hoverCol = -1;
                    _pendingTooltipText = null;
                };
                this.dgvDietMenuData.Scroll += (_, __) =>
                {
                    _tooltipTimer.Stop();
                    _gridToolTip.Hide(dgvDietMenuData);
                };
                this.Deactivate += (_, __) =>
                {
                    _tooltipTimer.Stop();
                    _gridToolTip.Hide(dgvDietMenuData);
                };

                // Together with EditProgrammatically and the CellBeginEdit handler that cancels
                // every edit, this keeps users from typing into cells, so the grid only displays
                // the flattened rows.
                this.dgvDietMenuData.ReadOnly = true;
                this.dgvDietMenuData.EditMode = DataGridViewEditMode.EditProgrammatically;
                this.dgvDietMenuData.SelectionMode = DataGridViewSelectionMode.CellSelect;
                this.dgvDietMenuData.MultiSelect = false;
                this.dgvDietMenuData.AllowUserToAddRows = false;
                this.dgvDietMenuData.AllowUserToDeleteRows = false;
                this.dgvDietMenuData.AllowUserToResizeRows = false;
                this.dgvDietMenuData.AllowUserToOrderColumns = false;
                this.dgvDietMenuData.CellBeginEdit += (object? _, DataGridViewCellCancelEventArgs e) => { e.Cancel = true; };
                // Awaited inside this try so an exception thrown before LoadData's own try, such
                // as while reading DtCatPlus, is still caught and reported here.
                await LoadData();
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error al cargar datos: {Msg}", ex.Message);
                UiMessageService.ShowError("Error al cargar datos: " + ex.Message);
            }
        }

        // Cargar datos
        private async Task LoadData()
        {
            // Raised while bound data is replaced, so dgvDietMenuData_CellValueChanged ignores the
            // changes that binding raises; the finally block lowers it.
            _loadingData = true; // Antes de cargar el DataGridView
            // Non-modal wait message kept on top of other windows; the finally block closes it
            // however the load ends.
            FrmMsg loadingForm = new(false, "Cargando menus, por favor espere...", FrmMsgType.Info, false)
            {
                StartPosition = FormStartPosition.CenterScreen,
                TopMost = true
            };
            loadingForm.Show();

            // Rebuilt before the load, so the first RefrescarGrid already marks unknown codes and
            // the set is refreshed even when the load fails. Blank ids are left out. Matching
            // ignores case.
            _validPlus = _varGlobals.DtCatPlus.AsEnumerable()
            .Select(r => (r.Field<string>("Id") ?? "").Trim())
            .Where(id => id.Length > 0)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

            try
            {
                // Set before the calls; the finally block reads it back afterwards and shows the
                // HTTP error code and message when it is false.
                _varGlobals.GlobalIsWebApiHealthy = true;

                // Obtener combinaciones existentes desde el API
                var apiResult = await _httpRequestsClient.GetDietMenuDetailsAsync();
                _originalMenuList = apiResult.Data ?? new List<AssistDietMenuDetail>();

                // Data is stored before the Success check, so a failed call still replaces the
                // list with whatever came back or an empty list; the throw goes to the catch
                // below, which only logs, and the grid keeps its earlier rows.
                if (!apiResult.Success)
                {
                    throw new InvalidOperationException("API PDV no disponible");
                }

                // Obtener catálogo de dietas desde el API
                var apiResultDietsCatalog = await _httpRequestsClient.GetDietsCatalogAsync();
                _dietsCatalog = apiResultDietsCatalog.Data ?? new List<AssistDiet>();

                if (!apiResultDietsCatalog.Success)
                {
                    throw new InvalidOperationException("API PDV no disponible");
                }

                // Obtener catálogo de comidas desde el API
                var apiResultMealsCatalog = await _httpRequestsClient.GetMealsCatalogAsync();
                _mealsCatalog = apiResultMealsCatalog.Data ?? new List<AssistMeal>();

                if (!apiResultMealsCatalog.Success)
                {
                    throw new InvalidOperationException("API PDV no disponible");
                }

                // Fills _plusCatalog from DtCatPlus on the first load only.
                BuildPlusCatalogIndex();

                // Taken before FlattenToRowsCompleta touches the PlusByDay dictionaries, so the
                // snapshot holds the menus as the API returned them.
                _originalMenuListSnapshot = Newtonsoft.Json
                    .JsonConvert.DeserializeObject<List<AssistDietMenuDetail>>(
                    Newtonsoft.Json.JsonConvert.SerializeObject(_originalMenuList))!;

                // Also refills _rowPlusLookup as a side effect, which tooltips, highlighting,
                // validation and export read.
                _gridRows = FlattenToRowsCompleta(_originalMenuList, _dietsCatalog, _mealsCatalog);


                // This table only feeds the menu combo; the grid itself binds to _gridRows.
                var dt = await _subsFunctions.ListOf_To_DatatableAsync(_originalMenuList);

                // DataTable combinaciones existentes desde el API
                int newId = 0;
                if (dt.Rows.Count > 0 && dt.Columns.Contains("DietMenuId"))
                {
                    // Largest DietMenuId, skipping DBNull; for ids 3, 7 and 5 newId is 7, so the
                    // blank row below gets 8, a value no loaded menu uses.
                    newId = dt.AsEnumerable()
                        .Where(r => r["DietMenuId"] != DBNull.Value)
                        .Select(r => Convert.ToInt32(r["DietMenuId"]))
                        .DefaultIfEmpty(0)
                        .Max();
                }

                // Blank first row: with an empty name the combo text is empty, which RefrescarGrid
                // treats as no menu filter, so selecting this row shows all menus.
                var filaEmpty = dt.NewRow();
                filaEmpty["DietMenuId"] = newId + 1;
                filaEmpty["DietMenuIdName"] = "";

                dt.Rows.InsertAt(filaEmpty, 0);
                BsDietMenu.DataSource = dt;

                // An empty name sorts before every other name, which keeps the blank row first in
                // the combo.
                if (dt.Rows.Count > 0)
                    BsDietMenu.Sort = "DietMenuIdName ASC";

                // Binding the combo can change its selection, which calls RefrescarGrid through
                // SelectedIndexChanged.
                PopulateComboBox(CboDietSchedule, "DietMenuIdName", "DietMenuId", BsDietMenu);

                // With a filter, the grid is filled through SelectedIndexChanged when
                // SelectMenuByName changes the selection; otherwise RefrescarGrid is called
                // directly, since the blank row may already be selected and setting SelectedValue
                // to it raises no change.
                if (!string.IsNullOrWhiteSpace(_initialMenuFilter))
                {
                    SelectMenuByName(_initialMenuFilter);
                }
                else
                {
                    RefrescarGrid();
                    this.CboDietSchedule.SelectedValue = newId + 1;
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged here; the user sees a message only when the health flag
                // has been cleared.
                Serilog.Log.Error(ex, "Error al cargar datos: {Msg}", ex.Message);
            }
            finally
            {
                // Cerrar FrmMsg en el hilo UI
                if (loadingForm.InvokeRequired)
                {
                    loadingForm.BeginInvoke(new Action(() =>
                    {
                        loadingForm.Close();
                    }));
                }
                else
                {
                    loadingForm.Close();
                    loadingForm.Dispose();
                }

                // Lowered only after the load has finished or failed, so no cell change during the
                // load is treated as an edit.
                _loadingData = false; // Liberar bandera al terminar
                if (!_varGlobals.GlobalIsWebApiHealthy)
                {
                    var msg = _varGlobals.GlobalHttpErrorMessage ?? "Error desconocido";
                    UiMessageService.ShowError($"API PDV no disponible ( {_varGlobals.GlobalHttpErrorCode} ): {msg}");
                }

            }
        }

        // Refrescar grid
        private void RefrescarGrid()
        {
            if (_gridRows == null) return;

            _loadingData = true;
            string selectedMenu = CboDietSchedule.Text?.Trim() ?? "";
            var gridRowsParaMostrar = _gridRows;

            if (!string.IsNullOrWhiteSpace(selectedMenu)
                && selectedMenu != "Todos" && selectedMenu != " Todos")
            {
                gridRowsParaMostrar = gridRowsParaMostrar
                    .Where(row => (row.Menu?.Trim() ?? "") == selectedMenu)
                    .ToList();
            }

            // Applied after the menu filter, keeping only rows with at least one blank day.
            if (chkSoloIncompletos.Checked)
                gridRowsParaMostrar = FiltrarCombinacionesIncompletas(gridRowsParaMostrar);

            // ORDEN FIJO inmediato para evitar orden viejo por columnas
            gridRowsParaMostrar = gridRowsParaMostrar
            .OrderBy(row => row.Menu?.Trim().ToLowerInvariant())
                .ThenBy(row => row.Dieta?.Trim().ToLowerInvariant())
                .ToList();

            // Unbinding before rebinding drops the previous rows together with their per-cell
            // styles, so highlights from an earlier filter do not carry over.
            dgvDietMenuData.DataSource = null;
            _subsFunctions.DgvFormat(dgvDietMenuData, true);

            dgvDietMenuData.DataSource = gridRowsParaMostrar;

            // Header-click sorting is turned off so the fixed menu-then-diet order above is what
            // the user sees.
            foreach (DataGridViewColumn col in dgvDietMenuData.Columns)
                col.SortMode = DataGridViewColumnSortMode.NotSortable;

            _subsFunctions.DgvFormat(dgvDietMenuData, true);

            // The three passes run in this order: blank days in coral with a bold row, then whole
            // rows with Id 0 in coral, then days holding codes absent from the catalog in khaki.
            // Cell styles take precedence over a row's default style, and a blank cell never holds
            // codes, so the khaki and blank-day colours never fall on the same cell.
            dgvDietMenuData.SuspendLayout();
            ResaltarCeldasFaltantes(dgvDietMenuData);
            ResaltarFilasNuevas(dgvDietMenuData);
            ResaltarCeldasInvalidas(dgvDietMenuData);
            ActualizarResumen();
            dgvDietMenuData.ResumeLayout();
            // Under Mono the new cell colours show only after a repaint.
            dgvDietMenuData.Invalidate();

            // Counted over the shown rows only; two shown rows each missing three days make the
            // label read 6.
            this._faltantes = ContarCeldasFaltantes(dgvDietMenuData);
            this.lblMissing.Text = $"Total de días sin PLU asignado: {this._faltantes}";

            _loadingData = false;
        }

        /// <summary>
        /// True only for a non-blank name that, once trimmed, is in _excludedDiets, compared
        /// ignoring case; null or blank names are never excluded.
        /// </summary>
        private bool IsExcludedDiet(string? name)
        {
            return !string.IsNullOrWhiteSpace(name)
                   && _excludedDiets.Contains(name.Trim());
        }

        // Flatten
        public List<DietMenuRow> FlattenToRowsCompleta(List<AssistDietMenuDetail> menuList, List<AssistDiet> allDiets, List<AssistMeal> allMeals)
        {
            var rows = new List<DietMenuRow>();

            // With no menus, a placeholder menu with no diets stands in, so every enabled
            // combination still appears as a row with Id 0 and blank days.
            if (menuList == null || !menuList.Any())
            {
                menuList = new List<AssistDietMenuDetail>
                {
                    new AssistDietMenuDetail
                    {
                        DietMenuIdName = "Sin datos reales",
                        Diets = new List<AssistDietMenuDetailDiet>() // vacío
                    }
                };
            }

            // Rows are the cross product of menus, enabled non-excluded diets and enabled meals,
            // whether or not a combination is stored: 2 menus, 3 enabled diets of which one is
            // excluded, and 4 enabled meals give 2 × 2 × 4 = 16 rows.
            foreach (AssistDietMenuDetail menuDetail in menuList)
            {

                foreach (AssistDiet diet in allDiets)
                {
                    if (diet.DietIsEnabled == 0) continue;
                    if (IsExcludedDiet(diet.DietName)) continue; // filtra Ayuno

                    foreach (AssistMeal meal in allMeals)
                    {
                        if (meal.MealIsEnabled == 0) continue;

                        // Stored data is matched by DietId and MealId; the first match wins, and
                        // no match yields a fresh case-insensitive dictionary with no days.
                        var plus = menuDetail.Diets.FirstOrDefault(d => d.DietId == diet.DietId && d.MealId == meal.MealId);
                        var plusDict = plus?.PlusByDay
                                       ?? new Dictionary<string, List<AssistDietMenuDetailDietPlus>>(StringComparer.OrdinalIgnoreCase);

                        // Rows whose trimmed menu, diet and meal names coincide share one lookup
                        // entry, and the last one written wins; keys compare ignoring case.
                        var key = BuildRowKey(menuDetail.DietMenuIdName, diet.DietName, meal.MealName);
                        // The lookup holds the same dictionary object as the stored diet's
                        // PlusByDay, so later replacements of its day lists are seen by tooltips,
                        // highlighting and export without flattening again.
                        _rowPlusLookup[key] = plusDict;

                        // Runs after the dictionary is stored, on that same object, so whatever
                        // EnsureAllDays changes is visible through the lookup too.
                        PlusCompat.EnsureAllDays(plusDict);

                        // Id 0 marks a combination with no stored record, which
                        // ResaltarFilasNuevas paints and GuardarCambiosAsync creates on save; each
                        // day cell holds ToGridCell's short form.
                        var dmRow = new DietMenuRow
                        {
                            Id = plus?.Id ?? 0, // 0 si no existe
                            Menu = menuDetail.DietMenuIdName,
                            Dieta = diet.DietName ?? "",
                            Comida = meal.MealName ?? "",
                            Sun = ToGridCell(plusDict, "sun"),
                            Mon = ToGridCell(plusDict, "mon"),
                            Tue = ToGridCell(plusDict, "tue"),
                            Wed = ToGridCell(plusDict, "wed"),
                            Thu = ToGridCell(plusDict, "thu"),
                            Fri = ToGridCell(plusDict, "fri"),
                            Sat = ToGridCell(plusDict, "sat")
                        };

                        rows.Add(dmRow);
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// Example: " M1 ", "Normal" and null give "M1|Normal|"; each part is trimmed and null
        /// parts become empty.
        /// </summary>
        static string BuildRowKey(string? menu, string? dieta, string? comida)
            => $"{(menu ?? "").Trim()}|{(dieta ?? "").Trim()}|{(comida ?? "").Trim()}";

        /// <summary>
        /// Builds rows only for stored combinations, taking diet and meal names from each record,
        /// and leaves _rowPlusLookup untouched, unlike FlattenToRowsCompleta.
        /// </summary>
        public List<DietMenuRow> FlattenToRows(List<AssistDietMenuDetail> data)
        {
            var rows = new List<DietMenuRow>();
            if (data == null) return rows;

            foreach (var dieta in data)
            {
                foreach (var plus in dieta.Diets)
                {
                    if (IsExcludedDiet(plus.DietIdName)) continue; // filtra Ayuno dentro de cada menú
                    // Called on the record's own dictionary, so whatever it changes lands in the
                    // stored record itself.
                    PlusCompat.EnsureAllDays(plus.PlusByDay);
                    var dmRow = new DietMenuRow
                    {
                        Id = plus.Id,
                        Menu = dieta.DietMenuIdName,
                        Dieta = plus.DietIdName,
                        Comida = plus.MealIdName,
                        Sun = ToGridCell(plus.PlusByDay, "sun"),
                        Mon = ToGridCell(plus.PlusByDay, "mon"),
                        Tue = ToGridCell(plus.PlusByDay, "tue"),
                        Wed = ToGridCell(plus.PlusByDay, "wed"),
                        Thu = ToGridCell(plus.PlusByDay, "thu"),
                        Fri = ToGridCell(plus.PlusByDay, "fri"),
                        Sat = ToGridCell(plus.PlusByDay, "sat")
                    };

                    rows.Add(dmRow);
                }
            }
            return rows;
        }

        // Resaltar faltantes
        private void ResaltarCeldasFaltantes(DataGridView dgv)
        {
            // Works on the displayed cell text, so a day is blank when it has no non-blank code; a
            // single blank day is enough to make the whole row bold.
            foreach (DataGridViewRow row in dgv.Rows)
                foreach (var col in DiasSemana)
                {
                    if (!dgv.Columns.Contains(col)) continue;
                    var cell = row.Cells[col];
                    if (cell.Value == null || string.IsNullOrWhiteSpace(cell.Value.ToString()))
                    {
                        cell.Style.BackColor = Color.LightCoral;
                        cell.Style.ForeColor = Color.Black;
                        row.DefaultCellStyle.Font = _rowBoldFont;
                    }

                }
        }

        private void ResaltarFilasNuevas(DataGridView dgv)
        {
            foreach (DataGridViewRow row in dgv.Rows)
            {
                // Rows not backed by a DietMenuRow are skipped; for Id 0 the whole row turns
                // coral, not only its blank days.
                if (row.DataBoundItem is DietMenuRow r && r.Id == 0)
                {
                    row.DefaultCellStyle.BackColor = Color.LightCoral;
                    row.DefaultCellStyle.ForeColor = Color.Black;
                    row.DefaultCellStyle.Font = _rowBoldFont;
                }
            }
        }

        private void ResaltarCeldasInvalidas(DataGridView dgv)
        {
            // With no rows or an empty catalog nothing is marked, so a failed catalog load never
            // paints every code as invalid.
            if (dgv.Rows.Count == 0) return;
            if (_validPlus == null || _validPlus.Count == 0) return;

            foreach (DataGridViewRow row in dgv.Rows)
            {
                if (row.IsNewRow) continue;

                if (row.DataBoundItem is not DietMenuRow dm) continue;

                // Codes are read from _rowPlusLookup rather than from the cell text, because a
                // cell shows only the first code and a count, such as A(+2), so later codes exist
                // only in the lookup.
                var rowKey = BuildRowKey(dm.Menu, dm.Dieta, dm.Comida);

                // debe existir lookup por fila
                if (!_rowPlusLookup.TryGetValue(rowKey, out var plusByDay) || plusByDay == null)
                    continue;

                foreach (var col in DiasSemana)
                {
                    if (!dgv.Columns.Contains(col)) continue;

                    var cell = row.Cells[col];
                    var dayKey = col.ToLowerInvariant();

                    if (!plusByDay.TryGetValue(dayKey, out var list) || list == null || list.Count == 0)
                        continue;

                    // distinct + trim + ignore case
                    var plusNorm = list
                        .Select(x => (x?.Plu ?? "").Trim())
                        .Where(p => p.Length > 0)
                        .Distinct(StringComparer.OrdinalIgnoreCase)
                        .ToList();

                    // inválido si no existe en el catálogo
                    var invalid = plusNorm
                        .Where(p => !_validPlus.Contains(p))
                        .ToList();

                    // Only codes absent from the catalog are listed: with entries X1, x1 and Z9,
                    // X1 in the catalog and Z9 not, normalising yields X1 and Z9 and the note
                    // names Z9 alone.
                    if (invalid.Count > 0)
                    {
                        cell.Style.BackColor = Color.Khaki;
                        cell.Style.ForeColor = Color.Black;

                        var invMsg = "PLU(s) no encontrado(s): " + string.Join(", ", invalid);
                        // Appends to any existing tip text, with " | " between notes.
                        cell.ToolTipText = string.IsNullOrEmpty(cell.ToolTipText)
                            ? invMsg
                            : cell.ToolTipText + " | " + invMsg;
                    }
                }
            }
        }

        // Contar faltantes
        private int ContarCeldasFaltantes(DataGridView dgv)
        {
            // Same blank test as ResaltarCeldasFaltantes over the displayed rows only, so the
            // count changes with the menu and incomplete-only filters.
            int count = 0;

            foreach (DataGridViewRow row in dgv.Rows)
            {
                foreach (var col in DiasSemana)
                {
                    if (!dgv.Columns.Contains(col)) continue;

                    var cell = row.Cells[col];
                    if (cell.Value == null || string.IsNullOrWhiteSpace(cell.Value?.ToString()))
                        count++;
                }
            }
            return count;
        }

        // El usuario cambia una celda
        private void dgvDietMenuData_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (_loadingData) return; // Bloquea eventos durante carga

            // Writes the edited cell's text into the matching stored diet's day list, then
            // recolours the grid.
            var row = dgvDietMenuData.Rows[e.RowIndex].DataBoundItem as DietMenuRow;
            if (row == null) return;

            var colName = dgvDietMenuData.Columns[e.ColumnIndex].Name;

            // Searches every menu for the first stored diet with the row's Id; a row with Id 0 can
            // only match a diet whose Id is also 0.
            foreach (var d in _originalMenuList)
            {
                var diet = d.Diets.FirstOrDefault(d => d.Id == row.Id);
                if (diet != null)
                {
                    var day = colName.ToLowerInvariant();
                    var val = row.GetType().GetProperty(colName)?.GetValue(row)?.ToString() ?? "";
                    // When PlusByDay existed at load, it is the same object _rowPlusLookup holds,
                    // so replacing the day list here also updates what tooltips and the
                    // invalid-code pass read.
                    SetDayPlusFromGridCell(diet, day, val);
                    break;
                }
            }

            // Only the blank-day and invalid-code colours are redone here; new-row colouring and
            // the summary labels stay as they were.
            ResaltarCeldasFaltantes(dgvDietMenuData);
            ResaltarCeldasInvalidas(dgvDietMenuData);
        }

        /// <summary>
        /// Collects one line per row and day holding codes absent from the catalog, and returns
        /// true only when there are none.
        /// </summary>
        private bool ValidateInvalidPlus(out List<string> detalles)
        {
            detalles = new List<string>();
            if (_validPlus == null || _validPlus.Count == 0)
                return true; // si no cargó catálogo, no bloqueamos por esto

            // Every row in memory is checked, not only those the filters show, since all are saved.
            foreach (var dm in _gridRows)
            {
                var rowKey = BuildRowKey(dm.Menu, dm.Dieta, dm.Comida);

                if (!_rowPlusLookup.TryGetValue(rowKey, out var plusByDay) || plusByDay == null)
                    continue;

                foreach (var col in DiasSemana)
                {
                    var dayKey = col.ToLowerInvariant();
                    if (!plusByDay.TryGetValue(dayKey, out var list) || list == null || list.Count == 0)
                        continue;

                    var plusNorm = list
                        .Select(x => (x?.Plu ?? "").Trim())
                        .Where(p => p.Length > 0)
                        .Distinct(StringComparer.OrdinalIgnoreCase)
                        .ToList();

                    // Example line: "M1 | Normal | Cena | Mon: 'X1,X2'"; codes are trimmed, blanks
                    // dropped and case-insensitive duplicates listed once.
                    var invalid = plusNorm.Where(p => !_validPlus.Contains(p)).ToList();
                    if (invalid.Count > 0)
                    {
                        detalles.Add($"{dm.Menu} | {dm.Dieta} | {dm.Comida} | {col}: '{string.Join(",", invalid)}'");
                    }
                }
            }

            return detalles.Count == 0;
        }
        // Guardar cambios
        private async Task GuardarCambiosAsync()
        {
            try
            {
                // Commits any edit in progress so its value reaches the bound row before the
                // checks run.
                dgvDietMenuData.EndEdit();

                // An early return here leaves the method without the reload at its end, so the
                // in-memory rows stay as they are.
                if (!ValidateInvalidPlus(out var invalidos))
                {
                    // At most 30 problems are listed; with 45 the message shows 30 lines followed
                    // by "... y 15 más".
                    var top = invalidos.Take(30).ToList();
                    int restantes = invalidos.Count - top.Count;

                    var msg = "No se puede guardar. Existen PLUs inválidos (no están en el catálogo):"
                              + Environment.NewLine + Environment.NewLine
                              + string.Join(Environment.NewLine, top);

                    if (restantes > 0)
                        msg += Environment.NewLine + $"... y {restantes} más.";

                    // When the app runs minimized the warning is not shown, but the save is still
                    // refused.
                    if (!_varGlobals.GlobalStartMinimized)
                        MessageBox.Show(msg, "PLUs inválidos", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    return;
                }

                // Walks every in-memory row, not only the filtered ones, so rows of menus not
                // currently shown are saved as well.
                foreach (var rowObj in _gridRows)
                {
                    if (IsExcludedDiet(rowObj.Dieta)) continue; // ⛔ no guardar Ayuno

                    // A row with Id 0 becomes a new diet under the menu with the exact same name,
                    // or under a new menu with DietMenuId 0 when none exists; diet and meal ids
                    // come from the catalogs by exact name, 0 when not found.
                    if (rowObj.Id == 0)
                    {
                        var detailVO = _originalMenuList.FirstOrDefault(m => m.DietMenuIdName == rowObj.Menu);
                        if (detailVO == null)
                        {
                            detailVO = new AssistDietMenuDetail
                            {
                                DietMenuId = 0,
                                DietMenuIdName = rowObj.Menu,
                                Diets = new List<AssistDietMenuDetailDiet>()
                            };
                            _originalMenuList.Add(detailVO);
                        }

                        var newDiet = new AssistDietMenuDetailDiet
                        {
                            Id = 0,
                            DietIdName = rowObj.Dieta,
                            MealIdName = rowObj.Comida,
                            DietId = GetDietIdByName(rowObj.Dieta),
                            MealId = GetMealIdByName(rowObj.Comida),
                            PlusByDay = BuildPlusFromRow(rowObj)
                        };
                        // Added even when every day is blank; the clean-up below removes such
                        // entries before anything is written or posted.
                        detailVO.Diets.Add(newDiet);
                    }
                    else
                    {
                        // Stored rows are found by Id across all menus; a row whose Id matches no
                        // diet leaves the stored data unchanged.
                        var dietToUpdate = _originalMenuList
                            .SelectMany(m => m.Diets)
                            .FirstOrDefault(d => d.Id == rowObj.Id);

                        // A day whose cell still shows the stored list keeps that list whole, with
                        // all its codes and quantities; only days typed anew are rebuilt.
                        if (dietToUpdate != null)
                        {
                            // Example: stored A with quantity 2, B and C displays as A(+2);
                            // parsing that cell would give A alone with quantity 1, so an
                            // unchanged cell keeps the stored list in place of the rebuilt one.
                            var rebuilt = BuildPlusFromRow(rowObj);
                            foreach (var col in DiasSemana)
                            {
                                var day = col.ToLowerInvariant();
                                var cell = rowObj.GetType().GetProperty(col)?.GetValue(rowObj)?.ToString() ?? "";
                                if (dietToUpdate.PlusByDay.TryGetValue(day, out var stored) && ToGridCell(dietToUpdate.PlusByDay, day) == cell)
                                    rebuilt[day] = stored;
                            }
                            dietToUpdate.PlusByDay = rebuilt;
                        }
                    }
                }

                // New diets (Id 0) whose days are all null or empty are dropped, so untouched
                // blank combinations are never written or sent.
                foreach (var menu in _originalMenuList)
                    menu.Diets.RemoveAll(diet => diet.Id == 0
                                                 && (diet.PlusByDay == null ||
                                                     diet.PlusByDay.All(kv => kv.Value == null || kv.Value.Count == 0)));

                // Backup
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(_originalMenuList, Newtonsoft.Json.Formatting.Indented);
                // The backup goes to data/changes under the documents root, named with the local
                // time to the second, so two saves within the same second write the same file.
                Directory.CreateDirectory(Path.Combine(_varGlobals.GlobalRootDocsPath, "data", "changes"));
                string timestamp = DateTime.Now.ToString("yyyyMMdd HHmmss");
                await File.WriteAllTextAsync(Path.Combine(_varGlobals.GlobalRootDocsPath, "data", "changes", $"dietas_modificadas_{timestamp}.json"), json);

                // 1) Combinaciones modificadas o nuevas
                var combinacionesModificadas = new List<AssistDietMenuDetail>();

                // Menus are matched to the snapshot by DietMenuId; a menu created above with id 0
                // finds no match unless the snapshot holds a menu with id 0, and is then sent
                // whole with all its diets.
                foreach (var menu in _originalMenuList)
                {
                    var snapMenu = _originalMenuListSnapshot.FirstOrDefault(m => m.DietMenuId == menu.DietMenuId);
                    if (snapMenu == null)
                    {
                        // menú nuevo completo
                        combinacionesModificadas.Add(menu);
                        continue;
                    }

                    // For a known menu only new or changed diets go into this copy, so unchanged
                    // combinations are not posted.
                    var menuCopy = new AssistDietMenuDetail
                    {
                        DietMenuId = menu.DietMenuId,
                        DietMenuIdName = menu.DietMenuIdName,
                        Diets = new List<AssistDietMenuDetailDiet>()
                    };

                    foreach (var dieta in menu.Diets)
                    {
                        // SI ES NUEVA → SIEMPRE AGREGAR
                        if (dieta.Id == 0)
                        {
                            menuCopy.Diets.Add(dieta);
                            continue;
                        }

                        var original = snapMenu.Diets.FirstOrDefault(d => d.Id == dieta.Id);
                        if (original == null)
                        {
                            // No debería pasar, pero por seguridad
                            menuCopy.Diets.Add(dieta);
                            continue;
                        }
                        // A diet counts as changed when its DietId or MealId differs from the
                        // snapshot's.
                        bool cambiaCatalogo =
                            dieta.DietId != original.DietId ||
                            dieta.MealId != original.MealId;

                        // A day differs when PlusListEquals fails against the snapshot's day, or
                        // when the day is absent from the snapshot but now holds entries; a day
                        // present only in the snapshot does not count as a change.
                        bool cambiaPlus =
                            dieta.PlusByDay.Any(p =>
                            {
                                if (original.PlusByDay.TryGetValue(p.Key, out var old))
                                    return !PlusListEquals(old, p.Value);

                                return p.Value != null && p.Value.Count > 0;
                            });

                        if (cambiaCatalogo || cambiaPlus)
                            menuCopy.Diets.Add(dieta);
                    }

                    // Menus with nothing changed are left out entirely.
                    if (menuCopy.Diets.Count > 0)
                        combinacionesModificadas.Add(menuCopy);
                }

                // 2) POST por cada menú
                var resultados = new List<AssistDietMenuDetail>();

                foreach (var modificada in combinacionesModificadas)
                {
                    // One POST per menu; a reply that fails or carries no data adds nothing to
                    // resultados, and the loop moves on to the next menu.
                    var apiResult = await _httpRequestsClient.PostDietMenuDetailAsync(modificada);
                    if (apiResult.Success && apiResult.Data != null)
                        resultados.AddRange(apiResult.Data);
                }

                // Both counts come from the combinations sent, not from the server's reply.
                int nuevos = combinacionesModificadas.Sum(menu => menu.Diets.Count(d => d.Id == 0));

                int actualizados = combinacionesModificadas.Sum(menu => menu.Diets.Count(d => d.Id > 0));

                // With nothing to send the user is told so; otherwise success is reported when at
                // least one POST returned data, and failure only when none did.
                if (combinacionesModificadas.Count == 0)
                {
                    UiMessageService.ShowInfo("No hay cambios que guardar.");
                }
                else if (resultados.Count > 0)
                {
                    UiMessageService.ShowInfo(
                        $"Cambios enviados correctamente al servidor.\n\n" +
                        $"Se guardaron {nuevos + actualizados} combinaciones:\n- Nuevas: {nuevos}\n- Actualizadas: {actualizados}"
                    );
                }
                else
                {
                    UiMessageService.ShowError("Falló el envío al servidor.");
                }
            }
            catch (Exception ex)
            {
                UiMessageService.ShowError("Error al guardar cambios: " + ex.Message);
            }

            // The reload replaces the rows, catalogs, snapshot and lookup from the API, whether
            // the save succeeded, found nothing to send or threw.
            await LoadData();
        }
        /// <summary>
        /// CommitEdit pushes the pending value into the bound row right away, which raises
        /// CellValueChanged before the cell loses focus.
        /// </summary>
        private void dgvDietMenuData_CurrentCellDirtyStateChanged(object? sender, EventArgs e)
        {
            // Si la celda es un combo, esto asegura guardado inmediato
            if (dgvDietMenuData.IsCurrentCellDirty)
            {
                dgvDietMenuData.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }
        /// <summary>
        /// Exact, case-sensitive name match; the first catalog entry wins, and 0 is returned when
        /// none matches.
        /// </summary>
        private int GetDietIdByName(string dietName)
        {
            var diet = _dietsCatalog.FirstOrDefault(d => d.DietName == dietName);
            return diet?.DietId ?? 0;
        }

        /// <summary>
        /// Same rule as GetDietIdByName, applied to the meal catalog.
        /// </summary>
        private int GetMealIdByName(string mealName)
        {
            var meal = _mealsCatalog.FirstOrDefault(m => m.MealName == mealName);
            return meal?.MealId ?? 0;
        }

        /// <summary>
        /// A row counts as incomplete when any of its seven day cells is null, empty or whitespace.
        /// </summary>
        public List<DietMenuRow> FiltrarCombinacionesIncompletas(List<DietMenuRow> rows)
        {
            return rows.Where(row =>
                            string.IsNullOrWhiteSpace(row.Sun) ||
                            string.IsNullOrWhiteSpace(row.Mon) ||
                            string.IsNullOrWhiteSpace(row.Tue) ||
                            string.IsNullOrWhiteSpace(row.Wed) ||
                            string.IsNullOrWhiteSpace(row.Thu) ||
                            string.IsNullOrWhiteSpace(row.Fri) ||
                            string.IsNullOrWhiteSpace(row.Sat)
                        ).ToList();
        }

        /// <summary>
        /// Exceptions are swallowed here; GuardarCambiosAsync shows its own errors in a message
        /// box.
        /// </summary>
        private async void btnSaveChanges_Click(object sender, EventArgs e)
        {
            try
            {
                await GuardarCambiosAsync();
            }
            catch { }
        }

        // Mostrar solo las combinaciones que tienen incompletas
        private void chkSoloIncompletos_CheckedChanged(object sender, EventArgs e)
        {
            RefrescarGrid();
        }

        /// <summary>
        /// Total is every row in memory across menus, shown is the bound rows minus any new-row
        /// placeholder: one menu with 16 rows out of 48 reads "Mostrando 16 de 48 combinaciones".
        /// </summary>
        private void ActualizarResumen()
        {
            string selectedMenu = CboDietSchedule.Text;
            if (string.IsNullOrWhiteSpace(selectedMenu) || selectedMenu == " Todos" || selectedMenu == "Todos")
                selectedMenu = "Todos los menús";

            int total = _gridRows.Count; // Total real en memoria
            // Solo contar filas que no sean fila nueva vacía
            int filtradas = dgvDietMenuData.Rows.Cast<DataGridViewRow>()
                                .Count(r => !r.IsNewRow);

            lblResumen.Text = $"Mostrando {filtradas} de {total} combinaciones. Filtro: {selectedMenu}.";

            // The label turns red as soon as any shown day cell is blank and dark green otherwise;
            // the scan stops at the first blank.
            bool hayIncompletas = false;
            foreach (DataGridViewRow row in dgvDietMenuData.Rows)
            {
                foreach (var col in DiasSemana)
                {
                    if (!dgvDietMenuData.Columns.Contains(col)) continue;

                    var cell = row.Cells[col];
                    if (cell.Value == null || string.IsNullOrWhiteSpace(cell.Value.ToString()))
                    {
                        hayIncompletas = true;
                        break;
                    }
                }
                if (hayIncompletas) break;
            }

            lblResumen.ForeColor = hayIncompletas ? Color.Red : Color.DarkGreen;
        }

        /// <summary>
        /// Shorter variant without the filter name; it counts every grid row without excluding a
        /// new-row placeholder, and colours the label by the same blank-day rule.
        /// </summary>
        private void ActualizarResumen1()
        {
            int total = _gridRows.Count;
            int filtradas = dgvDietMenuData.Rows.Count;

            lblResumen.Text = $"Mostrando {filtradas} de {total} combinaciones.";

            bool hayIncompletas = false;
            foreach (DataGridViewRow row in dgvDietMenuData.Rows)
            {
                foreach (var col in new[] { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" })
                {
                    if (!dgvDietMenuData.Columns.Contains(col)) continue;

                    var cell = row.Cells[col];
                    if (cell.Value == null || string.IsNullOrWhiteSpace(cell.Value.ToString()))
                    {
                        hayIncompletas = true;
                        break;
                    }
                }
                if (hayIncompletas) break;
            }

            lblResumen.ForeColor = hayIncompletas ? Color.Red : Color.DarkGreen;
        }

        // Exportar grid como CSV
        private void ExportarGridComoCsv(DataGridView dgv, string rutaArchivo, Dictionary<string, string> pluCatalog)
        {
            // Writes one column per visible non-day column, two per weekday (code and catalog
            // name) and a final status, with every value wrapped in double quotes.
            var sb = new StringBuilder();

            // Días de la semana
            var DiasSemanaEspañol = new Dictionary<string, string>
            {
                { "Sun", "Domingo" },
                { "Mon", "Lunes" },
                { "Tue", "Martes" },
                { "Wed", "Miércoles" },
                { "Thu", "Jueves" },
                { "Fri", "Viernes" },
                { "Sat", "Sábado" }
            };

            // Columnas visibles principales (excluyendo las de cada día)
            var columnasPrincipales = dgv.Columns
                .Cast<DataGridViewColumn>()
                .Where(c => c.Visible && !DiasSemanaEspañol.ContainsKey(c.Name))
                .ToList();

            // Encabezado de columnas principales + días + plu + nombre
            var encabezado = new List<string>();
            // Day columns are recognised by their Name, exactly Sun through Sat; every other
            // visible column is exported as a main column.
            encabezado.AddRange(columnasPrincipales.Select(c => "\"" + c.HeaderText + "\""));

            foreach (var dia in DiasSemanaEspañol)
            {
                encabezado.Add("\"" + dia.Value + " - Plu\"");
                encabezado.Add("\"" + dia.Value + " - Nombre\"");
            }
            encabezado.Add("\"Estado\"");

            sb.AppendLine(string.Join(",", encabezado));

            // Filas de datos
            foreach (DataGridViewRow row in dgv.Rows)
            {
                if (row.IsNewRow) continue;

                var linea = new List<string>();
                bool incompleta = false;

                // Columnas principales
                foreach (var col in columnasPrincipales)
                {
                    // Each main column is read by name from the row and trimmed; a null value
                    // becomes an empty field.
                    var valor = row.Cells[col.Name].Value?.ToString()?.Trim() ?? "";
                    linea.Add("\"" + valor + "\"");
                }

                // Columnas de días y búsqueda de Plu y Nombre
                foreach (var dia in DiasSemanaEspañol.Keys)
                {
                    // The cell's short text is exported as it stands, so a day with several codes
                    // appears as text like A(+2).
                    var valor = row.Cells[dia].Value?.ToString()?.Trim() ?? "";

                    if (string.IsNullOrWhiteSpace(valor))
                    {
                        // Any blank day marks the row INCOMPLETA and leaves both of that day's
                        // columns empty.
                        incompleta = true;
                        linea.Add("\"\"");
                        linea.Add("\"\"");
                    }
                    else
                    {
                        linea.Add("\"" + valor + "\"");

                        // Buscar nombre del Plu en catálogo (diccionario)
                        var nombre = pluCatalog.TryGetValue(valor, out var n) ? n : "";
                        // The name is looked up with the whole trimmed cell text as key, so only a
                        // cell whose text equals a catalog key gets a name; otherwise the name
                        // column is empty.
                        linea.Add("\"" + nombre + "\"");
                    }
                }

                // Estado final
                linea.Add(incompleta ? "\"INCOMPLETA\"" : "\"OK\"");
                sb.AppendLine(string.Join(",", linea));
            }

            // Guardar archivo
            File.WriteAllText(rutaArchivo, sb.ToString(), Encoding.UTF8);

            // Mensaje de éxito
            if (!_varGlobals.GlobalStartMinimized)
                MessageBox.Show("Exportación completada con éxito.", "Éxito", MessageBoxButtons.OK, MessageBoxIcon.Information);

            // Runs only after the file was written, since a write exception leaves this method
            // before reaching here.
            OpenExportedFile(rutaArchivo);
        }

        /// <summary>
        /// Opens the exported file through explorer.exe. Where that can't be done (Mono), the
        /// failure is logged and the program goes on.
        /// </summary>
        private static void OpenExportedFile(string path)
        {
            try
            {
                // Passing the path in an argument list hands it to explorer.exe as a single
                // argument, spaces included.
                Process.Start("explorer.exe", new[] { path });
            }
            catch (Win32Exception ex)
            {
                // Only Win32Exception is caught here; other exceptions reach the caller.
                Serilog.Log.Warning("No se pudo abrir el archivo exportado {path} - {ex}", path, ex.Message);
            }
        }
        private void BtnExportCsv_Click(object sender, EventArgs e)
        {

            var saveDialog = new SaveFileDialog
            {
                Filter = "CSV files (*.csv)|*.csv",
                Title = "Guardar como CSV",
                FileName = "dietas_export_funcional.csv"
            };
            // Cancelling the dialog leaves without writing anything.
            if (saveDialog.ShowDialog() != DialogResult.OK) return;
            // ExportGridAsCsvFunctional has already shown its own error when it returns false, so
            // no success message or file opening follows.
            if (!ExportGridAsCsvFunctional(saveDialog.FileName)) return;

            // Mensaje éxito
            if (!_varGlobals.GlobalStartMinimized)
                MessageBox.Show("Exportación completada con éxito.", "Éxito", MessageBoxButtons.OK, MessageBoxIcon.Information);

            OpenExportedFile(saveDialog.FileName);
        }
        private void PopulateComboBox(ComboBox comboBox, string displayMember, string valueMember, BindingSource dataSource)
        {
            // DisplayMember and ValueMember are set before DataSource so the combo binds with both
            // columns already known; the combo then follows BsDietMenu's rows and sort, blank row
            // first.
            comboBox.DisplayMember = displayMember;
            comboBox.ValueMember = valueMember;
            comboBox.DataSource = dataSource; // asigna el catálogo real
        }

        private void CboDietSchedule_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Each selection change rebuilds the grid for the chosen menu.
            RefrescarGrid();
        }

        private void BuildPlusCatalogIndex()
        {
            // Built only once; later loads keep the first set even if DtCatPlus changes.
            if (_plusCatalog != null) return;

            if (_varGlobals?.DtCatPlus == null)
            {
                // si aún no cargas el catálogo, no marques miles de errores
                return;
            }

            _plusCatalog = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Every non-blank Id, converted with ToString and trimmed, is added; duplicates
            // collapse in the set.
            foreach (DataRow r in _varGlobals.DtCatPlus.Rows)
            {
                var id = r["Id"]?.ToString()?.Trim();
                if (!string.IsNullOrEmpty(id))
                    _plusCatalog.Add(id);
            }
        }

        private void SelectMenuByName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return;

            // Intento por DataTable del BindingSource (lo más seguro antes del binding)
            if (BsDietMenu?.DataSource is DataTable dt &&
                dt.Columns.Contains("DietMenuIdName") &&
                dt.Columns.Contains("DietMenuId"))
            {

                // The name is looked up in the bound DataTable first, comparing trimmed names
                // ignoring case, and the menu is selected by its DietMenuId.
                string name1 = name;
                var row = dt.AsEnumerable()
                    .FirstOrDefault(r => string.Equals((r["DietMenuIdName"]?.ToString() ?? string.Empty).Trim(),
                                                       name1.Trim(),
                                                       StringComparison.OrdinalIgnoreCase));
                if (row != null)
                {
                    CboDietSchedule.SelectedValue = Convert.ToInt32(row["DietMenuId"]);
                    return;
                }
            }

            // Alternativa por texto del combo
            int idx = CboDietSchedule.FindStringExact(name.Trim());
            // FindStringExact compares the whole display text ignoring case and returns -1 when no
            // item matches.
            if (idx >= 0)
            {
                CboDietSchedule.SelectedIndex = idx;
                return;
            }

            // Último recurso
            CboDietSchedule.Text = name.Trim();
        }

        /// <summary>
        /// Shows every non-blank code of the day joined by commas, in stored order; a missing, null
        /// or empty day gives an empty string.
        /// </summary>
        private string ToGridCell_v1(
            Dictionary<string, List<AssistDietMenuDetailDietPlus>> plus,
            string day)
        {
            if (plus == null) return "";

            if (!plus.TryGetValue(day, out var list) || list == null || list.Count == 0)
                return "";

            return string.Join(",",
                list.Select(x => (x.Plu ?? "").Trim())
                    .Where(p => p.Length > 0));
        }

        /// <summary>
        /// Splits on commas, semicolons and spaces, trims, and drops case-insensitive duplicates
        /// keeping the first: "A, b;a" gives A and b.
        /// </summary>
        private List<string> ParsePluCell_v1(string? raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return new();
            return raw
                .Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim())
                .Where(x => x.Length > 0)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Keeps the first occurrence of each code ignoring case, then shows a single code alone or
        /// the first with a count of the rest: A, B, a gives "A(+1)".
        /// </summary>
        private string ToGridCell_v2(
            Dictionary<string, List<AssistDietMenuDetailDietPlus>> plus,
            string day)
        {
            if (plus == null) return "";

            if (!plus.TryGetValue(day, out var list) || list == null || list.Count == 0)
                return "";

            // 1) Trae Plus (valor principal)
            var codes = list
                .Select(x => (x.Plu ?? "").Trim())
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .ToList();

            if (codes.Count == 0)
                return "";

            // 2) Distinct preservando orden (case-insensitive)
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            codes = codes.Where(p => seen.Add(p)).ToList();

            // 3) Regla visual
            if (codes.Count == 1)
                return codes[0];

            return $"{codes[0]}(+{codes.Count - 1})";
        }

        /// <summary>
        /// Grid text for one day: the first non-blank code alone, or followed by the number of
        /// further codes. Duplicates are counted, so A, B, A gives "A(+2)"; a missing or empty day,
        /// or one with only blank codes, gives an empty string.
        /// </summary>
        private string ToGridCell(
            Dictionary<string, List<AssistDietMenuDetailDietPlus>> plus,
            string day)
        {
            if (plus == null) return "";

            if (!plus.TryGetValue(day, out var list) || list == null || list.Count == 0)
                return "";

            var codes = list
                .Select(x => (x.Plu ?? "").Trim())
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .ToList();

            if (codes.Count == 0) return "";

            var first = codes[0];
            var count = codes.Count;

            if (count == 1)
                return first;

            return $"{first}(+{count - 1})";
        }

        /// <summary>
        /// Turns cell text back into codes: splits on commas, semicolons and spaces and keeps the
        /// text before the first parenthesis of each part, so "A(+2), B;C" gives A, B and C.
        /// Duplicates stay, and a part starting with a parenthesis, such as "(3)", does not match
        /// and is kept whole.
        /// </summary>
        private List<string> ParsePluCell(string? raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return new();

            return raw
                .Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim())
                // opcional: ignora "(3)" pegado al PLU si existiera
                .Select(x =>
                {
                    var m = System.Text.RegularExpressions.Regex.Match(x, @"^(?<plu>[^()]+)");
                    return m.Success ? m.Groups["plu"].Value.Trim() : x;
                })
                .Where(x => x.Length > 0)
                .ToList();
        }

        /// <summary>
        /// Linear scan of DtCatPlus for each call, comparing the trimmed Id ignoring case with the
        /// code as given; returns Nombre_Largo of the first match, or an empty string when the
        /// table is null, no row matches or the name is null.
        /// </summary>
        private string LookupPluName(string plu)
        {
            if (_varGlobals?.DtCatPlus is null) return "";

            var row = _varGlobals.DtCatPlus.AsEnumerable()
                .Where(r => string.Equals(
                    r.Field<string>("Id")?.Trim(),
                    plu,
                    StringComparison.OrdinalIgnoreCase))
                .Take(1)
                .ToList();

            if (row.Count == 0) return "";
            return row[0].Field<string>("Nombre_Largo") ?? "";
        }

        /// <summary>
        /// Replaces one day's list with the codes parsed from the cell text, numbered from 1 in
        /// cell order, each with quantity 1, IsMod false and the catalog name; stored quantities
        /// for that day are replaced.
        /// </summary>
        private void SetDayPlusFromGridCell(AssistDietMenuDetailDiet diet, string day, string raw)
        {
            diet.PlusByDay ??= new Dictionary<string, List<AssistDietMenuDetailDietPlus>>(StringComparer.OrdinalIgnoreCase);
            PlusCompat.EnsureAllDays(diet.PlusByDay);

            var plus = ParsePluCell(raw);
            diet.PlusByDay[day] = plus
                .Select((p, idx) => new AssistDietMenuDetailDietPlus
                {
                    LineOrder = idx + 1,
                    Plu = p,
                    Quantity = 1m,
                    PluName = LookupPluName(p),
                    IsMod = false
                })
                .ToList();
        }

        /// <summary>
        /// Builds all seven days from the row's cell text, each code with quantity 1 and LineOrder
        /// counting from 1; a cell showing A(+2) yields only A, which is why GuardarCambiosAsync
        /// keeps stored lists for unchanged cells.
        /// </summary>
        private Dictionary<string, List<AssistDietMenuDetailDietPlus>> BuildPlusFromRow(DietMenuRow row)
        {
            var result = new Dictionary<string, List<AssistDietMenuDetailDietPlus>>(StringComparer.OrdinalIgnoreCase)
            {
                ["sun"] = ParsePluCell(row.Sun).Select((p, i) => new AssistDietMenuDetailDietPlus
                {
                    LineOrder = i + 1,
                    Plu = p,
                    Quantity = 1m,
                    PluName = LookupPluName(p)
                }).ToList(),

                ["mon"] = ParsePluCell(row.Mon).Select((p, i) => new AssistDietMenuDetailDietPlus
                {
                    LineOrder = i + 1,
                    Plu = p,
                    Quantity = 1m,
                    PluName = LookupPluName(p)
                }).ToList(),

                ["tue"] = ParsePluCell(row.Tue).Select((p, i) => new AssistDietMenuDetailDietPlus
                {
                    LineOrder = i + 1,
                    Plu = p,
                    Quantity = 1m,
                    PluName = LookupPluName(p)
                }).ToList(),

                ["wed"] = ParsePluCell(row.Wed).Select((p, i) => new AssistDietMenuDetailDietPlus
                {
                    LineOrder = i + 1,
                    Plu = p,
                    Quantity = 1m,
                    PluName = LookupPluName(p)
                }).ToList(),

                ["thu"] = ParsePluCell(row.Thu).Select((p, i) => new AssistDietMenuDetailDietPlus
                {
                    LineOrder = i + 1,
                    Plu = p,
                    Quantity = 1m,
                    PluName = LookupPluName(p)
                }).ToList(),

                ["fri"] = ParsePluCell(row.Fri).Select((p, i) => new AssistDietMenuDetailDietPlus
                {
                    LineOrder = i + 1,
                    Plu = p,
                    Quantity = 1m,
                    PluName = LookupPluName(p)
                }).ToList(),

                ["sat"] = ParsePluCell(row.Sat).Select((p, i) => new AssistDietMenuDetailDietPlus
                {
                    LineOrder = i + 1,
                    Plu = p,
                    Quantity = 1m,
                    PluName = LookupPluName(p)
                }).ToList()
            };

            // llena siempre los 7 días aunque alguno venga vacío/null
            PlusCompat.EnsureAllDays(result);

            return result;
        }

        /// <summary>
        /// Compares position by position after both lists pass through PlusCompat.CloneList: equal
        /// counts, then per index the trimmed code ignoring case, Quantity and IsMod; LineOrder and
        /// PluName are not compared, and null equals an empty list.
        /// </summary>
        private bool PlusListEquals(
            List<AssistDietMenuDetailDietPlus>? a,
            List<AssistDietMenuDetailDietPlus>? b)
        {
            a ??= new();
            b ??= new();

            var ca = PlusCompat.CloneList(a);
            var cb = PlusCompat.CloneList(b);

            if (ca.Count != cb.Count) return false;

            // Order matters here: [A, B] and [B, A] are not equal.
            for (int i = 0; i < ca.Count; i++)
            {
                var x = ca[i];
                var y = cb[i];

                if (!string.Equals((x.Plu ?? string.Empty).Trim(), (y.Plu ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase))
                    return false;

                if (x.Quantity != y.Quantity) return false;
                if (x.IsMod != y.IsMod) return false;
            }

            return true;
        }
        /// <summary>
        /// Order-free variant: blank codes are dropped and both sides sorted by code then quantity
        /// before comparing, and null or empty equals null or empty, so [A 1, B 2] equals [B 2, A
        /// 1].
        /// </summary>
        private bool PlusListEqualsv1(List<AssistDietMenuDetailDietPlus>? a, List<AssistDietMenuDetailDietPlus>? b)
        {
            if (a == null || a.Count == 0) return b == null || b.Count == 0;
            if (b == null || b.Count == 0) return false;

            var left = a
                .Select(x => (Plu: (x.Plu ?? "").Trim(), Qty: x.Quantity))
                .Where(x => x.Plu.Length > 0)
                .OrderBy(x => x.Plu, StringComparer.OrdinalIgnoreCase)
                .ThenBy(x => x.Qty)
                .ToList();

            var right = b
                .Select(x => (Plu: (x.Plu ?? "").Trim(), Qty: x.Quantity))
                .Where(x => x.Plu.Length > 0)
                .OrderBy(x => x.Plu, StringComparer.OrdinalIgnoreCase)
                .ThenBy(x => x.Qty)
                .ToList();

            if (left.Count != right.Count) return false;

            for (int i = 0; i < left.Count; i++)
            {
                if (!left[i].Plu.Equals(right[i].Plu, StringComparison.OrdinalIgnoreCase)
                    || left[i].Qty != right[i].Qty) return false;
            }

            return true;
        }

        /// <summary>
        /// Builds plain text for one day cell from _rowPlusLookup: a header with the entry count,
        /// then one line per entry with a check or cross for catalog presence, the quantity and a
        /// Mod note; with an empty catalog every code gets the cross.
        /// </summary>
        private void DgvDietMenuData_CellToolTipTextNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
        {
            try
            {
                if (e.RowIndex < 0 || e.ColumnIndex < 0) return;

                var colName = dgvDietMenuData.Columns[e.ColumnIndex].Name;
                if (!DiasSemana.Contains(colName)) return;

                if (dgvDietMenuData.Rows[e.RowIndex].DataBoundItem is not DietMenuRow row) return;

                // 1) Key correcto de la fila
                var rowKey = BuildRowKey(row.Menu, row.Dieta, row.Comida);

                if (!_rowPlusLookup.TryGetValue(rowKey, out var plusByDay) || plusByDay == null)
                    return;

                var dayKey = colName.ToLowerInvariant();

                if (!plusByDay.TryGetValue(dayKey, out var list) || list == null || list.Count == 0)
                {
                    // A day with no entries gets a capture prompt instead of a list.
                    e.ToolTipText = "Falta capturar PLUs para este día.";
                    return;
                }

                var lines = list.Where(x => x != null).Select(x =>
                {
                    var plu = (x.Plu ?? "").Trim();
                    var name = (x.PluName ?? "").Trim();
                    var qty = x.Quantity;
                    var mod = x.IsMod.ToString();

                    var display = string.IsNullOrWhiteSpace(name) ? plu : $"{plu} - {name}";
                    var qtyStr = $"Qty: {qty}";
                    var modStr = x.IsMod ? " | Mod: Sí" : "";

                    var exists = _validPlus.Contains(plu);
                    var mark = exists ? "✅" : "❌";
                    var note = exists ? "" : " (NO EXISTE EN CATÁLOGO)";

                    return $"{mark} {display}{note} | {qtyStr}{modStr}";
                }).Take(25).ToList(); // si son muchas, no reventar el grid

                // At most 25 entry lines are shown; with 30 entries the last five are summarised
                // as "... y 5 más".
                e.ToolTipText =
                $"{row.Menu} / {row.Dieta} / {row.Comida} — {colName} ({list.Count}){Environment.NewLine}" +
                string.Join(Environment.NewLine, lines) +
                (list.Count > 25 ? $"{Environment.NewLine}... y {list.Count - 25} más" : "");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Paints the owner-drawn tooltip: the first line in the bold header font and the rest
        /// below it in the monospaced body font, inside an 8-pixel margin.
        /// </summary>
        private void GridToolTip_Draw(object? sender, DrawToolTipEventArgs e)
        {
            // Fondo + borde
            e.DrawBackground();

            var raw = e.ToolTipText ?? "";
            // Splits on CRLF or LF, so text built with Environment.NewLine or with "\n" is handled
            // alike.
            var lines = raw.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (lines.Length == 0)
            {
                e.DrawBorder();
                return;
            }

            var header = lines[0];
            var body = string.Join(Environment.NewLine, lines.Skip(1));

            var pad = 8;
            var r = e.Bounds;

            // The inner area leaves 8 pixels on each side, matching the 16 that GridToolTip_Popup
            // adds to width and height.
            var headerRect = new Rectangle(r.X + pad, r.Y + pad, r.Width - pad * 2, r.Height - pad * 2);

            // Título con negritas
            TextRenderer.DrawText(
                e.Graphics,
                header,
                _ttHeaderFont,
                headerRect,
                Color.Black,
                TextFormatFlags.NoPadding | TextFormatFlags.NoClipping
            );

            // Alto del título (para empujar el cuerpo)
            var headerSize = TextRenderer.MeasureText(
                                 e.Graphics, header, _ttHeaderFont,
                                 new Size(headerRect.Width, int.MaxValue),
                                 TextFormatFlags.NoPadding
                             );

            // Zona para tabla (como monospace)
            var bodyRect = new Rectangle(
                headerRect.X,
                headerRect.Y + headerSize.Height + 4,
                headerRect.Width,
                headerRect.Height - headerSize.Height - 4
            );

            // The body starts 4 pixels below the measured header height, the same gap
            // GridToolTip_Popup adds between the two.
            TextRenderer.DrawText(
                e.Graphics,
                body,
                _ttBodyFont,
                bodyRect,
                Color.Black,
                TextFormatFlags.NoPadding | TextFormatFlags.NoClipping
            );

            e.DrawBorder();
        }
        /// <summary>
        /// Shows the pending text once the hover delay has passed, placed 5 pixels right of and
        /// below the hovered cell's bottom-right corner.
        /// </summary>
        private void TooltipTimer_Tick(object? sender, EventArgs e)
        {
            // Stopped first so the timer fires only once per start.
            _tooltipTimer.Stop();

            // Nothing is shown if the mouse has already left the cell or no text was built.
            if (_hoverRow < 0 || _hoverCol < 0) return;
            if (string.IsNullOrWhiteSpace(_pendingTooltipText)) return;

            var rect = dgvDietMenuData.GetCellDisplayRectangle(_hoverCol, _hoverRow, true);

            // Stored before Show because Show raises Popup, which sizes the box from
            // _lastTooltipText.
            _lastTooltipText = _pendingTooltipText;

            _gridToolTip.Show(
                _pendingTooltipText,
                dgvDietMenuData,
                rect.Right + 5,
                rect.Bottom + 5
            );
        }
        /// <summary>
        /// Only weekday cells of rows bound to a DietMenuRow get a tooltip; headers and other
        /// columns are ignored.
        /// </summary>
        private void dgv_CellMouseEnter(object? sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;

            var colName = dgvDietMenuData.Columns[e.ColumnIndex].Name;
            if (!DiasSemana.Contains(colName)) return;
            if (dgvDietMenuData.Rows[e.RowIndex].DataBoundItem is not DietMenuRow row) return;

            // Any pending or visible tooltip from the previous cell is cancelled before the new
            // text is built.
            _tooltipTimer.Stop();
            _gridToolTip.Hide(dgvDietMenuData);

            _hoverRow = e.RowIndex;
            _hoverCol = e.ColumnIndex;

            _pendingTooltipText = BuildTooltipTextPretty(row, colName);

            // The 700 ms delay restarts on every new cell, so sweeping quickly across cells shows
            // nothing.
            if (!string.IsNullOrWhiteSpace(_pendingTooltipText))
                _tooltipTimer.Start();
        }

        private void dgvDietMenuData_CellMouseLeave(object? sender, DataGridViewCellEventArgs e)
        {
            _tooltipTimer.Stop();
            _gridToolTip.Hide(dgvDietMenuData);
            _hoverRow = _hoverCol = -1;
            _pendingTooltipText = null;
        }

        /// <summary>
        /// Sizes the tooltip to its content before it appears: width is the wider of header and
        /// body plus 16, capped at TOOLTIP_MAX_WIDTH, and height is header plus 4 plus body plus
        /// 16. A 300-pixel header and 420-pixel body give 436; heights of 17 and 150 give 187.
        /// </summary>
        private void GridToolTip_Popup(object? sender, PopupEventArgs e)
        {
            // Medimos el texto completo (ToolTipText) para saber si necesita ser más ancho
            var text = _lastTooltipText ?? "";
            // With no stored text the default size is kept.
            if (string.IsNullOrWhiteSpace(text)) return;

            // Separar título / cuerpo
            var lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            var header = lines.Length > 0 ? lines[0] : "";
            var body = lines.Length > 1 ? string.Join(Environment.NewLine, lines.Skip(1)) : "";

            // Medidas (en píxeles) con fuentes propias
            var headerSize = TextRenderer.MeasureText(
                header, _ttHeaderFont,
                new Size(TOOLTIP_MAX_WIDTH, int.MaxValue),
                TextFormatFlags.NoPadding
            );

            var bodySize = TextRenderer.MeasureText(
                body, _ttBodyFont,
                new Size(TOOLTIP_MAX_WIDTH, int.MaxValue),
                TextFormatFlags.NoPadding
            );

            // Ajuste final: usar el mínimo entre contenido y máximo
            int w = Math.Min(Math.Max(headerSize.Width, bodySize.Width) + 16, TOOLTIP_MAX_WIDTH);
            int h = headerSize.Height + 4 + bodySize.Height + 16;

            e.ToolTipSize = new Size(w, h);
        }

        /// <summary>
        /// Builds the table shown by the custom tooltip: a title with menu, diet, meal, column and
        /// entry count, a rule, a header row and up to 25 entry rows. Returns an empty string for a
        /// row with no lookup entry, which the caller treats as no tooltip, and a capture prompt
        /// for a day with no entries.
        /// </summary>
        private string BuildTooltipTextPretty(DietMenuRow row, string colName)
        {
            var rowKey = BuildRowKey(row.Menu, row.Dieta, row.Comida);

            if (!_rowPlusLookup.TryGetValue(rowKey, out var lookup) || lookup == null)
                return "";

            var dayKey = colName.ToLowerInvariant();
            if (!lookup.TryGetValue(dayKey, out var items) || items == null || items.Count == 0)
                return "Falta capturar PLUs para este día.";

            var data = PlusCompat.CloneList(items)
                .Select(x => new
                {
                    Plu = (x.Plu ?? "").Trim(),
                    Name = (x.PluName ?? "").Trim(),
                    Qty = x.Quantity,
                    Mod = x.IsMod
                })
                .ToList();

            var title = $"{row.Menu} / {row.Dieta} / {row.Comida} — {colName}  ({data.Count})";

            // Tabla monoespaciada
            int wPlu = 5;
            // Column widths in characters; codes longer than five push the later columns right,
            // and names longer than 30 are cut by Trunc.
            int wName = 30;  // recorta
            int wQty = 6;  // "1.50"
            int wMod = 1;  // "M"

            var sb = new StringBuilder();
            sb.AppendLine(title);

            // Seven covers the two-character mark prefix plus the 5-character code column, then
            // each 2-space gap and column width: 7 + 2 + 30 + 2 + 6 + 2 + 1 = 50 characters.
            var separatorLength = 7 + 2 + 30 + 2 + 6 + 2 + 1;
            sb.AppendLine(new string('─', separatorLength));

            var pad = new string(' ', 2);
            // The header row starts with two spaces to sit where each entry row has its mark and a
            // space.
            sb.AppendLine(
                $"{pad}{"PLU".PadRight(wPlu)}" +
                $"{"  "}{"NOMBRE".PadRight(wName)}" +
                $"{"  "}{"QTY".PadLeft(wQty)}" +
                $"{"  "}{"M".PadRight(wMod)}"
            );

            foreach (var it in data.Take(25))
            {
                var plu = it.Plu;
                var name = it.Name;

                var nameCell = Trunc(name, wName);
                // Quantity 1.5 becomes "1.50", then "  1.50" after padding to six characters.
                var qtyCell = FormatQty(it.Qty).PadLeft(wQty);
                var modCell = it.Mod ? "M" : " ";

                // A code is marked ✓ when it is in the catalog, or when the catalog is empty and
                // nothing can be checked, and · otherwise.
                sb.AppendLine(
                    $"{(((_validPlus != null && _validPlus.Count > 0) ? _validPlus.Contains(plu) : true) ? "✓" : "·")} " +
                    $"{plu.PadRight(wPlu)}" +
                    $"{"  "}{nameCell.PadRight(wName)}" +
                    $"{"  "}{qtyCell}" +
                    $"{"  "}{modCell}"
                );
            }

            if (data.Count > 25)
                sb.AppendLine($"… y {data.Count - 25} más");

            var result = sb.ToString();
            // Also stored here, and stored again by TooltipTimer_Tick just before showing.
            _lastTooltipText = result;
            return result;
        }

        /// <summary>
        /// Cuts strings longer than max to max - 1 characters plus an ellipsis, so a 35-character
        /// name with max 30 keeps 29 characters and ends 30 long; null or empty gives an empty
        /// string.
        /// </summary>
        private static string Trunc(string s, int max)
        {
            if (string.IsNullOrEmpty(s)) return "";
            if (s.Length <= max) return s;
            return s.Substring(0, Math.Max(0, max - 1)) + "…";
        }

        /// <summary>
        /// Two decimals with a dot whatever the current culture, so a decimal comma never splits a
        /// CSV field: 2 gives "2.00".
        /// </summary>
        private static string FormatQty(decimal q)
            => q.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Quotes a CSV field when it holds a comma, quote or newline, doubling inner quotes: the
        /// value a "b", c becomes "a ""b"", c". CR and CRLF are first turned into LF, and null
        /// becomes an empty field.
        /// </summary>
        private static string Csv(string? value)
        {
            value ??= "";
            value = value.Replace("\r\n", "\n").Replace("\r", "\n");

            bool needsQuotes = value.Contains(',') || value.Contains('"') || value.Contains('\n');
            if (value.Contains('"')) value = value.Replace("\"", "\"\"");

            return needsQuotes ? $"\"{value}\"" : value;
        }

        /// <summary>
        /// Serialises one day's entries as code|name|quantity|mod flag|line order, entries joined
        /// by semicolons, after PlusCompat.CloneList: two entries give A|Sopa|1.00|0|1;B||2.50|1|2.
        /// Null gives an empty string.
        /// </summary>
        private static string DayCell(IEnumerable<AssistDietMenuDetailDietPlus>? items)
        {
            if (items == null) return "";

            var list = PlusCompat.CloneList(items);

            return string.Join(";", list.Select(x =>
                $"{x.Plu}|{x.PluName}|{FormatQty(x.Quantity)}|{(x.IsMod ? 1 : 0)}|{x.LineOrder}"
            ));
        }
        /// <summary>
        /// Exports the rows currently shown, so the menu and incomplete-only filters apply, but
        /// takes each day's full entry list from _rowPlusLookup rather than the cell text. Day
        /// columns run Monday to Sunday, followed by status and invalid codes. Returns true only
        /// after the file is written; build or write errors are shown and give false.
        /// </summary>
        private bool ExportGridAsCsvFunctional(string filePath)
        {
            bool result = false;
            try
            {
                var rows = dgvDietMenuData.Rows.Cast<DataGridViewRow>()
                    .Where(r => !r.IsNewRow)
                    .Select(r => r.DataBoundItem)
                    .OfType<DietMenuRow>()
                    .ToList();



                var sb = new StringBuilder();
                sb.AppendLine(string.Join(",", new[]
                {
                "Menu","Dieta","Comida",
                "Mon_Detail","Tue_Detail","Wed_Detail","Thu_Detail","Fri_Detail","Sat_Detail","Sun_Detail",
                "Estado",
                "InvalidPlus",
                "InvalidPlusByDay"
                }));

                foreach (var r in rows)
                {
                    var key = BuildRowKey(r.Menu, r.Dieta, r.Comida);

                    // A row with no lookup entry is exported as if every day were empty.
                    if (!_rowPlusLookup.TryGetValue(key, out var byDay) || byDay == null)
                        byDay = new Dictionary<string, List<AssistDietMenuDetailDietPlus>>(StringComparer.OrdinalIgnoreCase);

                    PlusCompat.EnsureAllDays(byDay);

                    var row = new List<string>
                    {
                        Csv(r.Menu),
                        Csv(r.Dieta),
                        Csv(r.Comida)
                    };

                    foreach (var k in ExportDays)
                    {
                        var cell = DayCell(byDay[k]);
                        row.Add(Csv(cell));
                    }

                    var estado = GetEstadoCsv(byDay,
                        out var invalidPlus,
                        out var invalidPlusByDay
                    );

                    row.Add(Csv(estado));
                    row.Add(Csv(invalidPlus));
                    row.Add(Csv(invalidPlusByDay));

                    sb.AppendLine(string.Join(",", row));
                }

                try
                {
                    File.WriteAllText(filePath, sb.ToString(), new UTF8Encoding(true)); // BOM para Excel
                    result = true;
                }
                catch (Exception ex)
                {
                    UiMessageService.ShowError("Error al guardar archivo csv: " + Environment.NewLine
                        + Environment.NewLine + " " + ex.Message);
                    result = false;
                }
            }
            catch (Exception ex)
            {
                UiMessageService.ShowError("Error al generar archivo csv: " + Environment.NewLine
                    + Environment.NewLine + " " + ex.Message);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// True only when each of the seven days has a list with at least one entry; an entry with
        /// a blank code still counts, since entries are counted, not codes.
        /// </summary>
        private static bool IsCompleteWeek(Dictionary<string, List<AssistDietMenuDetailDietPlus>> plusByDay)
        {
            // Debe existir y no estar vacía la lista de Plus para cada día
            foreach (var day in ExportDays)
            {
                if (!plusByDay.TryGetValue(day, out var items) || items == null || items.Count == 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false with an empty map when the catalog is empty, so no code is reported.
        /// Otherwise maps each day holding codes absent from the catalog to those codes, trimmed,
        /// blanks dropped and case-insensitive duplicates listed once.
        /// </summary>
        private bool TryGetInvalidPlusByDay(
         Dictionary<string, List<AssistDietMenuDetailDietPlus>> plusByDay,
         out Dictionary<string, List<string>> invalidByDay)
        {
            invalidByDay = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            if (_validPlus == null || _validPlus.Count == 0)
                return false; // si no cargó catálogo, no se valida

            foreach (var day in ExportDays) // ExportDays NO debe repetirse
            {
                if (!plusByDay.TryGetValue(day, out var items) || items == null || items.Count == 0)
                    continue;

                var plusNorm = items
                    .Select(x => (x?.Plu ?? "").Trim())
                    .Where(plu => plu.Length > 0)
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();

                var invalid = plusNorm.Where(plu => !_validPlus.Contains(plu)).ToList();
                if (invalid.Count > 0)
                    invalidByDay[day] = invalid;
            }

            return invalidByDay.Count > 0;
        }
        /// <summary>
        /// Merges every day's invalid codes, listing codes repeated across days once ignoring case,
        /// joined by semicolons: mon X1 and fri X1, X9 give "X1;X9".
        /// </summary>
        private static string FlattenInvalidPlus(Dictionary<string, List<string>> invalidByDay)
        {
            var global = invalidByDay.SelectMany(kv => kv.Value)
                                     .Distinct(StringComparer.OrdinalIgnoreCase)
                                     .ToList();

            return global.Count == 0 ? "" : string.Join(";", global);
        }
        /// <summary>
        /// One part per day in Monday-first order, codes joined by | and parts by ;, as in
        /// "mon:X1|X2;fri:X9".
        /// </summary>
        private static string FlattenInvalidPlusByDay(Dictionary<string, List<string>> invalidByDay)
        {
            // orden lunes..domingo
            var parts = invalidByDay
                .OrderBy(k => Array.IndexOf(ExportDays, k.Key.ToLowerInvariant()))
                .Select(kv => $"{kv.Key}:{string.Join("|", kv.Value)}")
                .ToList();

            return parts.Count == 0 ? "" : string.Join(";", parts);
        }
        /// <summary>
        /// Status combines completeness and catalog validity: OK, INCOMPLETA, INVALIDA, or
        /// INCOMPLETA+INVALIDA when both fail; with an empty catalog only OK or INCOMPLETA can
        /// result, and both invalid-code outputs stay empty unless some code is invalid.
        /// </summary>
        private string GetEstadoCsv(
            Dictionary<string, List<AssistDietMenuDetailDietPlus>> plusByDay,
            out string invalidPlus,
            out string invalidPlusByDay)
        {
            bool weekComplete = IsCompleteWeek(plusByDay);

            bool hasInvalidCatalog = TryGetInvalidPlusByDay(plusByDay, out var invalidByDay);

            invalidPlus = hasInvalidCatalog ? FlattenInvalidPlus(invalidByDay) : "";
            invalidPlusByDay = hasInvalidCatalog ? FlattenInvalidPlusByDay(invalidByDay) : "";

            if (weekComplete && !hasInvalidCatalog) return "OK";
            if (!weekComplete && !hasInvalidCatalog) return "INCOMPLETA";
            if (weekComplete && hasInvalidCatalog) return "INVALIDA";

            // si falta y también es inválida
            return "INCOMPLETA+INVALIDA";
        }

        /// <summary>
        /// Plain-text variant joined with "\n": a header line, then up to 25 entry lines with a
        /// check or cross, the name when known, the quantity and a Mod note; entries past 25 are
        /// dropped without a note.
        /// </summary>
        private string BuildTooltipText(DietMenuRow row, string colName)
        {
            var rowKey = BuildRowKey(row.Menu, row.Dieta, row.Comida);

            if (!_rowPlusLookup.TryGetValue(rowKey, out var lookup)) return "";

            var dayKey = colName.ToLowerInvariant();
            if (!lookup.TryGetValue(dayKey, out var items) || items.Count == 0)
                return "Falta capturar PLUs para este día.";

            var lines = items
                .Where(x => x != null)
                .Select(x =>
                {
                    var plu = (x.Plu ?? "").Trim();
                    var name = (x.PluName ?? "").Trim();
                    var qty = x.Quantity;
                    var mod = x.IsMod.ToString();

                    var display = string.IsNullOrWhiteSpace(name) ? plu : $"{plu} - {name}";
                    var qtyStr = $"Qty: {qty}";
                    var modStr = x.IsMod ? " | Mod: Sí" : "";

                    var exists = _validPlus.Contains(plu);
                    var mark = exists ? "✅" : "❌";
                    var note = exists ? "" : " (NO EXISTE EN CATÁLOGO)";

                    return $"{mark} {display}{note} | {qtyStr}{modStr}";
                })
                .Take(25)
                .ToList();

            return $"{row.Menu} / {row.Dieta} / {row.Comida} — {colName}\n" +
                   string.Join("\n", lines);
        }
    }
}
