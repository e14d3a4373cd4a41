/*
 * Holds the shared mutable state in one instance: run identity and version from the executing
 * assembly, log and path settings, command-line flags, the signed-in user, API health, option
 * flags, the orders table, and the in-memory catalog DataTables with their BindingSources. Only
 * the three identity values are get-only, so any holder of the instance can replace a table, list
 * or flag. Tables and binding sources start empty and unlinked, so code that binds a grid must
 * fill a table and set a BindingSource's DataSource itself.
 */
using System.Data;
using System.Reflection;
using Newtonsoft.Json;

namespace BelteLor.Classes
{
    /// <summary>
    /// Estado compartido de la aplicación (singleton): rutas, banderas de arranque, salud de la API,
    /// catálogos en memoria y sus BindingSource.
    /// </summary>
    public class VarGlobalsService
    {
        // Identidad de esta ejecución y de la aplicación
        public string GlobalAppGuid { get; } = Guid.NewGuid().ToString();
        /// <summary>
        /// Read once when the instance is built; an assembly whose name comes back null falls back
        /// to "BelteLor".
        /// </summary>
        public string GlobalFileName { get; } = Assembly.GetExecutingAssembly().GetName().Name ?? "BelteLor";
        public string GlobalLocalVersion { get; } = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "0.0.0.0";

        // Rutas y bitácoras
        public string GlobalRootDocsPath { get; set; } = string.Empty;
        public string GlobalPathLog { get; set; } = string.Empty;
        public int GlobalLogDaysHistory { get; set; } = 21;
        public bool GlobalRequestContentLog { get; set; }
        public bool GlobalSettingsFile { get; set; }

        // Argumentos de línea de comandos
        public string? GlobalStartupMeal { get; set; }
        public bool GlobalSendOrders { get; set; }
        public bool GlobalStartMinimized { get; set; }
        public bool GlobalDevMode { get; set; }

        // Usuario firmado
        public string? GlobalUsername { get; set; }
        public string? GlobalUserId { get; set; }

        // API PDV
        public string? GlobalPdvWebApiUrl { get; set; }
        public bool GlobalIsWebApiHealthy { get; set; }
        /// <summary>
        /// FrmCatalogs builds its error box from this code and GlobalHttpErrorMessage; an unset
        /// code shows as 0.
        /// </summary>
        public int GlobalHttpErrorCode { get; set; }
        public string? GlobalHttpErrorMessage { get; set; }
        /// <summary>
        /// With Newtonsoft, null properties are left out when serializing, and JSON members with no
        /// matching property are skipped when deserializing instead of throwing.
        /// </summary>
        public JsonSerializerSettings GlobalJsonSerializerSettings { get; set; } = new()
        {
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore
        };

        // Opciones de configuración
        public bool GlobalUseMods { get; set; }
        public bool GlobalAutoAddMeals { get; set; }
        public bool GlobalAutoAddDietTypes { get; set; }
        public bool GlobalEnableNewMeals { get; set; }
        public bool GlobalEnableNewDietTypes { get; set; }
        public bool UseDietClientPerPlu { get; set; }
        public string GlobalFilterRoot { get; set; } = string.Empty;

        // Órdenes
        public DataTable DtOrdersSolvelin { get; set; } = new();
        /// <summary>
        /// This BindingSource is not linked to DtOrdersSolvelin here and exposes no rows until its
        /// DataSource is set.
        /// </summary>
        public BindingSource BsOrdersSolvelin { get; set; } = new();
        public string TypeOfMealSelected { get; set; } = "TODOS";
        public bool ProcessingOrders { get; set; }
        public string strPLU { get; set; } = string.Empty;
        public string strDesc { get; set; } = string.Empty;

        /// <summary>
        /// Límites de horario de las comidas: antes del primero o desde el cuarto se toma la comida del cuarto.
        /// </summary>
        public List<(TimeSpan timeLimit, string scheduleMealType)> ScheduleTimeList { get; set; } = new()
        {
            (new TimeSpan(6, 0, 0), "DESAYUNO"),
            (new TimeSpan(11, 0, 0), "COMIDA"),
            (new TimeSpan(16, 0, 0), "CENA"),
            (new TimeSpan(21, 0, 0), "CENA")
        };

        // Formatos de las columnas de fecha y hora de las órdenes
        public string[] datePatterns { get; set; } =
        {
            "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss", "dd/MM/yyyy", "dd/MM/yyyy HH:mm:ss", "yyyyMMdd"
        };
        /// <summary>
        /// Covers 24-hour times with and without seconds, a single-digit hour, and 12-hour times
        /// with an AM/PM designator through "tt", whose text depends on the culture.
        /// </summary>
        public string[] timePatterns { get; set; } = { "HH:mm", "HH:mm:ss", "H:mm", "hh:mm tt" };

        // Catálogos
        public DataTable DtCatPlus { get; set; } = new();
        public DataTable DtCatDiets { get; set; } = new();
        public DataTable DtCatMeals { get; set; } = new();
        public DataTable DtCatDietMenus { get; set; } = new();
        public DataTable DtCatDietMenuSchedules { get; set; } = new();
        public DataTable DtCatSalesTypes { get; set; } = new();
        public DataTable DtCatTerminals { get; set; } = new();
        public DataTable DtCatEmployees { get; set; } = new();
        /// <summary>
        /// Holds DataRow references; since the setters are plain auto-properties, replacing
        /// DtCatPlus does not rebuild or clear this index.
        /// </summary>
        public Dictionary<string, DataRow> idxCatPlus { get; set; } = new();
        public List<AssistDietMenuDetail> LstDietMenusDetails { get; set; } = new();

        /// <summary>
        /// Every BindingSource is created without a DataSource, so a grid bound to one shows
        /// nothing until a table or list is assigned.
        /// </summary>
        public BindingSource BsCatPlus { get; set; } = new();
        public BindingSource BsCatDiets { get; set; } = new();
        public BindingSource BsCatMeals { get; set; } = new();
        public BindingSource BsCatDietMenus { get; set; } = new();
        public BindingSource BsCatDietMenuSchedules { get; set; } = new();
        public BindingSource BsDietsMenus { get; set; } = new();
        public BindingSource BsDietMenusDetails { get; set; } = new();
    }
}
