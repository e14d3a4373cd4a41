/*
 * Windows Forms screen for maintaining diet menus: it loads the PLU, diet, meal, diet-menu and
 * diet-menu-detail catalogs into tables, lists and binding sources held on the shared globals
 * service, then binds them to the grids and combo boxes. LoadCatalogs is the single load path,
 * called from the Load handler and from the reload button; for each catalog it either reuses the
 * cached global data or calls a Fetch method that replaces it and rebinds. The PLU grid is
 * narrowed by a DataView filter string rebuilt from three filter text boxes plus an optional fixed
 * exclusion clause. The diet and meal combos and the menu-details grid drive each other's
 * selection, and boolean flags such as _isLoading, _isUpdatingFromGrid and _isUpdatingFromCombo
 * stop one handler's changes from re-triggering another.
 */
using System.Data;
using BelteLor.Classes;

namespace BelteLor
{
    public partial class FrmDiets_v1 : Form
    {
        private readonly VarGlobalsService _varGlobals;
        private readonly SubsFunctions _subsFunctions;
        private readonly HttpRequestsClient _httpRequestsClient;
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Escaped filter texts and resolved column names cached by PluQryStrData; every call
        /// overwrites them from the text boxes and the current PLU table, so they only hold values
        /// from the last filter build.
        /// </summary>
        string _pluRootText = string.Empty;
        string _pluNameText = string.Empty;
        string _pluModText = string.Empty;
        string _pluRootColumn = string.Empty;
        string _pluNameColumn = string.Empty;

        string _pluModColumn = string.Empty;

        /// <summary>
        /// Per-label original colour and font, keyed by string; the constructor fills them through
        /// StoreOriginalLabelProperties right after the controls exist.
        /// </summary>
        Dictionary<string, Color> _originalLabelColors = new Dictionary<string, Color>();
        Dictionary<string, Font> _originalLabelFont = new Dictionary<string, Font>();
        int _dow = 2;            // 1=Domingo ... 7=Sábado

        /// <summary>
        /// Starts true so selection events raised while the form first loads can be told apart; the
        /// Load handler sets it false only after clearing the diet-menu grid selection.
        /// </summary>
        AssistDietMenuDetail _selectedDietMenu = new();
        bool _preventFirstSelection = true;

        /// <summary>
        /// Set while LoadCatalogs runs and while SeleccionarRenglonEnGrid searches the grid;
        /// SeleccionarRenglonEnGrid returns at once when it is already set, which blocks re-entry
        /// from selection events it triggers itself.
        /// </summary>
        bool _isLoading;
        /// <summary>
        /// While true, both combo SelectedIndexChanged handlers return without touching the details
        /// grid.
        /// </summary>
        bool _isLoadingDetails;
        /// <summary>
        /// Set when SeleccionarRenglonEnGrid finds a matching row; the index is two rows above the
        /// match, clamped at zero, e.g. a match at row 7 gives 5 and a match at row 1 gives 0.
        /// </summary>
        bool _forzarScrollManual = false;
        int _indexScrollManual = -1;
        /// <summary>
        /// Extra DataView clause appended to the PLU filter: drops ids starting with 9, 88 or 89
        /// and keeps five-character ids. The cached-catalog branch of LoadCatalogs always clears
        /// it, and FetchPlus clears it when the fetched table has rows, so after a load the grid
        /// shows the whole catalog.
        /// </summary>
        string _pluFilter = "id NOT LIKE '9%' AND id NOT LIKE '88%' AND id NOT LIKE '89%' AND LEN(id) = 5";

        string _selectedDietMenuName = string.Empty;

        private string _selectedDay = "mon";      // "mon","tue","wed","thu","fri","sat","sun"
        /// <summary>
        /// Guard flags checked by both combo handlers, so a combo change made while syncing from
        /// the grid, or from the other combo, does not start another grid search.
        /// </summary>
        private bool _isUpdatingFromGrid = false;

        private bool _isUpdatingFromCombo = false;

        private readonly Random _random = new();
         private int _editingDayPlusRowIndex = -1;
        /// <summary>
        /// Appended to "dietisenabled = 1 AND " in both diet load paths; CONVERT makes the LIKE
        /// comparison work on the column's string form, and without wildcards the pattern matches
        /// only that exact name.
        /// </summary>
        private const string DietsExcludeFilter =
    "CONVERT(dietname, 'System.String') NOT LIKE 'AYUNO'";
        private HashSet<(int DietId, int MealId)> _pairsInCurrentMenu = new();
        private HashSet<int> _dietIdsWithAnyCombination = new();

