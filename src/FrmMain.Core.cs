using System.ComponentModel;
using System.Data;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using BelteLor.Classes;

namespace BelteLor;

/// <summary>
/// Núcleo de la ventana principal: servicios, estado, inicio de sesión y primera carga.
/// </summary>
public partial class FrmMain : Form
{
    /// <summary>
    /// Columna de la tabla de órdenes que guarda el PLU resuelto (editable en la rejilla).
    /// </summary>
    private const string PLU_COLUMN_NAME = "plu";
    private const int PLU_TOOLTIP_MAX_WIDTH = 600;

    private readonly VarGlobalsService _varGlobals;
    private readonly SubsFunctions _subsFunctions;
    private readonly HttpRequestsClient _httpRequestsClient;
    private readonly IOrderAuditStore _orderAuditStore;
    private readonly Auth _auth;
    private readonly IServiceProvider _serviceProvider;

    // Estado de la pantalla
    private bool _isLoading;
    private bool _preventFirstSelection = true;
    private bool _disableDtpValues;
    private int _sending;
    private int _readDataCounter;
    private int _countNewDiets;
    private int _countNewMeals;
    private string _activeMeal = string.Empty;
    private FrmDisplay? _frmDisplay;
    private Dictionary<(string, string), List<AssistDietMenuDetailDietPlus>> _plusLookupToday = new(new TupleStringComparer());

    // Copia de la configuración (settings.json)
    private string? _pdvWebApiKey;
    private string? _pdvWebApiUrl;
    private string? _pdvPluRoot;
    private bool _autoAddDietTypes;
    private bool _enableNewDietTypes;
    private bool _autoAddMeals;
    private bool _enableNewMeals;
    private bool _enableRequestContentLog;
    private bool _useMods;
    private bool _useDietClientPerPlu;
    private string? _terminal;
    private string? _server;
    private string? _salesType;
    private string? _orderPrefix;

    // Tooltip de los PLUs del día
    private readonly ToolTip _pluToolTip = new() { OwnerDraw = true };
    private readonly System.Windows.Forms.Timer _pluTooltipTimer = new() { Interval = 400 };
    private readonly Font _pluTtHeaderFont = new("Consolas", 9f, FontStyle.Bold);
    private readonly Font _pluTtBodyFont = new("Consolas", 9f, FontStyle.Regular);
    private int _pluHoverRow = -1;
    private int _pluHoverCol = -1;
    private string? _pluPendingText;
    private string? _pluLastText;
    private string? _pluBeforeEdit;

    /// <summary>
    /// Caché de textos normalizados (mayúsculas, sin acentos) de una carga de órdenes.
    /// </summary>
    private struct NormScope
    {
        public Dictionary<string, string> normCache;
    }

    /// <summary>
    /// Comidas normalizadas con las que se resuelve el slot de una orden sin tipo de alimento.
    /// </summary>
    private struct MealScope
    {
        public string? currentMealByTime;
        public string? activeMealNorm;
        public string? desayunoNorm;
        public string? comidaNorm;
        public string? cenaNorm;
    }

    private NormScope _normScope = new() { normCache = new Dictionary<string, string>(StringComparer.Ordinal) };
    private MealScope _mealScope;

    /// <summary>
    /// Corrida desatendida (/sendorders): sin ventanas ni mensajes que esperen a una persona.
    /// </summary>
    private bool IsSilentMode => _varGlobals.GlobalSendOrders;

    public FrmMain(
        VarGlobalsService varGlobals,
        SubsFunctions subsFunctions,
        HttpRequestsClient httpRequestsClient,
        IOrderAuditStore orderAuditStore,
        Auth auth,
        IServiceProvider serviceProvider)
    {
        _varGlobals = varGlobals;
        _subsFunctions = subsFunctions;
        _httpRequestsClient = httpRequestsClient;
        _orderAuditStore = orderAuditStore;
        _auth = auth;
        _serviceProvider = serviceProvider;

        InitializeComponent();
        _pluTooltipTimer.Tick += PluTooltipTimer_Tick;
    }

