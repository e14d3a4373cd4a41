/*
 * Acts as a helper layer between the HTTP client and the Windows Forms screens. Each fetch method
 * asks the client for one resource. When the result is successful and non-empty, it turns the list
 * into a DataTable through the semaphore-guarded converter. It then usually attaches that table to
 * a fresh BindingSource held in the shared globals object. Failures are logged with Serilog and
 * turned into empty, null or default return values instead of exceptions. The rest of the class
 * works on those tables and grids: picking the current meal by clock time, indexing and filtering
 * rows, trimming strings, formatting grids by control name, filling empty catalog schemas, saving
 * and pruning JSON files, and closing wait dialogs.
 */
using System.ComponentModel;
using System.Data;
using FastMember;
using Microsoft.VisualBasic.CompilerServices;
using Serilog;

namespace BelteLor.Classes
{
    /// <summary>
    /// Keeps no data of its own apart from the injected dependencies, the converter semaphore and a
    /// shared grid font; every result is either returned to the caller or written into the globals
    /// object.
    /// </summary>
    public class SubsFunctions
    {
        /// <summary>
        /// Shared state holder whose BindingSource, DataTable, index and selection members these
        /// methods read and replace, so changes made here are seen by every other holder of the
        /// same instance.
        /// </summary>
        private readonly VarGlobalsService _varGlobals;
        /// <summary>
        /// Every network call in this class goes through this client, whose results are checked
        /// through their Success and Data members before anything is used.
        /// </summary>
        private readonly HttpRequestsClient _httpRequestsClient;
        /// <summary>
        /// Lets one caller at a time into the list-to-table converters, so two fetches running
        /// together on one instance convert their lists one after the other; each WaitAsync is
        /// paired with a Release in a finally block.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new(1, 1);
        /// <summary>
        /// Static, so one Font object is shared by every grid that DgvFormat formats, across all
        /// instances of this class.
        /// </summary>
        private static readonly Font GridFont = new("Consolas", 8f);
        /// <summary>
        /// Stores both dependencies as given; nothing is fetched or bound until a method is called.
        /// </summary>
        public SubsFunctions(VarGlobalsService varGlobals, HttpRequestsClient httpRequestsClient)
        {
            _varGlobals = varGlobals;
            _httpRequestsClient = httpRequestsClient;
        }
        /// <summary>
        /// Returns null when the call is unsuccessful or returns no rows. It returns a table
        /// converted from the result list with every writable string column trimmed when data
        /// arrives. If an exception is logged, it returns whatever the local table held at that
        /// point.
        /// </summary>
        public async Task<DataTable> FetchAssistOrdersAsync(string filter)
        {
            var dt = new DataTable();

            try
            {
                // A blank or null filter sends no query string; otherwise the raw value is
                // appended, so "abc" becomes "?filter=abc".
                if (string.IsNullOrWhiteSpace(filter)) filter = string.Empty;
                else filter = "?filter=" + filter;

                var result = await _httpRequestsClient.GetAssistOrdersAsync(filter).ConfigureAwait(false);

                // Unlike most fetch methods here, this path hands the caller null rather than an
                // empty table, so callers must check for both.
                if (!result.Success || result.Data == null || result.Data.Count == 0)
                    return null;

                dt = await ListOf_To_DatatableAsync(result.Data).ConfigureAwait(false);
                // Null string cells become empty strings and the others lose surrounding
                // whitespace, so later comparisons and displays see no padding.
                dt = TrimDataTable(dt);
            }
            catch (Exception ex)
            {
                Log.Warning("Error al leer ordenes de sistema assist - {ex}", ex.Message);
            }

            return dt;
        }
        /// <summary>
        /// Reloads the PLU catalog into a new BindingSource on the globals object and rebuilds the
        /// key-to-row index from the first column. It returns the table, which is empty when the
        /// response is unsuccessful, empty or throws.
        /// </summary>
        public async Task<DataTable> FetchPlusCatalogAsync()
        {
            var dt = new DataTable();
            try
            {
                // Limpiar binding y esquema ANTES de todo
                _varGlobals.BsCatPlus.Sort = null;
                // Sort is cleared before the data source is detached, and the detached source is
                // then replaced outright. Controls still holding the previous BindingSource
                // therefore see an empty source and need the new instance.
                _varGlobals.BsCatPlus.DataSource = null;
                _varGlobals.BsCatPlus = new BindingSource();
                var result = await _httpRequestsClient.GetPlusCatalogAsync().ConfigureAwait(false);
                // Returning here leaves the new BindingSource without a data source and keeps the
                // previous idxCatPlus, because the index is only rebuilt further down.
                if (!result.Success || result.Data == null || result.Data.Count == 0) return dt;
                dt = await ListOf_To_DatatableAsync(result.Data).ConfigureAwait(false);
                // The "id" check that follows uses DataColumnCollection.Contains, which ignores
                // case, so a column named "Id" from the converter passes and the sort is set with
                // that spelling.
                _varGlobals.BsCatPlus.DataSource = dt;
                // The index is keyed on column 0, which is the first property the converter found
                // on the item type. Keys are trimmed, blank keys are skipped and the last row with
                // a repeated key wins.
                _varGlobals.idxCatPlus = BuildIndex(dt, 0);
                // Re-aplicar sort SOLO si sabes que existe
                if (dt.Columns.Contains("id"))
                    _varGlobals.BsCatPlus.Sort = "Id";
            }
            catch (Exception ex)
            {
                Log.Warning("Error al leer catalogo PlusByDay - {ex}", ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Same reload pattern as the PLU catalog for diets, but it builds no index. The sort is
        /// applied only when a column matching "dietid" in any letter case exists.
        /// </summary>
        public async Task<DataTable> FetchDietsCatalogAsync()
        {
            var dt = new DataTable();
            try
            {
                // Limpiar binding y esquema ANTES de todo
                _varGlobals.BsCatDiets.Sort = null;
                _varGlobals.BsCatDiets.DataSource = null;
                // From here on, the globals object refers to a new BindingSource. The old one
                // keeps neither sort nor data source.
                _varGlobals.BsCatDiets = new BindingSource();
                var result = await _httpRequestsClient.GetDietsCatalogAsync().ConfigureAwait(false);
                // An unsuccessful or empty response returns an empty table and leaves the new
                // BindingSource unbound, which EnsureCatalogSchemas can later fill with the
                // globals table.
                if (!result.Success || result.Data == null || result.Data.Count == 0) return dt;
                dt = await ListOf_To_DatatableAsync(result.Data).ConfigureAwait(false);
                _varGlobals.BsCatDiets.DataSource = dt;
                // Re-aplicar sort SOLO si sabes que existe
                if (dt.Columns.Contains("dietid"))
                    _varGlobals.BsCatDiets.Sort = "DietId";
            }
            catch (Exception ex)
            {
                Log.Warning("Error al leer Dietas - {ex}", ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Reloads the meals catalog the same way. The table it returns is the kind GetCurrentMeal
        /// expects, with the time interval, enabled flag and start and end columns.
        /// </summary>
        public async Task<DataTable> FetchMealsCatalogAsync()
        {
            var dt = new DataTable();
            try
            {
                // Limpiar binding y esquema ANTES de todo
                _varGlobals.BsCatMeals.Sort = null;
                _varGlobals.BsCatMeals.DataSource = null;
                _varGlobals.BsCatMeals = new BindingSource();
                var result = await _httpRequestsClient.GetMealsCatalogAsync().ConfigureAwait(false);
                if (!result.Success || result.Data == null || result.Data.Count == 0) return dt;
                dt = await ListOf_To_DatatableAsync(result.Data).ConfigureAwait(false);
                // Binding happens before the sort is chosen, because Sort on a BindingSource
                // refers to columns of its current data source.
                _varGlobals.BsCatMeals.DataSource = dt;
                // Re-aplicar sort SOLO si sabes que existe
                if (dt.Columns.Contains("mealid"))
                    _varGlobals.BsCatMeals.Sort = "MealId";
            }
            catch (Exception ex)
            {
                Log.Warning("Error al leer Comidas - {ex}", ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Reloads the diet menu catalog into a fresh BindingSource and sorts by DietMenuId when a
        /// column matching "dietmenuid" in any letter case exists.
        /// </summary>
        public async Task<DataTable> FetchDietMenusAsync()
        {
            var dt = new DataTable();
            try
            {
                // Limpiar binding y esquema ANTES de todo
                _varGlobals.BsCatDietMenus.Sort = null;
                _varGlobals.BsCatDietMenus.DataSource = null;
                _varGlobals.BsCatDietMenus = new BindingSource();
                var result = await _httpRequestsClient.GetDietMenuAsync().ConfigureAwait(false);
                if (!result.Success || result.Data == null || result.Data.Count == 0) return dt;
                dt = await ListOf_To_DatatableAsync(result.Data).ConfigureAwait(false);
                _varGlobals.BsCatDietMenus.DataSource = dt;
                // Re-aplicar sort SOLO si sabes que existe
                if (dt.Columns.Contains("dietmenuid"))
                    _varGlobals.BsCatDietMenus.Sort = "DietMenuId";
            }
            catch (Exception ex)
            {
                Log.Warning("Error al leer menus de dietas - {ex}", ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Returns the diet menu detail objects as a list, without converting them to a table or
        /// binding them. It first detaches and replaces both the details BindingSource and the diet
        /// menus BindingSource on the globals object.
        /// </summary>
        public async Task<List<AssistDietMenuDetail>> FetchDietMenuDetailsAsync()
        {
            var lstDietMenusDetails = new List<AssistDietMenuDetail>();

            try
            {
                _varGlobals.BsDietMenusDetails.Sort = null;
                _varGlobals.BsDietsMenus.Sort = null;
                _varGlobals.BsDietMenusDetails.DataSource = null;
                _varGlobals.BsDietsMenus.DataSource = null;
                _varGlobals.BsDietMenusDetails = new BindingSource();
                _varGlobals.BsDietsMenus = new BindingSource();
                var result = await _httpRequestsClient.GetDietMenuDetailsAsync().ConfigureAwait(false);
                // An unsuccessful or empty response gives a new empty list, and an exception gives
                // the empty list created at the start, so callers never receive null.
                if (!result.Success || result.Data == null || result.Data.Count == 0) return new List<AssistDietMenuDetail>();
                lstDietMenusDetails = result.Data;
            }
            catch (Exception ex)
            {
                Log.Warning("Error al leer detalles de menu de dietas - {ex}", ex.Message);
            }
            return lstDietMenusDetails;
        }
        /// <summary>
        /// Calls the same details endpoint and resets the same two binding sources as
        /// FetchDietMenuDetailsAsync, returning the detail list in the same way.
        /// </summary>
        public async Task<List<AssistDietMenuDetail>> FetchDietMenuSchedulesAsync()
        {
            var lstDietMenusDetails = new List<AssistDietMenuDetail>();

            try
            {
                _varGlobals.BsDietMenusDetails.Sort = null;
                _varGlobals.BsDietsMenus.Sort = null;
                _varGlobals.BsDietMenusDetails.DataSource = null;
                _varGlobals.BsDietsMenus.DataSource = null;
                _varGlobals.BsDietMenusDetails = new BindingSource();
                _varGlobals.BsDietsMenus = new BindingSource();
                var result = await _httpRequestsClient.GetDietMenuDetailsAsync().ConfigureAwait(false);
                if (!result.Success || result.Data == null || result.Data.Count == 0) return new List<AssistDietMenuDetail>();
                lstDietMenusDetails = result.Data;
            }
            catch (Exception ex)
            {
                Log.Warning("Error al leer detalles de menu de dietas - {ex}", ex.Message);
            }
            return lstDietMenusDetails;
        }
        /// <summary>
        /// Reloads the schedule catalog into a fresh BindingSource. The sort is applied only when a
        /// column matching "dietMenuScheduleId" in any letter case exists.
        /// </summary>
        public async Task<DataTable> FetchDietMenuSchedulesCatalogAsync()
        {
            var dt = new DataTable();
            try
            {
                // Limpiar binding y esquema ANTES de todo
                _varGlobals.BsCatDietMenuSchedules.Sort = null;
                _varGlobals.BsCatDietMenuSchedules.DataSource = null;
                _varGlobals.BsCatDietMenuSchedules = new BindingSource();
                var result = await _httpRequestsClient.GetDietMenuSchedulesCatalogAsync().ConfigureAwait(false);
                if (!result.Success || result.Data == null || result.Data.Count == 0) return dt;
                dt = await ListOf_To_DatatableAsync(result.Data).ConfigureAwait(false);
                _varGlobals.BsCatDietMenuSchedules.DataSource = dt;
                // Re-aplicar sort SOLO si sabes que existe
                if (dt.Columns.Contains("dietMenuScheduleId"))
                    _varGlobals.BsCatDietMenuSchedules.Sort = "DietMenuScheduleId";
            }
            catch (Exception ex)
            {
                Log.Warning("Error al leer programacion de menu de dietas - {ex}", ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Gets the schedules active on a given date as a table. Unlike FetchAssistOrdersAsync, an
        /// unsuccessful or empty response yields an empty table rather than null, and no binding
        /// source is touched.
        /// </summary>
        public async Task<DataTable> FetchActiveDietMenuScheduleAsync(string date)
        {
            var dt = new DataTable();

            try
            {
                // A blank date asks the endpoint without a query; otherwise the value is sent as
                // "?date=" followed by the text passed in.
                if (string.IsNullOrWhiteSpace(date)) date = string.Empty;
                else date = "?date=" + date;

                var result = await _httpRequestsClient.GetActiveDietMenuSchedulesAsync(date).ConfigureAwait(false);

                if (!result.Success || result.Data == null || result.Data.Count == 0)
                    return dt;

                dt = await ListOf_To_DatatableAsync(result.Data).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // By this point the date variable already holds the query form, so the logged
                // value includes the "?date=" prefix when a date was given.
                Log.Warning("Error al leer programacion activa del dia {date} de sistema assist - {ex}", date, ex.Message);
            }

            return dt;
        }

        /// <summary>
        /// Loads the sales type catalog and adds an "Id_Des" display column that joins the id and
        /// description. When the converted table has no rows, it builds a fixed nine-row table with
        /// only "id" and "Id_Des" columns instead.
        /// </summary>
        public async Task<DataTable> FetchSalesTypeCatalogAsync()
        {
            var dt = new DataTable();
            try
            {
                var result = await _httpRequestsClient.GetSalesTypeCatalogAsync().ConfigureAwait(false);
                if (!result.Success || result.Data == null || result.Data.Count == 0) return dt;
                dt = await ListOf_To_DatatableAsync(result.Data).ConfigureAwait(false);
                // An unsuccessful or empty response has already returned the empty table above.
                // This test decides between decorating the converted rows and the fixed fallback.
                if (dt != null && dt.Rows.Count > 0)
                {
                    dt.Columns.Add("Id_Des", typeof(string));
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Both columns must exist under these names. A missing one raises an
                        // exception that the outer catch logs, and the method then returns the
                        // table as far as it was filled.
                        var obj1 = dr["id"];
                        var obj2 = dr["description"];

                        // A DBNull cell is not null, so this test passes for it and the
                        // interpolation renders it as empty text; id 3 with description
                        // "Mostrador" gives "3 - Mostrador".
                        if (obj1 != null && obj2 != null)
                            dr["Id_Des"] = $"{obj1} - {obj2}";
                    }
                }
                else
                {
                    // The fallback carries an int id column, while the terminal and employee
                    // fallbacks use string ids, so callers matching on "id" see a different type
                    // here.
                    dt = new DataTable();
                    dt.Columns.Add("id", typeof(int));
                    dt.Columns.Add("Id_Des", typeof(string));
                    dt.Rows.Add(1, "1 - Comedor");
                    dt.Rows.Add(2, "2 - Para llevar");
                    dt.Rows.Add(3, "3 - Mostrador");
                    dt.Rows.Add(4, "4 - A Domicilio");
                    dt.Rows.Add(5, "5 - En Auto");
                    dt.Rows.Add(6, "6 - Uber Eats");
                    dt.Rows.Add(7, "7 - Sin Delantal");
                    dt.Rows.Add(8, "8 - Rappi");
                    dt.Rows.Add(9, "9 - Didi Food");
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Error al leer catalogo Tipos de ventas - {ex}", ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Loads the terminals catalog and adds the same "Id_Des" column as the sales types. When
        /// the converted table has no rows, it falls back to five fixed terminals with two-digit
        /// string ids.
        /// </summary>
        public async Task<DataTable> FetchTerminalsCatalogAsync()
        {
            var dt = new DataTable();
            try
            {
                var result = await _httpRequestsClient.GetTerminalsCatalogAsync().ConfigureAwait(false);
                if (!result.Success || result.Data == null || result.Data.Count == 0) return dt;
                dt = await ListOf_To_DatatableAsync(result.Data).ConfigureAwait(false);
                if (dt != null && dt.Rows.Count > 0)
                {
                    dt.Columns.Add("Id_Des", typeof(string));
                    foreach (DataRow dr in dt.Rows)
                    {
                        var obj1 = dr["id"];
                        var obj2 = dr["description"];

                        if (obj1 != null && obj2 != null)
                            dr["Id_Des"] = $"{obj1} - {obj2}";
                    }
                }
                else
                {
                    // Ids are kept as zero-padded text, so "01" and "1" are different keys in any
                    // lookup on this table.
                    dt = new DataTable();
                    dt.Columns.Add("id", typeof(string));
                    dt.Columns.Add("Id_Des", typeof(string));
                    dt.Rows.Add("01", "01 - Terminal 01");
                    dt.Rows.Add("02", "02 - Terminal 02");
                    dt.Rows.Add("03", "03 - Terminal 03");
                    dt.Rows.Add("04", "04 - Terminal 04");
                    dt.Rows.Add("05", "05 - Terminal 05");
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Error al leer catalogo Terminales - {ex}", ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Loads the employees catalog and builds "Id_Des" from "id" and "long_name". When the
        /// converted table has no rows, it falls back to three fixed rows.
        /// </summary>
        public async Task<DataTable> FetchEmployeesCatalogAsync()
        {
            var dt = new DataTable();
            try
            {
                var result = await _httpRequestsClient.GetEmployeesCatalogAsync().ConfigureAwait(false);
                if (!result.Success || result.Data == null || result.Data.Count == 0) return dt;
                dt = await ListOf_To_DatatableAsync(result.Data).ConfigureAwait(false);
                if (dt != null && dt.Rows.Count > 0)
                {
                    dt.Columns.Add("Id_Des", typeof(string));
                    foreach (DataRow dr in dt.Rows)
                    {
                        var obj1 = dr["id"];
                        // Employees use "long_name" rather than "description" for the text part of
                        // the display column.
                        var obj2 = dr["long_name"];

                        if (obj1 != null && obj2 != null)
                            dr["Id_Des"] = $"{obj1} - {obj2}";
                    }
                }
                else
                {
                    // In this fallback the description text is stored as given; only "id" and
                    // "Id_Des" columns exist.
                    dt = new DataTable();
                    dt.Columns.Add("id", typeof(string));
                    dt.Columns.Add("Id_Des", typeof(string));
                    dt.Rows.Add("1070", "1070 - Gerente - 9");
                    dt.Rows.Add("1071", "1071 - Cajero - 5");
                    dt.Rows.Add("1072", "1072 - Mesero - 8");
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Error al leer catalogo Empleados - {ex}", ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Asks the server to run its database preparation step and returns its message. The result
        /// is empty text when the call is unsuccessful or has no data, and "Error: " plus the
        /// exception message when anything throws.
        /// </summary>
        public async Task<string> PrepDbAsync()
        {
            var respB = string.Empty;
            try
            {
                var result = await _httpRequestsClient.PatchBdPrepAsync().ConfigureAwait(false);

                if (result.Success && result.Data != null)
                    respB = result.Data.Msg.ToString() ?? string.Empty;
            }
            catch (Exception ex)
            {
                // Unlike the fetch methods, the failure is reported through the return value
                // instead of the log.
                respB = "Error: " + ex.Message;
            }
            return respB;
        }
        /// <summary>
        /// Returns the first parameters object from the server. It gives null when the response is
        /// unsuccessful or empty, and a freshly constructed default object when an exception was
        /// logged.
        /// </summary>
        public async Task<AssistParameters> FetchAssistDataFromApiAsync()
        {
            var assistParameters = new AssistParameters();
            try
            {
                var result = await _httpRequestsClient.GetAssistParametersAsync().ConfigureAwait(false);
                // Only element 0 is used; any further elements in the response are ignored.
                if (!result.Success || result.Data == null || result.Data.Count == 0) return null;
                assistParameters = result.Data[0];
            }
            catch (Exception ex)
            {

                Log.Warning("Error al leer parametros de assist - {ex}", ex.Message);
            }
            return assistParameters;
        }
        /// <summary>
        /// Posts the parameters and returns the first object the server sends back. It gives null
        /// for an unsuccessful or empty response and the caller's own object, unchanged, when an
        /// exception was logged.
        /// </summary>
        public async Task<AssistParameters> SendAssistDataToApiAsync(AssistParameters assistParameters)
        {
            try
            {
                var result = await _httpRequestsClient.PostAssistParametersAsync(assistParameters).ConfigureAwait(false);
                if (!result.Success || result.Data == null || result.Data.Count == 0) return null;
                assistParameters = result.Data[0];
            }
            catch (Exception ex)
            {
                Log.Warning("Error al enviar parametros de assist - {ex}", ex.Message);
            }
            return assistParameters;
        }
        /// <summary>
        /// Sends a profile update and returns the User from the response. A new empty User comes
        /// back when the call fails without data or throws.
        /// </summary>
        public async Task<User> PatchUserDataAsync(UpdateUserProfileRequest updateUserProfileRequest)
        {
            var response = new User();
            try
            {
                var result = await _httpRequestsClient.PatchUserDataAsync(updateUserProfileRequest).ConfigureAwait(false);

                // This returns early only when both conditions hold; a response marked
                // unsuccessful that still carries data falls through and that data is returned.
                if (!result.Success && result.Data == null)
                    return new User();

                if (result.Data != null)
                    response = result.Data;
            }
            catch (Exception ex)
            {
                Log.Warning("Error al enviar datos de user - {ex}", ex.Message);
            }
            return response;
        }

        /// <summary>
        /// Returns the first row, in table order, whose meal uses a time interval, is enabled and
        /// contains the current local time. It returns null when none matches. Both flag columns
        /// must hold values Convert.ToInt32 accepts; a DBNull there throws out of this method,
        /// since nothing here catches it.
        /// </summary>
        public DataRow GetCurrentMeal(DataTable dtMeals)
        {
            // Only the time of day is compared, so the date part of the clock plays no role.
            var now = DateTime.Now.TimeOfDay;

            foreach (DataRow row in dtMeals.Rows)
            {
                if (Convert.ToInt32(row["MealUseTimeInterval"]) == 1 &&
                    Convert.ToInt32(row["MealIsEnabled"]) == 1)
                {
                    string sStart = row["MealStartTime"]?.ToString();
                    string sEnd = row["MealEndTime"]?.ToString();

                    // Rows whose start or end text does not parse as a TimeSpan are skipped;
                    // "07:00" parses as seven hours.
                    if (TimeSpan.TryParse(sStart, out TimeSpan start) &&
                        TimeSpan.TryParse(sEnd, out TimeSpan end))
                    {
                        // Removing one second makes the end exclusive at whole-second resolution.
                        // For 07:00 to 11:00 the last matching time is 10:59:59, and 11:00:00
                        // belongs to the next meal.
                        end = end.Subtract(TimeSpan.FromSeconds(1));

                        // The first form handles a window inside one day. The second handles one
                        // that crosses midnight: 22:00 to 02:00 becomes 22:00 to 01:59:59 and
                        // matches both 23:30 and 01:00. When start and end are equal, such as
                        // 08:00 to 08:00, the end becomes 07:59:59 and the window covers the whole
                        // day.
                        if ((start < end && now >= start && now <= end) ||
                            (start >= end && (now >= start || now <= end)))
                        {
                            return row;
                        }
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Writes the text to the path, replacing any existing file, and returns true; any
        /// exception is logged and gives false.
        /// </summary>
        public async Task<bool> SaveJsonFile(string json, string filePath)
        {
            try
            {
                // A bare file name has no directory part, so nothing is created and the file goes
                // to the current directory. CreateDirectory does nothing when the folder already
                // exists.
                var directory = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrWhiteSpace(directory))
                    Directory.CreateDirectory(directory);

                // Passing false overwrites rather than appends. Encoding.UTF8 makes StreamWriter
                // start the file with a byte order mark, which readers of these files must accept.
                using var writer = new StreamWriter(filePath, false, System.Text.Encoding.UTF8);
                await writer.WriteAsync(json);

                // The writer is disposed, and so flushed, only when the method leaves this scope,
                // after this log line.
                Log.Debug("Archivo JSON {fileName} guardado exitosamente.", Path.GetFileNameWithoutExtension(filePath));
                return true;
            }
            catch (Exception ex)
            {
                // The file is named without its extension in the log.
                Log.Error(ex, "Error al guardar el archivo {fileName} - {ex}", Path.GetFileNameWithoutExtension(filePath), ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Deletes the .json files directly in the folder, not in subfolders, whose last write time
        /// is older than the given number of days, then logs how many were removed. Errors never
        /// leave the method; they are logged.
        /// </summary>
        public void CleanupOldJson(string folder, int days)
        {
            try
            {
                var i = 0;
                // A missing folder returns silently, without the summary log line.
                if (!Directory.Exists(folder)) return;

                // The threshold keeps the current time of day: with days = 7 at noon, files last
                // written before noon seven days ago are deleted. Zero removes everything written
                // before now, and a negative value moves the threshold into the future.
                var threshold = DateTime.Now.AddDays(-days);

                // GetFiles returns the full list before the loop starts, so deleting files inside
                // the loop does not disturb the enumeration.
                foreach (var file in Directory.GetFiles(folder, "*.json"))
                {
                    if (File.GetLastWriteTime(file) < threshold)
                    {
                        try
                        {
                            // Each delete has its own try, so one locked or protected file is
                            // logged and the rest are still processed; the counter only counts
                            // successful deletes.
                            File.Delete(file);
                            i++;
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Error al borrar archivo {fileName} - {ex}", file, ex.Message);
                        }
                    }
                }
                Log.Information("Se eliminaron {count} archivos json de la carpeta {folder}", i, folder);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error al borrar archivos - {ex}", ex.Message);
            }
        }
        /// <summary>
        /// Converts a list to a DataTable by reading each public property through its
        /// PropertyDescriptor. It returns a table with no columns when the list is null, without
        /// taking the semaphore.
        /// </summary>
        public async Task<DataTable> ListOf_To_Datatable_Old<T>(IList<T> list)
        {
            if (list == null) return new DataTable();
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // TypeDescriptor.GetProperties lists the public properties of T, and their order
                // fixes both the column order and the value order written below.
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(T));
                DataTable table = new ();

                for (int i = 0, loopTo = properties.Count - 1; i <= loopTo; i++)
                {
                    PropertyDescriptor prop = properties[i];
                    // DataColumn does not accept Nullable<T> types, so a property such as int?
                    // becomes an int column and its nulls are stored as DBNull.
                    table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
                }

                // One value array is reused for every item, because Rows.Add copies the values
                // into the new row.
                var valores = new object[properties.Count];
                foreach (T item in list)
                {
                    for (int i = 0, loopTo = valores.Length - 1; i <= loopTo; i++)
                        valores[i] = properties[i].GetValue(item) ?? DBNull.Value;
                    // Each row is added as it is built, so the table keeps the order of the input
                    // list.
                    table.Rows.Add(valores);
                }
                return table;
            }
            finally
            {
                _semaphore.Release();
            }
        }
        /// <summary>
        /// Main converter used by every fetch method. It builds the columns from T's public
        /// properties, then streams the items into the table through a FastMember reader. A null
        /// source yields a table with columns but no rows, so callers always get the schema.
        /// </summary>
        public async Task<DataTable> ListOf_To_DatatableAsync<T>(IEnumerable<T> source)
        {
            // Without ConfigureAwait here, the continuation after acquiring the semaphore resumes
            // on the caller's captured context, if it has one.
            await _semaphore.WaitAsync();
            try
            {
                // The schema comes from the static type T, not from the runtime type of each item,
                // so properties that exist only on derived types are not included.
                var properties = TypeDescriptor.GetProperties(typeof(T));
                var table = new DataTable();

                for (int i = 0; i < properties.Count; i++)
                {
                    var prop = properties[i];
                    table.Columns.Add(
                        prop.Name,
                        Nullable.GetUnderlyingType(prop.PropertyType)
                        ?? prop.PropertyType);
                }

                // The schema is built before this check, so a null source still yields an empty
                // table with the full set of columns.
                if (source == null)
                    return table;

                // The member names match the column names exactly, and DataTable.Load places each
                // reader field into the column of the same name.
                var memberNames = new string[properties.Count];
                for (int i = 0; i < properties.Count; i++)
                    memberNames[i] = properties[i].Name;
                // The reader is disposed at the end of the try block, before the semaphore is
                // released in finally.
                using var reader = ObjectReader.Create(source, memberNames);
                table.Load(reader);

                return table;
            }
            finally
            {
                _semaphore.Release();
            }
        }
        /// <summary>
        /// Builds the same schema as the main converter but copies values through
        /// PropertyDescriptor.GetValue. Both a null and an empty list return the schema with no
        /// rows.
        /// </summary>
        public async Task<DataTable> ListOf_To_Datatable_2<T>(IList<T> list)
        {
            await _semaphore.WaitAsync();
            try
            {
                var properties = TypeDescriptor.GetProperties(typeof(T));
                var table = new DataTable();

                for (int i = 0; i < properties.Count; i++)
                {
                    var prop = properties[i];
                    table.Columns.Add(
                        prop.Name,
                        Nullable.GetUnderlyingType(prop.PropertyType)
                        ?? prop.PropertyType);
                }

                if (list == null || list.Count == 0)
                    return table;

                // As in the older converter, one array is reused because each Rows.Add copies the
                // values; null property values are stored as DBNull.
                var values = new object[properties.Count];

                foreach (var item in list)
                {
                    for (int i = 0; i < values.Length; i++)
                        values[i] = properties[i].GetValue(item) ?? DBNull.Value;

                    table.Rows.Add(values);
                }

                return table;
            }
            finally
            {
                _semaphore.Release();
            }
        }
        /// <summary>
        /// Applies a DataTable.Select filter expression and returns a new table holding copies of
        /// the matching rows.
        /// </summary>
        public DataTable FilterTable(DataTable table, string filter)
        {
            // The filter uses DataColumn expression syntax, such as "Id = '101'"; an expression
            // that does not parse throws to the caller, since nothing here catches it.
            var rows = table.Select(filter);
            // CopyToDataTable throws on an empty sequence, so no match returns a new DataTable
            // with no columns rather than one shaped like the source.
            return rows.Any() ? rows.CopyToDataTable() : new DataTable();
        }
        /// <summary>
        /// Trims every string cell in place and turns DBNull string cells into empty strings,
        /// returning the same table it was given.
        /// </summary>
        public DataTable TrimDataTable_v1(DataTable dt)
        {
            foreach (DataRow dr in dt.Rows)
            {
                foreach (DataColumn dc in dt.Columns)
                {
                    if (dc.DataType == typeof(string))
                    {
                        // Unlike TrimDataTable, this writes to read-only columns too, which
                        // DataRow rejects with an exception that is not caught here.
                        if (dr.IsNull(dc.ColumnName))
                            dr[dc.ColumnName] = string.Empty;
                        else
                            dr[dc.ColumnName] = dr[dc.ColumnName].ToString().Trim();
                    }
                }
            }
            return dt;
        }
        /// <summary>
        /// The trimming used by FetchAssistOrdersAsync. It changes the given table in place and
        /// returns that same instance.
        /// </summary>
        private static DataTable TrimDataTable(DataTable dt)
        {
            foreach (DataRow row in dt.Rows)
            {
                foreach (DataColumn col in dt.Columns)
                {
                    // Read-only columns are skipped because assigning to them throws, and only
                    // string columns are affected.
                    if (col.DataType != typeof(string) || col.ReadOnly) continue;

                    // A DBNull cell becomes an empty string and every other value is trimmed, so "
                    // A1 " becomes "A1" and a null becomes "".
                    row[col] = row.IsNull(col)
                        ? string.Empty
                        : row[col].ToString()?.Trim() ?? string.Empty;
                }
            }
            return dt;
        }
        /// <summary>
        /// Builds a key-to-row map from one column using VB string conversion. Later duplicates
        /// overwrite earlier ones, and any exception ends the loop silently, returning the rows
        /// indexed so far.
        /// </summary>
        public Dictionary<string, DataRow> BuildIndex_v1(DataTable table, int keyColumnIndex)
        {
            if (table == null || table.Rows.Count == 0)
                return new Dictionary<string, DataRow>();

            var idx = new Dictionary<string, DataRow>(table.Rows.Count);
            try
            {
                // Keys are not trimmed, so " 101" and "101" are separate entries; the default
                // string comparer makes lookups case-sensitive.
                foreach (DataRow dr in table.Rows)
                    idx[Conversions.ToString(dr[keyColumnIndex])] = dr;
            }
            catch
            {
            }
            return idx;
        }
        /// <summary>
        /// Maps the trimmed text of one column to its row, using ordinal, case-sensitive keys. An
        /// empty table, an empty schema or an out-of-range column index gives an empty dictionary
        /// rather than an exception.
        /// </summary>
        public Dictionary<string, DataRow> BuildIndex(DataTable table, int keyColumnIndex)
        {
            // Every empty case returns a new dictionary, never null, so callers can look keys up
            // without a null check.
            if (table == null
                || table.Columns == null || table.Columns.Count == 0
                || table.Rows == null || table.Rows.Count == 0)
            {
                return new Dictionary<string, DataRow>(
                    capacity: 0, comparer: StringComparer.Ordinal);
            }

            // Column indexes run from 0 to Columns.Count - 1. A table with 3 columns accepts 0, 1
            // or 2, and 3 or -1 returns an empty map.
            if (keyColumnIndex < 0 || keyColumnIndex >= table.Columns.Count)
            {
                return new Dictionary<string, DataRow>(
                    0, StringComparer.Ordinal);
            }

            // The capacity is set to the row count, since at most one entry per row is added.
            var idx = new Dictionary<string, DataRow>(
                capacity: table.Rows.Count,
                comparer: StringComparer.Ordinal);

            foreach (DataRow dr in table.Rows)
            {
                var value = dr[keyColumnIndex];

                // DBNull and null both become a null key, which the next check skips.
                string key = value == DBNull.Value ? null : value?.ToString();

                // Rows whose key is blank or only whitespace cannot be looked up and are left out
                // of the index.
                if (string.IsNullOrWhiteSpace(key))
                    continue;

                // Trimming means " 101" and "101" share one key, and the assignment below keeps
                // the later row.
                key = key.Trim();

                // Última ocurrencia gana
                idx[key] = dr;
            }

            return idx;
        }
        /// <summary>
        /// Applies a common look to any grid, then per-column headers, widths, alignment and
        /// visibility chosen by the grid's Name. Columns must already exist, since only the ones
        /// present are touched, and unknown names get only the common settings. Any exception is
        /// swallowed, leaving the remaining settings unapplied and nothing logged.
        /// </summary>
        public void DgvFormat(DataGridView dgv, bool hidden = true)
        {
            // Sizes are given at 96 DPI; Mono's Windows Forms has no DeviceDpi, so they are used
            // as they are.
            int S(int d) => d;
            // S returns its argument, so every width and height below is applied as raw pixels.
            try
            {
                // RowTemplate settings only affect rows created after this call, so this should
                // run before data is bound or rows are added.
                dgv.AllowUserToAddRows = false;
                dgv.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                dgv.MultiSelect = false;
                dgv.AllowUserToResizeColumns = true;
                dgv.AllowUserToResizeRows = false;
                dgv.AllowUserToDeleteRows = false;
                dgv.AdvancedCellBorderStyle.Left = DataGridViewAdvancedCellBorderStyle.Single;
                dgv.AdvancedCellBorderStyle.Right = DataGridViewAdvancedCellBorderStyle.Single;
                dgv.AdvancedCellBorderStyle.Bottom = DataGridViewAdvancedCellBorderStyle.None;
                dgv.AdvancedCellBorderStyle.Top = DataGridViewAdvancedCellBorderStyle.None;
                dgv.RowTemplate.Height = S(20);
                dgv.RowTemplate.Resizable = DataGridViewTriState.False;
                dgv.RowsDefaultCellStyle.Font = GridFont;
                dgv.RowHeadersDefaultCellStyle.Font = GridFont;
                dgv.RowHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                dgv.RowHeadersVisible = false;
                dgv.RowHeadersWidth = S(55);
                dgv.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                dgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
                dgv.ColumnHeadersVisible = true;
                // Alternate rows get a green-yellow background except in the two PLU grids, whose
                // names are compared ignoring case.
                var rowHighLigthStyle = new DataGridViewCellStyle() { BackColor = Color.GreenYellow };
                if (!dgv.Name.Equals("dgvPlus", StringComparison.InvariantCultureIgnoreCase) && !dgv.Name.Equals("dgvDayPlus", StringComparison.InvariantCultureIgnoreCase))
                    dgv.AlternatingRowsDefaultCellStyle = rowHighLigthStyle;
                // This switch matches the grid Name exactly and with case, unlike the check above
                // it.
                switch (dgv.Name)
                {
                    // In the weekly menu grid, only the seven day columns stay editable. Menu,
                    // diet and meal columns stay visible but read-only, and every other column is
                    // hidden.
                    case "dgvDietMenuData":
                        {
                            var diasSemana = new[] { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
                            var nombresCortos = new Dictionary<string, string>
                    {
                        { "Sun", "Domingo" }, { "Mon", "Lunes"}, { "Tue", "Martes" },
                        { "Wed", "Miércoles" }, { "Thu", "Jueves" }, { "Fri", "Viernes" },
                        { "Sat", "Sábado" }
                    };
                            foreach (DataGridViewColumn col in dgv.Columns)
                            {
                                // The day names are matched exactly with case, so a column named
                                // "mon" would be hidden and read-only.
                                col.ReadOnly = !diasSemana.Contains(col.Name);
                                switch (col.Name.ToLowerInvariant())
                                {
                                    case "menu":
                                        col.HeaderText = "Menú";
                                        col.Width = S(200);
                                        col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                        break;
                                    case "dieta":
                                        col.HeaderText = "Tipo de Dieta";
                                        col.Width = S(170);
                                        col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                        break;
                                    case "comida":
                                        col.HeaderText = "Alimento";
                                        col.Width = S(80);
                                        col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                        break;
                                    default:
                                        // Day columns are headed with full Spanish day names
                                        // looked up from the three-letter column name.
                                        if (diasSemana.Contains(col.Name))
                                        {
                                            col.HeaderText = nombresCortos[col.Name];
                                            col.Width = S(75);
                                            col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                        }
                                        else
                                        {
                                            col.Visible = false;
                                        }
                                        break;
                                }
                            }
                            break;
                        }
                    // Both order grids size columns to their current contents, so calling this
                    // before data arrives sizes them to the headers.
                    case "dgvOrders":
                    case "dgvOrdersDetails":
                        dgv.AutoResizeColumns();
                        dgv.RowTemplate.ReadOnly = true;
                        break;
                    // Only the plu, long name and m columns remain visible; every other column is
                    // hidden.
                    case "dgvPlus":
                        dgv.RowTemplate.ReadOnly = true;
                        foreach (DataGridViewColumn col in dgv.Columns)
                        {
                            switch (col.Name.ToLower())
                            {
                                case "id":
                                    col.HeaderText = "plu";
                                    col.Width = S(45);
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                case "nombre_largo":
                                    col.HeaderText = "nombre largo";
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    col.Width = S(255);
                                    break;
                                case "mod":
                                    col.HeaderText = "m";
                                    col.Width = S(20);
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                    break;
                                default:
                                    col.Visible = false;
                                    break;
                            }
                        }
                        break;
                    // The menus grid shows only the name and the narrow "A" column, and every
                    // other column is hidden.
                    case "dgvDietMenus":
                        dgv.RowTemplate.ReadOnly = true;
                        foreach (DataGridViewColumn col in dgv.Columns)
                        {
                            switch (col.Name.ToLower())
                            {
                                case "dietmenuname":
                                    col.HeaderText = "Nombre";
                                    col.Width = S(260);
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                case "dietmenuisenabled":
                                    col.HeaderText = "A";
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                    col.Width = S(20);
                                    break;
                                default:
                                    col.Visible = false;
                                    break;
                            }
                        }
                        break;
                    // The details grid shows only the diet and meal name columns, and every other
                    // column is hidden.
                    case "dgvDietMenuDetails":
                        dgv.RowTemplate.ReadOnly = true;
                        foreach (DataGridViewColumn col in dgv.Columns)
                        {
                            switch (col.Name.ToLower())
                            {
                                case "dietidname":
                                    col.HeaderText = "Tipo de Dieta";
                                    col.Width = S(198);
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                case "mealidname":
                                    col.HeaderText = "Alimento";
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    col.Width = S(85);
                                    break;
                                default:
                                    col.Visible = false;
                                    break;
                            }
                        }
                        break;
                    // The schedules grid shows the id, names, start and end dates and the "A"
                    // column, and every other column is hidden.
                    case "dgvDietMenuSchedules":
                        dgv.RowTemplate.ReadOnly = true;
                        foreach (DataGridViewColumn col in dgv.Columns)
                        {
                            switch (col.Name.ToLower())
                            {
                                case "dietmenuscheduleid":
                                    col.HeaderText = "Id";
                                    col.Width = S(35);
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                    break;
                                case "dietmenuschedulename":
                                    col.HeaderText = "Programa";
                                    col.Width = S(273);
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                case "dietmenuname":
                                    col.HeaderText = "Menu de Dieta";
                                    col.Width = S(125);
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                case "startdate":
                                    col.HeaderText = "Inicio";
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                    col.Width = S(75);
                                    break;
                                case "enddate":
                                    col.HeaderText = "Fin";
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                    col.Width = S(75);
                                    break;
                                case "dietmenuscheduleisenabled":
                                    col.HeaderText = "A";
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                    col.Width = S(20);
                                    break;
                                default:
                                    col.Visible = false;
                                    break;
                            }
                        }
                        break;
                    // The diets grid shows only the name and the "A" column, and every other
                    // column is hidden.
                    case "dgvDiets":
                        dgv.RowTemplate.ReadOnly = true;
                        foreach (DataGridViewColumn col in dgv.Columns)
                        {
                            switch (col.Name.ToLower())
                            {
                                case "dietname":
                                    col.HeaderText = "Tipo de Dieta";
                                    col.Width = S(225);
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                case "dietisenabled":
                                    col.HeaderText = "A";
                                    col.Width = S(20);
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                    break;
                                default:
                                    col.Visible = false;
                                    break;
                            }
                        }
                        break;
                    // The meals grid shows the name and the narrow "T" and "A" columns, and every
                    // other column is hidden.
                    case "dgvMeals":
                        dgv.RowTemplate.ReadOnly = true;
                        foreach (DataGridViewColumn col in dgv.Columns)
                        {
                            switch (col.Name.ToLower())
                            {
                                case "mealname":
                                    col.HeaderText = "Alimento";
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    col.Width = S(205);
                                    break;
                                case "mealusetimeinterval":
                                    col.HeaderText = "T";
                                    col.Width = S(20);
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                    break;
                                case "mealisenabled":
                                    col.HeaderText = "A";
                                    col.Width = S(20);
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                    break;
                                default:
                                    col.Visible = false;
                                    break;
                            }
                        }
                        break;
                    case "dgvDayPlus":
                        // New rows in this grid are not read-only, while each visible column below
                        // is set read-only on its own.
                        dgv.RowTemplate.ReadOnly = false;
                        foreach (DataGridViewColumn col in dgv.Columns)
                        {
                            switch (col.Name.ToLowerInvariant())
                            {
                                case "lineorder":
                                    col.HeaderText = "";
                                    col.Width = S(25);
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                    col.ReadOnly = true;
                                    break;
                                case "plu":
                                    col.HeaderText = "PLU";
                                    col.Width = S(55);
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    col.ReadOnly = true;
                                    break;
                                case "qty":
                                    col.HeaderText = "Qty";
                                    col.Width = S(45);
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                    col.ReadOnly = true;
                                    break;
                                case "nombre":
                                    col.HeaderText = "Nombre";
                                    // Fill lets the name column take whatever width the
                                    // fixed-width columns leave.
                                    col.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    col.ReadOnly = true;
                                    break;
                                default:
                                    col.Visible = false;
                                    break;
                            }
                        }
                        break;
                    // These format strings only apply to cells whose values are DateTime or other
                    // formattable values; text cells are shown as stored.
                    case "dgvOrdersSolvelin":
                        dgv.RowTemplate.ReadOnly = true;
                        foreach (DataGridViewColumn col in dgv.Columns)
                        {
                            switch (col.Name.ToLower())
                            {
                                case "fecha":
                                    col.HeaderText = "Fecha";
                                    col.DefaultCellStyle.Format = "yyyy/MM/dd";
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                    col.Width = S(75);
                                    break;
                                case "hora":
                                    col.HeaderText = "Hora";
                                    col.Width = S(45);
                                    col.DefaultCellStyle.Format = "HH:mm";
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                    break;
                                case "cuarto":
                                    col.HeaderText = "Cuarto";
                                    col.Width = S(70);
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                    break;
                                case "fechaindicacion":
                                    col.HeaderText = "Fecha Ind";
                                    col.Width = S(75);
                                    col.DefaultCellStyle.Format = "yyyy/MM/dd";
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                    break;
                                case "nombre":
                                    col.HeaderText = "Nombre";
                                    col.Width = S(250);
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                case "fechanacimiento":
                                    col.HeaderText = "Fecha Nac";
                                    col.DefaultCellStyle.Format = "yyyy/MM/dd";
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                    col.Width = S(75);
                                    break;
                                case "tipoalimento":
                                    col.HeaderText = "Tipo Alimento";
                                    col.Width = S(100);
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                case "descripcion":
                                    col.HeaderText = "Descripcion";
                                    col.Width = S(120);
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                case "condiciones":
                                    col.HeaderText = "Condiciones";
                                    col.Width = S(400);
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                case "plu":
                                    col.HeaderText = "Plu(s)";
                                    col.Width = S(70);
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                case "desc":
                                    col.HeaderText = "Nombre Largo (1er Plu)";
                                    col.Width = S(255);
                                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                default:
                                    col.Visible = false;
                                    break;
                            }
                        }
                        break;
                }
                // Clearing the selection means no row starts highlighted after formatting.
                dgv.ClearSelection();
                dgv.Refresh();
            }
            catch { }
        }
        /// <summary>
        /// DoubleBuffered is a protected member of Control, so reflection is needed to switch it on
        /// for a grid from outside; this cuts redraw flicker on large grids.
        /// </summary>
        public void EnableDoubleBuffering(DataGridView dgv)
        {
            typeof(DataGridView).InvokeMember(
                "DoubleBuffered",
                System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.SetProperty,
                null,
                dgv,
                new object[] { true }
            );
        }
        /// <summary>
        /// Gives each catalog table in the globals object a known column set if it has none yet,
        /// and binds it when its BindingSource has no data source. A successful fetch has already
        /// set its BindingSource data source, so running this afterwards leaves that fetched table
        /// in place.
        /// </summary>
        public void EnsureCatalogSchemas()
        {
            // Column names and types here should match the converted API objects, so that grids
            // formatted by DgvFormat find the same names whichever table is bound.
            EnsureColumns(_varGlobals.DtCatPlus, _varGlobals.BsCatPlus,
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
            );
            EnsureColumns(_varGlobals.DtCatDiets, _varGlobals.BsCatDiets,
                ("DietId", typeof(int)),
                ("DietName", typeof(string)),
                ("DietDescription", typeof(string)),
                ("DietIsEnabled", typeof(int))
            );
            EnsureColumns(_varGlobals.DtCatMeals, _varGlobals.BsCatMeals,
                ("MealId", typeof(int)),
                ("MealName", typeof(string)),
                ("MealDescription", typeof(string)),
                ("MealUseTimeInterval", typeof(int)),
                ("MealStartTime", typeof(string)),
                ("MealEndTime", typeof(string)),
                ("MealIsEnabled", typeof(int))
            );

            // Schedules repeat DietMenuId and DietMenuName so a grid can show the menu without a
            // join.
            EnsureColumns(_varGlobals.DtCatDietMenus, _varGlobals.BsCatDietMenus,
                ("DietMenuId", typeof(int)),
                ("DietMenuName", typeof(string)),
                ("DietMenuDescription", typeof(string)),
                ("DietMenuIsEnabled", typeof(int))
            );
            EnsureColumns(_varGlobals.DtCatDietMenuSchedules, _varGlobals.BsCatDietMenuSchedules,
                ("DietMenuScheduleId", typeof(int)),
                ("DietMenuScheduleName", typeof(string)),
                ("DietMenuId", typeof(int)),
                ("DietMenuName", typeof(string)),
                ("StartDate", typeof(DateTime)),
                ("EndDate", typeof(DateTime)),
                ("DietMenuScheduleIsEnabled", typeof(int))
            );
        }
        /// <summary>
        /// Adds the listed columns only to a table with no columns at all. A table with any schema
        /// is left untouched even if it differs. The binding receives the table only when it has no
        /// data source yet.
        /// </summary>
        public void EnsureColumns(DataTable table, BindingSource binding,
                                          params (string Name, Type Type)[] columns)
        {
            // Columns are added in the order given, which fixes their positions; index 0 is then
            // the first entry.
            if (table.Columns.Count == 0)
            {
                foreach (var col in columns)
                    table.Columns.Add(col.Name, col.Type);
            }

            // An existing data source, such as one set by a fetch, is never replaced here.
            if (binding.DataSource == null)
                binding.DataSource = table;
        }

        /// <summary>
        /// Cierra las ventanas de espera (FrmMsg) que sigan abiertas.
        /// </summary>
        public void HideDiag()
        {
            // ToList copies the open forms first, because closing a form removes it from OpenForms
            // while the loop is still running.
            foreach (var frm in Application.OpenForms.OfType<FrmMsg>().ToList())
                frm.Close();
        }

        /// <summary>
        /// Cierra las ventanas de espera después de dejarlas visibles el intervalo indicado (ms).
        /// </summary>
        public async Task HideSplashScreenAsync(int timeInterval)
        {
            // No ConfigureAwait is used, so when called from the UI thread the closing resumes on
            // it, where forms can be closed.
            await Task.Delay(timeInterval);
            HideDiag();
        }

        /// <summary>
        /// Muestra solo las órdenes de la comida seleccionada (TypeOfMealSelected); "TODOS" las muestra todas.
        /// </summary>
        public void SeeOrdersByMealType()
        {
            var meal = _varGlobals.TypeOfMealSelected;
            // A null filter shows every row, and a missing TipoAlimento column also gives null so
            // the expression never names an absent column. Single quotes are doubled for the
            // filter syntax, so "A'B" becomes "TipoAlimento = 'A''B'".
            _varGlobals.BsOrdersSolvelin.Filter =
                string.IsNullOrWhiteSpace(meal) || meal == "TODOS" || !_varGlobals.DtOrdersSolvelin.Columns.Contains("TipoAlimento")
                    ? null
                    : $"TipoAlimento = '{meal.Replace("'", "''")}'";
        }
    }
}