        private int _labelClickCount = 0;


        private bool _dayPlusEventsRegistered;

        private bool _isSyncingDayGrid;
        private AssistDietMenuDetailDiet? _currentDetail;

        private Font? _dayPlusFontRegular;
        private Font? _dayPlusFontMismatch;

        private bool _ignoreDayPlusSelectionChanged;
        private bool _ctrlMouseDownRowWasSelected;
        private readonly Dictionary<Button, (Font Normal, Font Bold)> _dayBtnFonts = new();
        private int _ctrlMouseDownRowIndex = -1;

        private System.ComponentModel.IContainer components;
        private GroupBox groupBox2;
        private DataGridView dgvDietMenus;
        private ComboBox cboMealId;
        private Button btnSaveDietMenu;
        private Button btnNewDietMenu;
        private Button btnDelDietMenu;
        private Label lblMealId;
        private Label lblDietId;
        private ComboBox cboDietId;
        private Label label10;
        private TextBox txbDietMenuName;
        private Label lblCountDietMenus;
        private Label label11;
        private TextBox txbDietMenuDesc;
        private DataGridView dgvDietMenuDetails;
        private Label lblDietMenuId;
        private CheckBox chkDietMenuIsEnabled;
        private Button btnDelDietDetail;
        private Button btnSaveDietDetail;
        private Button btnNewDietDetail;
        private Button btnCleanAll;
        private CheckBox chkSendPlu;
        private ErrorProvider errorProvider;
        private Button btnDupDietMenu;
        private Label lblCountDietMenusDetails;
        private Label lblDietMenuDetailIds;
        private ToolTip toolTip1;
        private Button BtnCatReload;
        private Button BtnCat;
        private Button btnShowDietMenu;
        private Button btnRandomPlus;
        private System.ComponentModel.BackgroundWorker bgwRandomPlus;
        private CheckBox chkForceRandom;
        private Button btnPluRemove;
        private Button btnPluDown;
        private Button btnPluUp;
        private Button btnSunday;
        private Button btnSaturday;
        private Button btnFriday;
        private Button btnThursday;
        private Button btnWednesday;
        private Button btnTuesday;
        private Button btnMonday;
        private DataGridView dgvDayPlus;
        private GroupBox groupBox4;
        private Label lblCountDayPlus;
        private Label lblSelectedDay;
        private GroupBox groupBox3;
        private Label lblCountPlus;
        private TextBox txbPluFilterName;
        private TextBox txbPluFilterRoot;
        private DataGridView dgvPlus;
        private TextBox txbDayPluName;
        private TextBox txbDayPluQty;
        private TextBox txbDayPlu;
        private Button btnAddDayPlu;
        private Button btnConsolidateDay;
        private TextBox txbPluFilterMod;
        private CheckBox chkSave7Plu;
        private CheckBox chkContinue;
        private ComboBox cboPluFilterMod;
        private Button btnSaveDietDetail_2;
        private Button btnPluRemove_2;
        private TextBox txbRandomPlus;