    private async void FrmMain_Load(object sender, EventArgs e)
    {
        try
        {
            LoadConfiguration();

            if (_varGlobals.GlobalStartMinimized || IsSilentMode)
                WindowState = FormWindowState.Minimized;

            var tokens = await SignInAsync();
            if (tokens == null)
            {
                if (IsSilentMode) Log.Warning("Envío desatendido sin sesión guardada: inicie el programa con usuario y contraseña.");
                CloseLater();
                return;
            }

            var me = await _httpRequestsClient.GetUserMeDataAsync();
            if (!me.Success || me.Data == null)
            {
                if (!IsSilentMode)
                    MessageBox.Show($"API PDV no disponible ( {_varGlobals.GlobalHttpErrorCode} ): {me.ErrorMessage}", "Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                CloseLater();
                return;
            }

            _varGlobals.GlobalUsername = me.Data.Username ?? tokens.UserName;
            _varGlobals.GlobalUserId = tokens.UserId;

            await InitializeMainFormAsync(me.Data);
            await StartUpAsync(_activeMeal);

            if (IsSilentMode)
            {
                ChkSendAll.Checked = true;
                await SendToWebApiAsync(false);
                CloseLater();
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error al iniciar - {msg}", ex.Message);
            if (IsSilentMode) CloseLater();
        }
    }

    /// <summary>
    /// Cierra la ventana después de FrmMain_Load: Close() dentro de Load deja a Application.Run
    /// con la ventana ya liberada (Mono).
    /// </summary>
    private void CloseLater() => BeginInvoke(new Action(Close));

    /// <summary>
    /// Usa la sesión guardada si sigue vigente; si no, pide usuario y contraseña hasta que la API
    /// los acepte. Null cuando se cancela (o en modo desatendido sin sesión guardada).
    /// </summary>
    private async Task<TokenPair?> SignInAsync()
    {
        var tokens = await _auth.ResumeSessionAsync();
        if (tokens != null || IsSilentMode) return tokens;

        var username = string.Empty;
        while (true)
        {
            using var frmLogin = new FrmLogin(username, string.Empty, _varGlobals);
            if (frmLogin.ShowDialog() != DialogResult.OK) return null;

            username = frmLogin.ReturnUsername;
            tokens = await _auth.LoginAsync(frmLogin.ReturnUsername, frmLogin.ReturnPassword);
            if (tokens != null) return tokens;

            MessageBox.Show("Usuario o contraseña incorrectos.", "Inicio de sesión", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    /// <summary>
    /// PLU de la fila antes de editarlo: CellEndEdit descarta la lista del día solo si cambió.
    /// </summary>
    private void dgvOrdersSolvelin_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        => _pluBeforeEdit = dgvOrdersSolvelin.Rows[e.RowIndex].Cells[e.ColumnIndex].Value?.ToString()?.Trim();

    private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
    {
        _pluTooltipTimer.Stop();
        _frmDisplay?.Close();
    }

    /// <summary>
    /// No se cambia de pestaña mientras se cargan los catálogos.
    /// </summary>
    private void tabControl1_Selecting(object sender, TabControlCancelEventArgs e)
    {
        if (_isLoading) e.Cancel = true;
    }

    private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
    {
        _pluTooltipTimer.Stop();
        _pluToolTip.Hide(dgvOrdersSolvelin);
    }

    private void BtnCat_Click(object? sender, EventArgs e)
    {
        try
        {
            FrmCatalogs frmCat = _serviceProvider.GetRequiredService<FrmCatalogs>();
            frmCat.Show();
        }
        catch { return; }
    }

    private async void BtnCatReload_Click(object? sender, EventArgs e)
    {
        try
        {
            // Each catalog fetch of LoadInitialDataAsync replaces its table and BindingSource.
            await LoadCatalogs(true);
        }
        catch { return; }
    }

    /// <summary>
    /// Recarga todos los catálogos (sin órdenes). Con withLoadDelay deja antes que la ventana
    /// termine de pintarse.
    /// </summary>
    private async Task LoadCatalogs(bool withLoadDelay)
    {
        if (withLoadDelay) await Task.Delay(250);
        await LoadInitialDataAsync(fetchAssistOrders: false);
    }

    /// <summary>
    /// Nombre de dieta normalizado (sin espacios extremos, mayúsculas, sin acentos) para comparar.
    /// </summary>
    private string NormalizeDietName(string name) => NormalizeText(name, ref _normScope);

    /// <summary>
    /// Nombre de comida normalizado, con la misma regla que las dietas.
    /// </summary>
    private string NormalizeMealName(string name) => NormalizeText(name, ref _normScope);

    /// <summary>
    /// Catálogo de PLUs vacío, con las columnas de PluV2.
    /// </summary>
    private static DataTable CreateEmptyCatPlus()
    {
        var dt = new DataTable();
        foreach (var p in typeof(PluV2).GetProperties())
            dt.Columns.Add(p.Name, p.PropertyType);
        return dt;
    }

    /// <summary>
    /// Tabla de órdenes vacía, con las columnas de OrderDto más el PLU y su descripción.
    /// </summary>
    private static DataTable CreateEmptyOrdersSolvelin()
    {
        var dt = new DataTable();
        foreach (var p in typeof(OrderDto).GetProperties())
            dt.Columns.Add(p.Name, p.PropertyType);
        dt.Columns.Add(PLU_COLUMN_NAME, typeof(string));
        dt.Columns.Add("desc", typeof(string));
        return dt;
    }

    /// <summary>
    /// Filas de pacientes que completan las órdenes cargadas. La API ya entrega una fila por
    /// paciente y comida, así que no hay filas que agregar.
    /// </summary>
    private List<DataRow> AutoCompletePatientData() => new();

    /// <summary>
    /// True cuando algún elemento del combo tiene ese valor (según su ValueMember).
    /// </summary>
    private static bool ExistValueInCombo(ComboBox combo, object value)
    {
        foreach (var item in combo.Items)
        {
            var itemValue = string.IsNullOrEmpty(combo.ValueMember)
                ? item
                : TypeDescriptor.GetProperties(item).Find(combo.ValueMember, true)?.GetValue(item);
            if (string.Equals(itemValue?.ToString(), value?.ToString(), StringComparison.Ordinal))
                return true;
        }
        return false;
    }
}
