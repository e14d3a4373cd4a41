/*
 * Runs the main form's startup loading. Each catalog fetch runs in a fixed sequence, and after
 * each one the shared flag _varGlobals.GlobalIsWebApiHealthy is checked. A cleared flag is turned
 * into an exception, which the catch records and the finally block reports.
 * InitializeMainFormAsync uses the same pattern for the Assist database step, then fills the
 * user's profile fields, resets the date range and calls LoadCatalogs. Both methods show a
 * progress window unless in silent mode, close it on every outcome, and show message boxes only
 * when neither silent mode nor start-minimized is set.
 */
using System.Data;
using System.Text;
using Serilog;

namespace BelteLor
{
    public partial class FrmMain : Form
    {
        
        /// <summary>
        /// Loads every catalog in a fixed order and stops at the first step that leaves
        /// GlobalIsWebApiHealthy false, or at the first step that throws; the failure is reported
        /// in the finally block instead of being rethrown, so callers always resume.
        /// </summary>
        private async Task LoadInitialDataAsync(bool fetchAssistOrders)
        {
            // Keeps the caught exception so the finally block can tell a thrown error apart from a
            // cleared health flag.
            FrmMsg? loadingForm = null;
            Exception? loadError = null;

            // Loading state and the disabled tab control are restored only after the finally
            // block, which is reached on success and on any caught failure.
            _isLoading = true;
            tabControl1.Enabled = false;

            // The window is built even in silent mode so every ActualizarMensaje call has a
            // target; it is displayed only when not silent.
            loadingForm = new FrmMsg(IsSilentMode, "Cargando datos, por favor espere...", FrmMsgType.Info, false)
            {
                StartPosition = FormStartPosition.CenterScreen,
                TopMost = true
            };

            if (!IsSilentMode)
            {
                loadingForm.Show();
            }

            try
            {
                // Zeroed here so the summary in the finally block counts only entries added during
                // this run.
                _countNewDiets = 0;
                _countNewMeals = 0;

                // Resetting the flag means a failure from an earlier run cannot stop this one;
                // each check below sees only what this run's fetches did.
                _varGlobals.GlobalIsWebApiHealthy = true;

                loadingForm?.ActualizarMensaje("Cargando Catalogo de Tipos de Venta...");
                await FetchSalesTypes();

                // Throwing skips every remaining step. When the flag is false, the finally block
                // shows the HTTP error box rather than this exception's message.
                if (!_varGlobals.GlobalIsWebApiHealthy)
                    throw new InvalidOperationException("API PDV no disponible");

                loadingForm?.ActualizarMensaje("Cargando Catalogo de Terminales...");
                await FetchTerminals();

                if (!_varGlobals.GlobalIsWebApiHealthy)
                    throw new InvalidOperationException("API PDV no disponible");

                loadingForm?.ActualizarMensaje("Cargando Catalogo de Empleados...");
                await FetchEmployees();

                if (!_varGlobals.GlobalIsWebApiHealthy)
                    throw new InvalidOperationException("API PDV no disponible");

                loadingForm?.ActualizarMensaje("Cargando Catalogo Plus...");
                await FetchPlus();

                if (!_varGlobals.GlobalIsWebApiHealthy)
                    throw new InvalidOperationException("API PDV no disponible");

                loadingForm?.ActualizarMensaje("Cargando Catalogo Dietas...");
                await FetchDiets();

                if (!_varGlobals.GlobalIsWebApiHealthy)
                    throw new InvalidOperationException("API PDV no disponible");

                loadingForm?.ActualizarMensaje("Cargando Catalogo Comidas...");
                await FetchMeals();

                if (!_varGlobals.GlobalIsWebApiHealthy)
                    throw new InvalidOperationException("API PDV no disponible");

                // A configured startup meal wins. Otherwise the meal comes from DtCatMeals, so
                // this block must stay after FetchMeals.
                if (!string.IsNullOrWhiteSpace(_varGlobals.GlobalStartupMeal))
                {
                    _activeMeal = _varGlobals.GlobalStartupMeal;
                }
                else
                {
                    DataRow? currentMealRow = _subsFunctions.GetCurrentMeal(_varGlobals.DtCatMeals);

                    if (currentMealRow != null)
                    {
                        _activeMeal = currentMealRow["MealName"].ToString() ?? string.Empty;
                    }
                    else
                    {
                        _activeMeal = string.Empty;
                    }

                    // Saving the result makes later calls take the first branch and keep this
                    // meal, unless it was empty or whitespace, in which case it is derived again.
                    _varGlobals.GlobalStartupMeal = _activeMeal;
                }

                loadingForm?.ActualizarMensaje("Cargando Catalogo Menu de Dietas...");
                await FetchDietMenus();

                if (!_varGlobals.GlobalIsWebApiHealthy)
                    throw new InvalidOperationException("API PDV no disponible");

                loadingForm?.ActualizarMensaje("Cargando Catalogo Detalles de Menu de Dietas...");
                await FetchDietMenuDetails();

                if (!_varGlobals.GlobalIsWebApiHealthy)
                    throw new InvalidOperationException("API PDV no disponible");

                loadingForm?.ActualizarMensaje("Cargando Catalogo de Programacion de Menu de Dietas...");
                await FetchDietMenuSchedules();

                if (!_varGlobals.GlobalIsWebApiHealthy)
                    throw new InvalidOperationException("API PDV no disponible");

                // Runs only after every catalog fetch above has left the flag set.
                _subsFunctions.EnsureCatalogSchemas();

                // When false, the Assist step is skipped and the active meal is used only for the
                // steps that follow.
                if (fetchAssistOrders)
                {
                    loadingForm?.ActualizarMensaje("Cargando Menu desde Assist...");
                    await StartUpAsync(_activeMeal);

                    if (!_varGlobals.GlobalIsWebApiHealthy)
                        throw new InvalidOperationException("API PDV no disponible");
                }

                loadingForm?.ActualizarMensaje("Actualizando Dietas y alimentos en Bd Local...");
                await UpdateTipoAlimentoDescriptionsFromSolvelinDbToPdvInBulk();

                if (!_varGlobals.GlobalIsWebApiHealthy)
                    throw new InvalidOperationException("API PDV no disponible");

                // Reached only on a fully healthy load, because any failure jumps past it to the
                // catch.
                LoadCmbBoxes();

                loadingForm?.ActualizarMensaje("Finalizando...");
                // A short pause keeps the final progress text visible before the window closes.
                await Task.Delay(250);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error al cargar datos: " + ex.Message);
                loadError = ex;
            }
            finally
            {
                // Closes through InvokeAsync when the window's handle belongs to another thread.
                if (loadingForm?.InvokeRequired == true)
                {
                    await loadingForm.InvokeAsync(() => loadingForm.Close());
                }
                else
                {
                    loadingForm?.Close();
                }

                // The error boxes and the new-entry summary are mutually exclusive; the summary
                // appears only after a fully healthy load that threw nothing.
                if (!_varGlobals.GlobalIsWebApiHealthy)
                {
                    // Falls back to generic text when no HTTP error message was recorded.
                    string errorMessage = _varGlobals.GlobalHttpErrorMessage ?? "Error desconocido";

                    if (!IsSilentMode && !_varGlobals.GlobalStartMinimized)
                    {
                        MessageBox.Show(
                            $"API PDV no disponible ( {_varGlobals.GlobalHttpErrorCode} ): {errorMessage}",
                            "Error",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error
                        );
                    }
                }
                else if (loadError != null)
                {
                    // Covers exceptions thrown while the flag was still true, such as failures
                    // inside LoadCmbBoxes or EnsureCatalogSchemas.
                    if (!IsSilentMode && !_varGlobals.GlobalStartMinimized)
                        MessageBox.Show($"Error al cargar datos: {loadError.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    // Example: with _countNewDiets = 3 and _enableNewDietTypes false, the text is
                    // "Se agregaron 3 nuevas dietas deshabilitadas al catálogo local." plus a
                    // blank line. With both counts at zero the builder stays empty and no box
                    // appears.
                    StringBuilder infoMessage = new StringBuilder();

                    if (_countNewDiets > 0)
                    {
                        string state = _enableNewDietTypes ? "habilitadas" : "deshabilitadas";
                        infoMessage.AppendLine($"Se agregaron {_countNewDiets} nuevas dietas {state} al catálogo local.");
                        infoMessage.AppendLine();
                    }

                    if (_countNewMeals > 0)
                    {
                        string state = _enableNewMeals ? "habilitadas" : "deshabilitadas";
                        infoMessage.AppendLine($"Se agregaron {_countNewMeals} nuevas comidas {state} al catálogo local.");
                    }

                    if (infoMessage.Length > 0 && !IsSilentMode && !_varGlobals.GlobalStartMinimized)
                    {
                        MessageBox.Show(
                            infoMessage.ToString(),
                            "Información",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information
                        );
                    }
                }
            }

            // The load is marked finished and the tabs re-enabled whether or not it succeeded,
            // because the catch never rethrows.
            _isLoading = false;
            tabControl1.Enabled = true;
        }

        /// <summary>
        /// Prepares the Assist database, then fills the form with the logged-in user's data and
        /// loads the catalogs. A failed Assist step is reported but does not stop the rest of the
        /// method.
        /// </summary>
        private async Task InitializeMainFormAsync(User userData)
        {
            FrmMsg? loadingForm = null;

            loadingForm = new FrmMsg(IsSilentMode, "Cargando datos, por favor espere...", FrmMsgType.Info, false)
            {
                StartPosition = FormStartPosition.CenterScreen,
                TopMost = true
            };

            if (!IsSilentMode)
            {
                loadingForm.Show();
            }

            try
            {
                // Reset so that only a failure in CheckBDAssist during this call triggers the
                // error box below.
                _varGlobals.GlobalIsWebApiHealthy = true;

                loadingForm?.ActualizarMensaje("Preparando BD Assist...");
                await CheckBDAssist();

                if (!_varGlobals.GlobalIsWebApiHealthy)
                    throw new InvalidOperationException("API PDV no disponible");
            }
            catch (Exception ex)
            {
                // Unlike the initial load, the exception is only logged. A thrown error that left
                // the flag true shows no message box.
                Log.Error(ex, "Error al cargar datos: " + ex.Message);
            }
            finally
            {
                if (loadingForm?.InvokeRequired == true)
                {
                    await loadingForm.InvokeAsync(() => loadingForm.Close());
                }
                else
                {
                    loadingForm?.Close();
                }

                if (!_varGlobals.GlobalIsWebApiHealthy)
                {
                    string errorMessage = _varGlobals.GlobalHttpErrorMessage ?? "Error desconocido";

                    if (!IsSilentMode && !_varGlobals.GlobalStartMinimized)
                    {
                        MessageBox.Show(
                            $"API PDV no disponible ( {_varGlobals.GlobalHttpErrorCode} ): {errorMessage}",
                            "Error",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error
                        );
                    }
                }
            }

            // Runs regardless of the Assist step's outcome. It logs the username from _varGlobals
            // rather than from userData.
            Log.Information($"Usuario: {_varGlobals.GlobalUsername} inicia sesion.");

            LblLoggedUsername.Text = userData.Username;
            LblLoggedRole.Text = userData.Role;
            txbUsername.Text = userData.Username;
            // Optional profile fields that are null are shown as empty text boxes.
            txbFirstName.Text = userData.FirstName ?? string.Empty;
            txbLastName.Text = userData.LastName ?? string.Empty;
            txbEmail.Text = userData.Email ?? string.Empty;
            txbPhone.Text = userData.PhoneNumber ?? string.Empty;

            LoadTextBoxes();

            // The date range starts today and ends seven days later; for example, a start of the
            // 10th gives an end of the 17th.
            _readDataCounter = 0;
            dtpStart.Value = DateTime.Today;
            dtpEnd.Value = DateTime.Today.AddDays(7);

            // Awaited before the controls below are set, so those settings apply after catalog
            // loading completes.
            await LoadCatalogs(true);

            // The CRLF pairs split the button caption into three lines, with an arrow line in the
            // middle.
            btnAddSchedule.Text = "             Agregar\r\n <----------------------\r\n        Programacion";
            // The flag is cleared, and the schedule and send buttons stay disabled until other
            // code enables them.
            _preventFirstSelection = false;
            btnAddSchedule.Enabled = false;
            btnSendToApi.Enabled = false;
        }
    }
}