        /// <summary>
        /// InitializeComponent must run first because the two following calls are given the form
        /// and its controls; both run before the injected services are assigned, so they cannot
        /// rely on _varGlobals or _subsFunctions.
        /// </summary>
        public FrmDiets_v1(VarGlobalsService varGlobals, HttpRequestsClient httpRequestsClient, SubsFunctions subsFunctions, IServiceProvider serviceProvider)
        {
            InitializeComponent();
            StoreOriginalLabelProperties(this);
            AssignClickEvent(this);
            _varGlobals = varGlobals;

            _httpRequestsClient = httpRequestsClient;
            _subsFunctions = subsFunctions;
            _serviceProvider = serviceProvider;

            RegisterDayPlusEvents();
        }
        /// <summary>
        /// async void event handler: the awaited LoadCatalogs completes before the clears below
        /// run, and any exception escaping the body is caught and ignored.
        /// </summary>
        private async void FrmDiets_Load(object sender, EventArgs e)
        {
            try
            {
                EnableDietComboOwnerDraw();
                EnableMealComboOwnerDraw();

                // Dev-only controls are first hidden, then shown only when GlobalDevMode is true.
                btnCleanAll.Visible = false;
                btnRandomPlus.Visible = false;
                chkForceRandom.Visible = false;
                txbRandomPlus.Visible = false;

                btnCleanAll.Visible = _varGlobals.GlobalDevMode;
                btnRandomPlus.Visible = _varGlobals.GlobalDevMode;
                chkForceRandom.Visible = _varGlobals.GlobalDevMode;
                txbRandomPlus.Visible = _varGlobals.GlobalDevMode;

                // Restores the root filter text saved globally by txbPluFilterRoot_TextChanged;
                // the assignment fires that handler, which filters the PLU grid.
                txbPluFilterRoot.Text = _varGlobals.GlobalFilterRoot;
                // Default mode choice; the cached-catalog branch of LoadCatalogs overrides it from
                // GlobalUseMods.
                cboPluFilterMod.SelectedIndex = 0;

                await LoadCatalogs();

                ClearDietMenu();
                ClearDietDetail(false);


                chkSendPlu.Checked = true;

                chkSave7Plu.Visible = false;
                chkContinue.Checked = false;
                chkSave7Plu.Checked = false;

                // Selection is cleared while _preventFirstSelection is still true, then the flag
                // is dropped so later user selections are handled normally.
                dgvDietMenus.ClearSelection();
                _preventFirstSelection = false;

                // Bloquear el panel de días hasta que se seleccione/cree/duplique un menú.
                groupBox4.Enabled = false;

                // Iniciar en Lunes
                ApplyDay("mon");
                UpdateDayPlusCount();

            }
            catch { }
        }

