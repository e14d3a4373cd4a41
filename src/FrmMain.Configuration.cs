/*
 * Keeps the form's connection and behaviour settings in sync across three places: the
 * configuration that Program exposes, the form's private fields and controls, and a settings.json
 * file under the data folder. LoadConfiguration fills the fields with defaults and mirrors part of
 * them into _varGlobals. LoadTextBoxes pushes the fields into the controls, and SaveTextBoxes
 * pulls them back. SaveData then merges the fields into the JSON file. The save button runs all
 * four in that order, and the remaining handlers open the logs folder or the audit dialog and load
 * database or sales-type data once the web API is reported healthy.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System.Data;
using System.Diagnostics;

namespace BelteLor
{
    public partial class FrmMain : Form
    {
        private void LoadConfiguration()
        {
            var apiKey = Program.Configuration["PdvWebApiKey"];
            // A missing or whitespace-only value falls back to a default, so later code never sees
            // an empty key.
            apiKey = string.IsNullOrWhiteSpace(apiKey) ? "YOUR_API_KEY" : apiKey;
            _pdvWebApiKey = apiKey;

            var apiUrl = Program.Configuration["PdvWebApiUrl"];
            apiUrl = string.IsNullOrWhiteSpace(apiUrl) ? "https://api-pdv.orders.example" : apiUrl;
            if (!apiUrl.StartsWith("http://") && !apiUrl.StartsWith("https://"))
            {
                apiUrl = $"http://{apiUrl}";
            }
            _pdvWebApiUrl = apiUrl;

            // Unlike the URL and key, these string settings fall back only when the key is absent
            // (null); an empty string is kept.
            _pdvPluRoot = Program.Configuration["PdvPluRoot"] ?? "1";
            _autoAddDietTypes = GetBoolOrDefault(Program.Configuration["AutoAddDietTypes"], true);
            _enableNewDietTypes = GetBoolOrDefault(Program.Configuration["EnableNewDietTypes"], false);
            _autoAddMeals = GetBoolOrDefault(Program.Configuration["AutoAddMeals"], true);
            _enableNewMeals = GetBoolOrDefault(Program.Configuration["EnableNewMeals"], false);
            _enableRequestContentLog = GetBoolOrDefault(Program.Configuration["RequestContentLog"], false);
            _useMods = GetBoolOrDefault(Program.Configuration["UseMods"], false);
            _useDietClientPerPlu = GetBoolOrDefault(Program.Configuration["UseDietClientPerPlu"], false);
            _terminal = Program.Configuration["Terminal"] ?? "01";
            _server = Program.Configuration["Server"] ?? "1072";
            _salesType = Program.Configuration["SalesType"] ?? "1";
            _orderPrefix = Program.Configuration["OrderPrefix"] ?? "ASSIST";

            // Only these values are mirrored into the shared globals; the API key, terminal,
            // server, sales type and order prefix stay in this form's fields.
            _varGlobals.GlobalPdvWebApiUrl = _pdvWebApiUrl;
            _varGlobals.GlobalFilterRoot = _pdvPluRoot;
            _varGlobals.GlobalAutoAddDietTypes = _autoAddDietTypes;
            _varGlobals.GlobalEnableNewDietTypes = _enableNewDietTypes;
            _varGlobals.GlobalAutoAddMeals = _autoAddMeals;
            _varGlobals.GlobalEnableNewMeals = _enableNewMeals;
            _varGlobals.GlobalRequestContentLog = _enableRequestContentLog;
            _varGlobals.GlobalUseMods = _useMods;
            _varGlobals.UseDietClientPerPlu = _useDietClientPerPlu;
        }

        private void LoadTextBoxes()
        {
            txbPdvWebApi.Text = _pdvWebApiUrl;
            txbOrderPrefix.Text = _orderPrefix;
            ChkAutoAddDietTypes.Checked = _autoAddDietTypes;
            // Called explicitly because CheckedChanged does not fire when the value is unchanged,
            // which would leave the dependent checkbox's Enabled state stale.
            UpdateAutoAddDietTypesState();
            ChkAutoAddMeals.Checked = _autoAddMeals;
            UpdateAutoAddMealsState();
            ChkEnableNewDietTypes.Checked = _enableNewDietTypes;
            ChkEnableNewMeals.Checked = _enableNewMeals;
            ChkDebugMode.Checked = _enableRequestContentLog;
            chkUseMod.Checked = _useMods;
            ChkUseDietClientPerPlu.Checked = _useDietClientPerPlu;
        }

        private void SaveTextBoxes()
        {
            _pdvWebApiUrl = txbPdvWebApi.Text;
            _autoAddDietTypes = ChkAutoAddDietTypes.Checked;
            _enableNewDietTypes = ChkEnableNewDietTypes.Checked;
            _autoAddMeals = ChkAutoAddMeals.Checked;
            _enableNewMeals = ChkEnableNewMeals.Checked;
            // When a combo box has no selection, the field becomes null, and SaveData later writes
            // that null into the JSON file.
            _terminal = cmbPos.SelectedValue?.ToString();
            _server = cmbServer.SelectedValue?.ToString();
            _salesType = cmbSalesType.SelectedValue?.ToString();
            _orderPrefix = txbOrderPrefix.Text;
            _enableRequestContentLog = ChkDebugMode.Checked;
            _useMods = chkUseMod.Checked;
            _useDietClientPerPlu = ChkUseDietClientPerPlu.Checked;
        }

        /// <summary>
        /// The silent flag suppresses the success and error messages, but not the message for a
        /// missing template file, which depends on IsSilentMode and GlobalStartMinimized instead.
        /// </summary>
        private void SaveData(bool silent = false)
        {
            try
            {
                var rootPath = Program.Configuration["RootDataPath"] ?? @"C:\SierraDocs\WebApi_Solvelin\";
                // The file always lives in a "data" subfolder of RootDataPath.
                rootPath = Path.Combine(rootPath, "data");
                if (!string.IsNullOrWhiteSpace(rootPath))
                {
                    // On first save, the application's own settings.json is copied in as a
                    // template, so the existing keys and layout are kept. If the data folder does
                    // not exist, File.Copy throws and the catch block handles it.
                    if (!File.Exists(Path.Combine(rootPath, "settings.json")))
                    {
                        var sourcePath = Path.Combine(Directory.GetCurrentDirectory(), "settings.json");
                        if (File.Exists(sourcePath))
                        {
                            File.Copy(sourcePath, Path.Combine(rootPath, "settings.json"));
                        }
                        else
                        {
                            if (!IsSilentMode && !_varGlobals.GlobalStartMinimized)
                            {
                                MessageBox.Show("No se pudo encontrar el archivo settings.json en la carpeta de la aplicacion.");
                            }
                            return;
                        }
                    }

                    var jsonContent = File.ReadAllText(Path.Combine(rootPath, "settings.json"));
                    // Deserialised as a dynamic JSON object, so properties can be set by name. A
                    // file containing only "null" gives null, and the method returns without
                    // writing anything.
                    dynamic? jsonObj = JsonConvert.DeserializeObject(jsonContent);
                    if (jsonObj == null)
                    {
                        return;
                    }

                    // These three values are written only when not null, so the file keeps its
                    // previous value otherwise. The fields below are written unconditionally, even
                    // when null.
                    if (_pdvPluRoot != null)
                    {
                        jsonObj.PdvPluRoot = _pdvPluRoot;
                    }
                    if (_pdvWebApiKey != null)
                    {
                        jsonObj.PdvWebApiKey = _pdvWebApiKey;
                    }
                    if (_pdvWebApiUrl != null)
                    {
                        jsonObj.PdvWebApiUrl = _pdvWebApiUrl;
                    }
                    jsonObj.AutoAddDietTypes = _autoAddDietTypes;
                    jsonObj.EnableNewDietTypes = _enableNewDietTypes;
                    jsonObj.AutoAddMeals = _autoAddMeals;
                    jsonObj.EnableNewMeals = _enableNewMeals;
                    jsonObj.Terminal = _terminal;
                    jsonObj.Server = _server;
                    jsonObj.SalesType = _salesType;
                    jsonObj.OrderPrefix = _orderPrefix;
                    jsonObj.RequestContentLog = _enableRequestContentLog;
                    jsonObj.UseMods = _useMods;
                    jsonObj.UseDietClientPerPlu = _useDietClientPerPlu;

                    var updatedJson = JsonConvert.SerializeObject(jsonObj, Formatting.Indented);
                    // The whole file is rewritten with indentation, and keys this method does not
                    // set are carried over unchanged.
                    File.WriteAllText(Path.Combine(rootPath, "settings.json"), updatedJson);
                    // Only the URL and the request-log flag are refreshed in the globals after a
                    // successful write.
                    _varGlobals.GlobalPdvWebApiUrl = _pdvWebApiUrl ?? "https://api-pdv.orders.example";
                    _varGlobals.GlobalRequestContentLog = _enableRequestContentLog;
                    if (!silent)
                    {
                        MessageBox.Show("Configuración guardada.");
                    }
                }
                else
                {
                    if (!silent)
                    {
                        MessageBox.Show("No se pudo encontrar la ruta de settings.json en archivo appsettings.json.");
                    }
                }
            }
            catch (Exception ex)
            {
                if (!silent)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void btnSaveCfg_Click(object sender, EventArgs e)
        {
            // The order matters: controls go into the fields, the fields go into the file, and
            // then the fields and controls are reloaded from Program.Configuration, so the form
            // shows what the configuration now provides.
            SaveTextBoxes();
            SaveData(silent: false);
            LoadConfiguration();
            LoadTextBoxes();
        }

        private void btnReadCfg_Click(object sender, EventArgs e)
        {
            LoadConfiguration();
            LoadTextBoxes();
            // Reading also refreshes the combo boxes, which the save path does not do.
            LoadCmbBoxes();
        }

        private void UpdateAutoAddDietTypesState()
        {
            // The "enable new" option only applies when auto-add is on, so the checkbox is
            // disabled otherwise.
            ChkEnableNewDietTypes.Enabled = ChkAutoAddDietTypes.Checked;
        }

        private void ChkAutoAddDietTypes_CheckedChanged(object sender, EventArgs e)
        {
            UpdateAutoAddDietTypesState();
        }

        private void UpdateAutoAddMealsState()
        {
            ChkEnableNewMeals.Enabled = ChkAutoAddMeals.Checked;
        }

        private void ChkAutoAddMeals_CheckedChanged(object sender, EventArgs e)
        {
            UpdateAutoAddMealsState();
        }

        private void BtnLogs_Click(object sender, EventArgs e)
        {
            var root = Program.Configuration?["RootDataPath"] ?? @"C:\SierraDocs\WebApi_Solvelin\";
            // The folder is created first so the shell open below has a target even before any log
            // has been written. CreateDirectory does nothing if the folder already exists.
            var logsPath = Path.Combine(root, @"logs\");
            Directory.CreateDirectory(logsPath);
            try
            {
                // Opening a folder path through the shell shows it in the system file browser.
                // Failures are logged as warnings rather than shown to the user.
                Process.Start(new ProcessStartInfo
                {
                    FileName = logsPath,
                    UseShellExecute = true,
                    Verb = "open"
                });
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                Serilog.Log.Warning("No se pudo abrir la carpeta de bitacoras {path} - {ex}", logsPath, ex.Message);
            }
        }

        private async void btnAuditDb_Click(object sender, EventArgs e)
        {
            try
            {
                // The dialog is resolved from the dependency-injection container. Any failure is
                // caught here because an async void handler has no Task through which a caller
                // could observe the exception.
                var audit = _serviceProvider.GetRequiredService<FrmAuditDb>();
                await audit.ShowDialogAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show("No se pudo abrir la auditoría: " + ex.Message, "Auditoría", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private async Task CheckBDAssist()
        {
            // Does nothing until a settings file is present and the web API has been reported
            // healthy.
            if (!_varGlobals.GlobalSettingsFile) return;
            if (!_varGlobals.GlobalIsWebApiHealthy) return;

            try
            {
                // Database errors are logged as warnings and not rethrown, so the caller's flow
                // continues.
                await _subsFunctions.PrepDbAsync();
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning("Error al revisar BD - {ex}", ex.Message);
            }
        }

        private async Task FetchSalesTypes()
        {
            if (!_varGlobals.GlobalSettingsFile) return;
            if (!_varGlobals.GlobalIsWebApiHealthy) return;

            // The table is reset before the fetch, so a failed fetch leaves an empty catalogue
            // rather than the previous one.
            _varGlobals.DtCatSalesTypes = new DataTable();
            try
            {
                _varGlobals.DtCatSalesTypes = await _subsFunctions.FetchSalesTypeCatalogAsync();
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning("Error al leer Catalogo Tipos de Venta - {ex}", ex.Message);
            }
        }
    }
}