        /// <summary>
        /// Loads the five catalogs in order; each is fetched when its cached data is empty or fetch
        /// is true, otherwise the cached data is rebound. A fetch that leaves GlobalIsWebApiHealthy
        /// false throws to skip the remaining catalogs; the catch only logs, and the finally closes
        /// the loading window and shows the API error. The clean-up after the finally runs whether
        /// loading succeeded or failed.
        /// </summary>
        async Task LoadCatalogs(bool fetch = false)
        {
            // BLOQUEAR UI
            groupBox2.Enabled = false;
            groupBox3.Enabled = false;
            _isLoading = true;

            // Mostrar FrmMsg en modo loading
            FrmMsg loadingForm = new(false, "Cargando datos, por favor espere...", FrmMsgType.Info, false);

            loadingForm.StartPosition = FormStartPosition.CenterScreen;
            loadingForm.TopMost = true;
            loadingForm.Show();

            // The grids stay bound to their BindingSources, which get the fetched tables: a grid
            // unbound and then painted throws under Mono.
            cboDietId.DataSource = null;
            cboMealId.DataSource = null;

            try
            {
                // Reset at the start so only a failure during this run is reported and stops the
                // load.
                _varGlobals.GlobalIsWebApiHealthy = true;

                loadingForm.ActualizarMensaje("Cargando Catalogo Plus...");
                if (_varGlobals.DtCatPlus.Rows.Count == 0 || fetch)
                {
                    await FetchPlus();
                    if (!_varGlobals.GlobalIsWebApiHealthy)
                    {
                        throw new InvalidOperationException("API PDV no disponible");
                    }
                }
                else
                {
                    // Cached branch: the exclusion clause is dropped so the whole cached catalog
                    // is shown, then the root filter is reapplied if the box has text.
                    _pluFilter = string.Empty;
                    _varGlobals.BsCatPlus.Filter = _pluFilter;
                    _subsFunctions.DgvFormat(dgvPlus, true);
                    dgvPlus.DataSource = _varGlobals.BsCatPlus;
                    _subsFunctions.DgvFormat(dgvPlus, true);

                    // Mode combo follows GlobalUseMods: index 0 when it is true, index 1
                    // otherwise.
                    if (_varGlobals.GlobalUseMods)
                    {
                        cboPluFilterMod.SelectedIndex = 0; // Mayoreo 
                    }
                    else
                    {
                        cboPluFilterMod.SelectedIndex = 1; // Menudeo
                    }

                    if (!string.IsNullOrWhiteSpace(txbPluFilterRoot.Text))
                    {
                        PluQryData(0);
                    }

                    lblCountPlus.Text = dgvPlus.RowCount.ToString("N0");
                }

                loadingForm.ActualizarMensaje("Cargando Catalogo Dietas...");
                if (_varGlobals.DtCatDiets.Rows.Count == 0 || fetch)
                {
                    await FetchDiets();
                    if (!_varGlobals.GlobalIsWebApiHealthy)
                    {
                        throw new InvalidOperationException("API PDV no disponible");
                    }
                }
                else
                {
                    // Filter and sort are reapplied only when the cached diet table has rows; the
                    // combo is rebound either way.
                    if (_varGlobals.DtCatDiets.Rows.Count > 0)
                    {
                        _varGlobals.BsCatDiets.Filter = "dietisenabled = 1 AND " + DietsExcludeFilter;
                        _varGlobals.BsCatDiets.Sort = $"DietName ASC";
                    }
                    PopulateComboBox(cboDietId, "DietName", "DietId", _varGlobals.BsCatDiets);
                }

                loadingForm.ActualizarMensaje("Cargando Catalogo Comidas...");
                if (_varGlobals.DtCatMeals.Rows.Count == 0 || fetch)
                {
                    await FetchMeals();
                    if (!_varGlobals.GlobalIsWebApiHealthy)
                    {
                        throw new InvalidOperationException("API PDV no disponible");
                    }
                }
                else
                {
                    if (_varGlobals.DtCatMeals.Rows.Count > 0)
                    {
                        _varGlobals.BsCatMeals.Filter = $"mealisenabled = 1";
                        _varGlobals.BsCatMeals.Sort = $"MealName ASC";
                    }
                    PopulateComboBox(cboMealId, "MealName", "MealId", _varGlobals.BsCatMeals);
                }

                loadingForm.ActualizarMensaje("Cargando Catalogo Menu de Dietas...");
                if (_varGlobals.DtCatDietMenus.Rows.Count == 0 || fetch)
                {
                    await FetchDietMenus();
                    if (!_varGlobals.GlobalIsWebApiHealthy)
                    {
                        throw new InvalidOperationException("API PDV no disponible");
                    }
                }
                else
                {
                    _subsFunctions.DgvFormat(dgvDietMenus, true);
                    dgvDietMenus.DataSource = _varGlobals.BsCatDietMenus;
                    _subsFunctions.DgvFormat(dgvDietMenus, true);
                    lblCountDietMenus.Text = dgvDietMenus.RowCount.ToString("N0");
                }

                loadingForm.ActualizarMensaje("Cargando Catalogo Detalles Menu de Dietas...");
                // Details count as missing when the list is null or empty; there is no rebind
                // branch, so a cached list is left as it is.
                if ((_varGlobals.LstDietMenusDetails == null || _varGlobals.LstDietMenusDetails.Count == 0) || fetch)
                {
                    await FetchDietMenuDetails();
                    if (!_varGlobals.GlobalIsWebApiHealthy)
                    {
                        throw new InvalidOperationException("API PDV no disponible");
                    }
                }

                loadingForm.ActualizarMensaje("Finalizando...");
                // Keeps the final message on screen for 300 ms before the window closes.
                await Task.Delay(300);
            }
            catch (Exception xc)
            {
                Serilog.Log.Error(xc, "Error al cargar datos - {ex}", xc.Message);
            }
            finally
            {
                // CERRAR LOADING
                if (loadingForm.InvokeRequired)
                {
                    loadingForm.Invoke(new Action(() => loadingForm.Close()));
                }
                else
                {
                    loadingForm.Close();
                }

                // Checked after the loading window is closed so the error box is not hidden behind
                // it; a null error message is shown as "Error desconocido".
                if (!_varGlobals.GlobalIsWebApiHealthy)
                {
                    string strErrorMessage = _varGlobals.GlobalHttpErrorMessage ?? "Error desconocido";
                    MessageBox.Show($"Error al cargar datos - API PDV no disponible ( {_varGlobals.GlobalHttpErrorCode} ): {strErrorMessage}"
                                    , "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            // Runs after both success and failure, leaving every grid without a selection, both
            // edit areas cleared and the two group boxes usable again.
            dgvPlus.ClearSelection();
            dgvDietMenuDetails.ClearSelection();
            dgvDietMenus.ClearSelection();
            ClearDietMenu();
            ClearDietDetail(false);
            _isLoading = false;
            // DESBLOQUEAR UI
            groupBox2.Enabled = true;
            groupBox3.Enabled = true;

        }

        /// <summary>
        /// Does nothing, not even clearing the cache, when there is no settings file. The table is
        /// replaced with an empty one before the fetch, so if the fetch throws the cache stays
        /// empty and the next LoadCatalogs fetches again.
        /// </summary>
        async Task FetchPlus()
        {
            if (!_varGlobals.GlobalSettingsFile) // NO Settings.yaml
            {
                return; // No hay archivo de configuración, se detiene la búsqueda
            }
            _varGlobals.DtCatPlus = new DataTable();

            try
            {
                _varGlobals.DtCatPlus = await _subsFunctions.FetchPlusCatalogAsync();

                // PluQryStrData reads PLU columns by position 0, 1 and 15, which in this list are
                // Id, Nombre_Largo and Mod.
                _subsFunctions.EnsureColumns(_varGlobals.DtCatPlus, _varGlobals.BsCatPlus, new[]
                {
                            ("Id", typeof(string)),
                            ("Nombre_Largo", typeof(string)),
                            ("Nombre_Corto", typeof(string)),
                            ("Precio1", typeof(decimal)),
                            ("Precio2", typeof(decimal)),
                            ("Precio3", typeof(decimal)),
                            ("Precio4", typeof(decimal)),
                            ("Precio5", typeof(decimal)),
                            ("Precio6", typeof(decimal)),
                            ("Precio7", typeof(decimal)),
                            ("Precio8", typeof(decimal)),
                            ("Precio9", typeof(decimal)),
                            ("Tabla_Iva", typeof(string)),
                            ("Tabla_Sig", typeof(string)),
                            ("Vec", typeof(string)),
                            ("Mod", typeof(string)),
                            ("Can", typeof(string)),
                            ("Txt", typeof(string)),
                            ("Category", typeof(bool))
                        });

                // Exclusion clause cleared and sort set only when rows arrived; the grid is
                // rebound and the count label updated even for an empty table.
                if (_varGlobals.DtCatPlus.Rows.Count > 0)
                {
                    _pluFilter = string.Empty;
                    _varGlobals.BsCatPlus.Filter = _pluFilter;
                    _varGlobals.BsCatPlus.Sort = $"Id ASC";
                }

                _subsFunctions.DgvFormat(dgvPlus, true);
                dgvPlus.DataSource = _varGlobals.BsCatPlus;
                _subsFunctions.DgvFormat(dgvPlus, true);

                if (!string.IsNullOrWhiteSpace(txbPluFilterRoot.Text))
                {
                    PluQryData(0);
                }

                lblCountPlus.Text = dgvPlus.RowCount.ToString("N0");
            }
            catch (Exception xc)
            {
                Serilog.Log.Warning("Error al leer Catalogo Plus - {ex}", xc.Message);
            }
        }

        /// <summary>
        /// Same pattern as FetchPlus: no settings file means no change; otherwise the table is
        /// emptied, fetched, given its expected columns, bound to the diet binding source, filtered
        /// to enabled diets other than AYUNO, sorted by name and bound to the diet combo.
        /// </summary>
        async Task FetchDiets()
        {
            if (!_varGlobals.GlobalSettingsFile) // NO Settings.yaml
            {
                return; // No hay archivo de configuración, se detiene la búsqueda
            }
            _varGlobals.DtCatDiets = new DataTable();

            try
            {
                _varGlobals.DtCatDiets = await _subsFunctions.FetchDietsCatalogAsync();

                _subsFunctions.EnsureColumns(_varGlobals.DtCatDiets, _varGlobals.BsCatDiets, new[]
                {
                            ("DietId", typeof(int)),
                            ("DietName", typeof(string)),
                            ("DietDescription", typeof(string)),
                            ("DietIsEnabled", typeof(int))
                        });


                // The combo is bound whatever the row count, so an empty fetch leaves it with no
                // items.
                _varGlobals.BsCatDiets.DataSource = _varGlobals.DtCatDiets;

                if (_varGlobals.DtCatDiets.Rows.Count > 0)
                {
                    // Excluir AYUNO (dietname=AYUNO)
                    _varGlobals.BsCatDiets.Filter = "dietisenabled = 1 AND " + DietsExcludeFilter;
                    _varGlobals.BsCatDiets.Sort = $"DietName ASC";
                }

                PopulateComboBox(cboDietId, "DietName", "DietId", _varGlobals.BsCatDiets);
            }
            catch (Exception xc)
            {
                Serilog.Log.Warning("Error al leer Catalogo Dietas - {ex}", xc.Message);
            }
        }

        /// <summary>
        /// Meal counterpart of FetchDiets: the filter keeps only enabled meals, the sort is by name
        /// and the result is bound to the meal combo.
        /// </summary>
        async Task FetchMeals()
        {
            if (!_varGlobals.GlobalSettingsFile) // NO Settings.yaml
            {
                return; // No hay archivo de configuración, se detiene la búsqueda
            }

            _varGlobals.DtCatMeals = new DataTable();

            try
            {
                _varGlobals.DtCatMeals = await _subsFunctions.FetchMealsCatalogAsync();

                _subsFunctions.EnsureColumns(_varGlobals.DtCatMeals, _varGlobals.BsCatMeals, new[]
                {
                            ("MealId", typeof(int)),
                            ("MealName", typeof(string)),
                            ("MealDescription", typeof(string)),
                            ("MealUseTimeInterval", typeof(int)),
                            ("MealStartTime", typeof(string)),
                            ("MealEndTime", typeof(string)),
                            ("MealIsEnabled", typeof(int))
                        });

                _varGlobals.BsCatMeals.DataSource = _varGlobals.DtCatMeals;
                if (_varGlobals.DtCatMeals.Rows.Count > 0)
                {
                    _varGlobals.BsCatMeals.Filter = $"mealisenabled = 1";
                    _varGlobals.BsCatMeals.Sort = $"MealName ASC";
                }

                PopulateComboBox(cboMealId, "MealName", "MealId", _varGlobals.BsCatMeals);
            }
            catch (Exception xc)
            {
                Serilog.Log.Warning("Error al leer Catalogo Comidas - {ex}", xc.Message);
            }
        }

        /// <summary>
        /// Diet menus are sorted by name but not filtered, so disabled menus still appear in the
        /// grid; the count label comes from the grid's row count after binding.
        /// </summary>
        async Task FetchDietMenus()
        {
            if (!_varGlobals.GlobalSettingsFile) // NO Settings.yaml
            {
                return; // No hay archivo de configuración, se detiene la búsqueda
            }

            _varGlobals.DtCatDietMenus = new DataTable();

            try
            {
                _varGlobals.DtCatDietMenus = await _subsFunctions.FetchDietMenusAsync();

                _subsFunctions.EnsureColumns(_varGlobals.DtCatDietMenus, _varGlobals.BsCatDietMenus, new[]
                {
                            ("DietMenuId", typeof(int)),
                            ("DietMenuName", typeof(string)),
                            ("DietMenuDescription", typeof(string)),
                            ("DietMenuIsEnabled", typeof(int))
                        });

                _varGlobals.BsCatDietMenus.DataSource = _varGlobals.DtCatDietMenus;

                if (_varGlobals.DtCatDietMenus.Rows.Count > 0)
                {
                    _varGlobals.BsCatDietMenus.Sort = $"DietMenuName ASC";
                }

                _subsFunctions.DgvFormat(dgvDietMenus, true);
                dgvDietMenus.DataSource = _varGlobals.BsCatDietMenus;
                _subsFunctions.DgvFormat(dgvDietMenus, true);
                lblCountDietMenus.Text = dgvDietMenus.RowCount.ToString("N0");
            }
            catch (Exception xc)
            {
                Serilog.Log.Warning("Error al leer Catalogo Menus de Dietas - {ex}", xc.Message);
            }
        }

        /// <summary>
        /// Details are held in a List of AssistDietMenuDetail rather than a DataTable; an empty
        /// list is set first, so a failed fetch leaves an empty cache.
        /// </summary>
        async Task FetchDietMenuDetails()
        {
            if (!_varGlobals.GlobalSettingsFile) // NO Settings.yaml
            {
                return; // No hay archivo de configuración, se detiene la búsqueda
            }

            _varGlobals.LstDietMenusDetails = new List<AssistDietMenuDetail>();

            try
            {
                _varGlobals.LstDietMenusDetails = await _subsFunctions.FetchDietMenuDetailsAsync();

                _varGlobals.BsDietMenusDetails.DataSource = _varGlobals.LstDietMenusDetails;

                // The fetch may return null, so Sort is set only when there are rows, and only where
                // the source can sort (a List<T> can't).
                if (_varGlobals.LstDietMenusDetails != null && _varGlobals.LstDietMenusDetails.Count > 0
                    && _varGlobals.BsDietMenusDetails.SupportsSorting)
                {
                    _varGlobals.BsDietMenusDetails.Sort = $"DietMenuId ASC";
                }
            }
            catch (Exception xc)
            {
                Serilog.Log.Warning("Error al leer Catalogo Detalles de Menus de Dietas - {ex}", xc.Message);
            }
        }



        /// <summary>
        /// Returns without changing the filter while the PLU catalog is empty. Otherwise it
        /// rebuilds the filter from the three text boxes, clears the grid selection before applying
        /// it and shows the filtered row count; any exception is caught and ignored.
        /// </summary>
        public void PluQryData(int col)
        {
            if (_varGlobals.DtCatPlus.Rows.Count == 0)
            {
                return; // No hay datos en el DataTable
            }
            try
            {
                string pluFilter = PluQryStrData();

                dgvPlus.ClearSelection();
                _varGlobals.BsCatPlus.Filter = pluFilter;
                _varGlobals.BsCatPlus.Sort = $"Id ASC";
                lblCountPlus.Text = dgvPlus.RowCount.ToString("N0");

            }
            catch { }
        }

        /// <summary>
        /// Builds a DataView filter of three prefix matches, one per text box, each placed inside
        /// quotes after EscapeFilterValue. With root 12, empty name, mod 1 and columns Id,
        /// Nombre_Largo and Mod it gives CONVERT([Id], 'System.String') LIKE '12%' AND
        /// [Nombre_Largo] LIKE '%' AND [Mod] LIKE '1%', followed by AND and _pluFilter when that
        /// clause is set.
        /// </summary>
        public string PluQryStrData()
        {
            _pluRootText = EscapeFilterValue(txbPluFilterRoot.Text);
            _pluNameText = EscapeFilterValue(txbPluFilterName.Text);
            _pluModText = EscapeFilterValue(txbPluFilterMod.Text);

            // Column names are taken by position; a table with too few columns yields an empty
            // name instead of an exception here.
            try { _pluRootColumn = _varGlobals.DtCatPlus.Columns[0].ColumnName; } catch { _pluRootColumn = string.Empty; }
            try { _pluNameColumn = _varGlobals.DtCatPlus.Columns[1].ColumnName; } catch { _pluNameColumn = string.Empty; }
            try { _pluModColumn = _varGlobals.DtCatPlus.Columns[15].ColumnName; } catch { _pluModColumn = string.Empty; }

            string strPluFilter = string.Empty;
            if (!string.IsNullOrWhiteSpace(_pluFilter))
            {
                strPluFilter = $" AND {_pluFilter}";
            }

            // The root column is converted to string so the prefix LIKE works whatever its stored
            // type.
            return $"CONVERT([{_pluRootColumn}], 'System.String') LIKE '{_pluRootText}%' AND " +
                   $"[{_pluNameColumn}] LIKE '{_pluNameText}%' AND " +
                   $"[{_pluModColumn}] LIKE '{_pluModText}%' " + strPluFilter;
        }

        /// <summary>
        /// Replaces the four catalog tables and binding sources with empty ones so every Rows.Count
        /// check in LoadCatalogs fails and each catalog is fetched again; the details list is not
        /// reset here, but fetch=true forces its reload too.
        /// </summary>
        private async void btnCatPlus_Click(object sender, EventArgs e)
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
            catch { }
        }


        /// <summary>
        /// Saves the root text globally so the next Load restores it (see FrmDiets_Load), then
        /// refilters.
        /// </summary>
        private void txbPluFilterRoot_TextChanged(object sender, EventArgs e)
        {
            _varGlobals.GlobalFilterRoot = txbPluFilterRoot.Text;
            PluQryData(0);
        }

        private void txbPluFilterName_TextChanged(object sender, EventArgs e)
        {
            PluQryData(1);
        }

        private void txbPluFilterMod_TextChanged(object sender, EventArgs e)
        {
            PluQryData(15);
        }

        // Solo permite dígitos en los campos de filtro
        private void txbPluFilterRoot_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only digits and Backspace are accepted; every other typed character is discarded
            // before it reaches the box.
            if (!char.IsDigit(e.KeyChar) && e.KeyChar != (char)Keys.Back)
            {
                e.Handled = true;
            }
        }

        private void txbPluFilterMod_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsDigit(e.KeyChar) && e.KeyChar != (char)Keys.Back)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// DisplayMember and ValueMember are set before DataSource so the combo binds with the
        /// right columns from the start.
        /// </summary>
        private void PopulateComboBox(ComboBox comboBox, string displayMember, string valueMember, BindingSource dataSource)
        {
            comboBox.DisplayMember = displayMember; // Propiedad a mostrar en el ComboBox
            comboBox.ValueMember = valueMember; // Propiedad que será el valor seleccionado
            comboBox.DataSource = dataSource;
        }

        /// <summary>
        /// Skipped while details load or while either side is syncing; otherwise the current diet
        /// and meal values go, as strings, to SeleccionarFilaPorCombinacion. SelectedValue is null
        /// when nothing is selected, so either string can be null.
        /// </summary>
        private void cboMealTimeId_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_isLoadingDetails || _isUpdatingFromGrid || _isUpdatingFromCombo)
            {
                return;
            }
            string? dietId = cboDietId.SelectedValue?.ToString();
            string? mealId = cboMealId.SelectedValue?.ToString();

            SeleccionarFilaPorCombinacion(dietId!, mealId!);
        }

        private void cboDietId_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_isLoadingDetails || _isUpdatingFromGrid || _isUpdatingFromCombo)
            {
                return;
            }
            string? dietId = cboDietId.SelectedValue?.ToString();
            string? mealId = cboMealId.SelectedValue?.ToString();

            SeleccionarFilaPorCombinacion(dietId!, mealId!);
        }

        /// <summary>
        /// Finds the first detail row whose DietIdName and MealIdName cells match the combo texts,
        /// trimmed and case-insensitive, and selects it. The match uses display names, not ids, so
        /// two diets or meals with the same name cannot be told apart.
        /// </summary>
        private void SeleccionarRenglonEnGrid()
        {
            // Protección extra: si el combo aún no tiene valor seleccionado, NO ejecutar nada
            if (cboDietId.SelectedValue == null || cboMealId.SelectedValue == null) return;
            if (cboDietId.SelectedIndex < 0 || cboMealId.SelectedIndex < 0) return;

            // Also returns while LoadCatalogs is running, since that method sets the same flag.
            if (_isLoading) return;
            _isLoading = true;
            try
            {
                if (!CombosSeleccionadosValidos())
                {
                    return;
                }

                // 1. Leer valores seleccionados actuales de ComboBoxes
                string strDietName = cboDietId.Text.Trim();       // ← texto del combo
                string strMealName = cboMealId.Text.Trim();

                foreach (DataGridViewRow row in dgvDietMenuDetails.Rows)
                {
                    if (row.IsNewRow) continue;

                    string strDietIdName = row.Cells["DietIdName"]?.Value?.ToString()?.Trim() ?? "";
                    string strMealIdName = row.Cells["MealIdName"]?.Value?.ToString()?.Trim() ?? "";

                    if (string.Equals(strDietIdName, strDietName, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(strMealIdName, strMealName, StringComparison.OrdinalIgnoreCase))
                    {
                        dgvDietMenuDetails.ClearSelection();
                        row.Selected = true;
                        // CurrentCell can only be set to a visible cell, so the first visible cell
                        // of the row is used and the step is skipped when there is none.
                        DataGridViewCell firstVisibleCell = row.Cells.Cast<DataGridViewCell>().FirstOrDefault(c => c.Visible);
                        if (firstVisibleCell != null)
                            dgvDietMenuDetails.CurrentCell = firstVisibleCell;


                        // The scroll itself is not done here; the flag and index are left for
                        // whatever code reads _forzarScrollManual.
                        _forzarScrollManual = true;
                        _indexScrollManual = Math.Max(0, row.Index - 2);

                        // On a match the flag is reset here and the method returns before the
                        // selection-clearing code below.
                        _isLoading = false;
                        return;
                    }
                }
            }
            catch (Exception xc)
            {
                // A missing DietIdName or MealIdName column makes the cell lookup throw; the
                // message is shown unless the app started minimized.
                if (!_varGlobals.GlobalStartMinimized)
                {
                    MessageBox.Show(xc.Message);
                }
            }
            // Reached when no row matches or after an exception: the grid is left with nothing
            // selected.
            dgvDietMenuDetails.ClearSelection();
            _isLoading = false;
        }

        /// <summary>
        /// True only when both combos show non-blank text.
        /// </summary>
        private bool CombosSeleccionadosValidos()
        {
            return !string.IsNullOrWhiteSpace(cboDietId.Text) &&
                   !string.IsNullOrWhiteSpace(cboMealId.Text);
        }

        /// <summary>
        /// Same filter as the PLU filter boxes: digits and Backspace pass, every other character is
        /// suppressed.
        /// </summary>
        private void txbPlu_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsDigit(e.KeyChar) && e.KeyChar != (char)Keys.Back)
            {
                e.Handled = true; // Suprime la entrada del carácter en el TextBox
            }
        }
    }

}
