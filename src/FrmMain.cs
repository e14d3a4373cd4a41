/*
 * Loads meal orders from the web API into a shared orders table, numbers the catalogued orders
 * within each application date, binds and sorts them for the grid, and adds any diet or meal names
 * that are missing from the local catalogs. ReadOrdersFromSolvelinDb drives a load: it refreshes
 * the PLU catalog, fetches the orders, runs the catalog sync, and then reads the new-entry counts
 * that the sync leaves in _countNewDiets and _countNewMeals. The PLU, diet and meal catalogs, the
 * orders table and their binding sources all live in _varGlobals and are shared with the rest of
 * the form. Grid handlers keep the send button in step with the selection and look up a
 * description when the PLU cell is edited. A PDF export reads the visible grid rows sorted by
 * room.
 */
using Serilog;
using BelteLor.Classes;
using System.Collections.Concurrent;
using System.Data;

namespace BelteLor
{
    public partial class FrmMain : Form
    {
		/// <summary>
		/// Adds to the diet and meal catalogs each order Descripcion or TipoAlimento value whose
		/// normalized form is not in the local catalog. It uses a bulk POST when several names are
		/// pending and a single POST when one is. It then reloads the catalog and stores the count
		/// for ReadOrdersFromSolvelinDb. It does nothing when the API is not healthy.
		/// </summary>
		async Task UpdateTipoAlimentoDescriptionsFromSolvelinDbToPdvInBulk()
        {
            if (!_varGlobals.GlobalIsWebApiHealthy) { return; }

            
            try
            {
                DataTable dt;
				// Reuses the loaded orders when there are any, and otherwise fetches every order
				// with an empty filter. Copy gives this pass its own rows, so a later reassignment
				// of the shared table does not affect the sync.
				if (_varGlobals.DtOrdersSolvelin == null || _varGlobals.DtOrdersSolvelin.Rows.Count == 0)
				{
					// Sin órdenes cargadas; se consultan de nuevo
					dt = await _subsFunctions.FetchAssistOrdersAsync("");
				}
				else
				{
					dt = _varGlobals.DtOrdersSolvelin.Copy();
				}
				if (dt is null) { return; }

				// --- TIPOS DE DIETA
				if (_autoAddDietTypes) 
				{
					int countDiets = 0;
					int countFailDiets = 0;
					// New diets are posted disabled (0) unless _enableNewDietTypes turns them on
					// (1).
					var dietStatus = 0;
					if (_enableNewDietTypes)
					{
						dietStatus = 1;
					}

					// Catalog names are compared after NormalizeDietName, so an order name counts
					// as present when it normalizes to the same value as a catalog name.
					var existentes = _varGlobals.DtCatDiets.AsEnumerable()
						.Select(r => NormalizeDietName(r.Field<string>("dietname")!))
						.ToHashSet();

					// One entry per missing normalized name: DistinctBy keeps the first spelling
					// met in table order, and that original spelling, not the normalized one, is
					// what gets posted.
					var pendientes = dt.AsEnumerable()  // DataRow
						.Select(r => new { Orig = r.Field<string>("Descripcion")!,
										   Norm = NormalizeDietName(r.Field<string>("Descripcion")!) })
						.Where(x => !existentes.Contains(x.Norm))
						.DistinctBy(x => x.Norm)
						.Select(x => new { dietname = x.Orig })
						.ToList();

					// The bulk path skips blank names. Its counts come from the response's
					// Succeeded and Failed values and stay 0 when the call is unsuccessful or
					// returns no data.
					if (pendientes.Count > 1)
					{
						List<AssistDiet> items = [];

						foreach (var row in pendientes)
						{
							if (string.IsNullOrWhiteSpace(row.dietname)) continue;

							var payload = new AssistDiet(row.dietname)
							{
								DietName = row.dietname,
								DietId = 0,
								DietIsEnabled = dietStatus
							};

							items.Add(payload);
						}
						var resultBulk = await _httpRequestsClient.PostDietCatalogBulkAsync(items);

						if (resultBulk.Success && resultBulk.Data is not null)
						{
							countDiets = resultBulk.Data.Succeeded;
							countFailDiets = resultBulk.Data.Failed;
						}
					}
					else if (pendientes.Count == 1 && !string.IsNullOrWhiteSpace(pendientes[0].dietname)) {
						string nuevas  = pendientes[0].dietname;

						var payload = new AssistDiet(nuevas)
						{
							DietName = nuevas,
							DietId = 0,
							DietIsEnabled = dietStatus
						};

						// Este POST retorna ApiResult<List<AssistDiet>>
						var result = await _httpRequestsClient.PostDietCatalogAsync(payload);

						if (result.Success)
						{
							var respItems = result.Data; // List<AssistDiet>

							if (respItems != null && respItems.Count > 0)
							{
								countDiets++;
							}
						}
					}
					// The reload puts the new diets into DtCatDiets, so the next sync finds them
					// in existentes and does not post them again.
					if (countDiets > 0) {
						Log.Information("Se añaden {countDiets} Dietas al catalogo local, {countFailDiets} fallaron.", countDiets, countFailDiets);
						await FetchDiets();
					}
					// Read later to build the "new catalog entries" message in
					// ReadOrdersFromSolvelinDb.
					_countNewDiets = countDiets;
				}

				// --- COMIDAS
				if (_autoAddMeals)
				{
					var countFailMeals = 0;
					var countMeals = 0;
					// New meals are posted disabled (0) unless _enableNewMeals turns them on (1).
					var mealStatus = 0;
					if (_enableNewMeals)
					{
						mealStatus = 1;
					}
					// Matches on NormalizeMealName, in the same way as the diet pass matches
					// diets.
					var existentes = _varGlobals.DtCatMeals.AsEnumerable()
						.Select(r => NormalizeMealName(r.Field<string>("mealname")!))
						.ToHashSet();

					var pendientes = dt.AsEnumerable()  // DataRow
						.Select(r => new { Orig = r.Field<string>("TipoAlimento")!,
										   Norm = NormalizeMealName(r.Field<string>("TipoAlimento")!) })
						.Where(x => !existentes.Contains(x.Norm))
						.DistinctBy(x => x.Norm)
						.Select(x => new { mealname = x.Orig })
						.ToList();

					// As with diets, the counts come from the bulk response, and blank names are
					// skipped before posting.
					if (pendientes.Count > 1)
					{
						List<AssistMeal> items = [];

						foreach (var row in pendientes)
						{
							if (string.IsNullOrWhiteSpace(row.mealname)) continue;

							var payload = new AssistMeal(row.mealname)
							{
								MealName = row.mealname,
								MealId = 0,
								MealIsEnabled = mealStatus
							};

							items.Add(payload);
						}
						var resultBulk = await _httpRequestsClient.PostMealCatalogBulkAsync(items);

						if (resultBulk.Success && resultBulk.Data is not null)
						{
							countMeals = resultBulk.Data.Succeeded;
							countFailMeals = resultBulk.Data.Failed;
						}
					}
					else if (pendientes.Count == 1 && !string.IsNullOrWhiteSpace(pendientes[0].mealname)) {
						string nuevas = pendientes[0].mealname;

						var payload = new AssistMeal(nuevas)
						{
							MealName = nuevas,
							MealId = 0,
							MealIsEnabled = mealStatus
						};

						// Este POST retorna ApiResult<List<AssistMeal>>
						var result = await _httpRequestsClient.PostMealCatalogAsync(payload);

						if (result.Success)
						{
							var respItems = result.Data; // List<AssistMeal>

							if (respItems != null && respItems.Count > 0)
							{
								countMeals++;
							}
						}
					}
					// Reloads DtCatMeals so the meals just added are treated as existing on the
					// next pass.
					if (countMeals > 0) {
						Log.Information("Se añaden {countMeals} Comidas al catalogo local, {countFailMeals} fallaron.", countMeals, countFailMeals);
						await FetchMeals();
					}
					// Read by ReadOrdersFromSolvelinDb for the minimized-start summary. When
					// _autoAddMeals is off, it keeps the value from the previous run.
					_countNewMeals = countMeals;
				}
            }
            catch (Exception ex)
            {
                // The dialog appears only in an interactive session, but the error is logged in
                // every case.
                if (!IsSilentMode && !_varGlobals.GlobalStartMinimized)
				{ MessageBox.Show("Error el lectura de diets, meals - " + ex.Message); }
				Log.Error(ex, "Error el lectura de diets, meals - {ex}", ex.Message);
            }
        }
        async Task ReadOrdersFromSolvelinDb(string filter = "", bool fromFile= false)
        {
            if (string.IsNullOrEmpty(filter))
            { _varGlobals.TypeOfMealSelected = "TODOS"; }
            else
            { _varGlobals.TypeOfMealSelected = filter; }
			// Controls must be changed on the UI thread, so the change is marshalled there when
			// the method runs elsewhere.
			if (btnSendToApi.InvokeRequired)
			{
                btnSendToApi.Invoke(() => btnSendToApi.Enabled = false);
			}
            else { btnSendToApi.Enabled = false; }

            // The delay in milliseconds passed to HideSplashScreenAsync: 1000 by default, 500 when
            // the API is healthy, and 200 when the result is oversized or the offline placeholder
            // is shown.
            int timeInterval = 1000;
            if (_varGlobals.GlobalIsWebApiHealthy)
            { timeInterval = 500; }
                    
            try
            {
                if (_varGlobals.GlobalIsWebApiHealthy)
                { await FetchPlus(); }
                else
                {
                    // Offline, an empty PLU catalog is created only if none exists yet, and it is
                    // bound to both the grid and BsCatPlus.
                    if (_varGlobals.DtCatPlus is null)
                    {
                        _varGlobals.DtCatPlus = CreateEmptyCatPlus();
                        dgvOrdersSolvelin.DataSource = _varGlobals.DtCatPlus;
                        _varGlobals.BsCatPlus.DataSource = _varGlobals.DtCatPlus;
                    }
                }
                           
                // Without a PLU catalog the grouping below cannot run. Returning here still runs
                // the finally block.
                if (_varGlobals.DtCatPlus is null) { return; }

                _varGlobals.DtOrdersSolvelin = new DataTable();
                if (_varGlobals.GlobalIsWebApiHealthy)
                {
                    // The two branches differ only in the filter passed to the fetch.
                    if (string.IsNullOrEmpty(filter))
                    {
                        _varGlobals.DtOrdersSolvelin = await _subsFunctions.FetchAssistOrdersAsync("");
                    }
                    else
                    {
                        _varGlobals.DtOrdersSolvelin = await _subsFunctions.FetchAssistOrdersAsync(filter);
                    }
                  
                    
                    // A null result, or more than 2000 rows (for example 2001), is replaced by an
                    // empty orders table. The message appears only in an interactive session.
                    if (_varGlobals.DtOrdersSolvelin is null || _varGlobals.DtOrdersSolvelin.Rows.Count > 2000)
                    {
                        Log.Warning($"No es posible presentar mas de 2000 registros. Registros = {_varGlobals.DtOrdersSolvelin?.Rows.Count}.");
                        _varGlobals.DtOrdersSolvelin = CreateEmptyOrdersSolvelin();

                        timeInterval = 200;
                        if (_varGlobals.GlobalIsWebApiHealthy &&!IsSilentMode &&!_varGlobals.GlobalStartMinimized)
						{ MessageBox.Show($"No es posible presentar mas de 2000 registros, refina tu busqueda;"); }
                    }
                
                    // Rows with Ocupado equal to 0 are dropped. The copy is only made when at
                    // least one such row exists; when none is left, an empty copy of the table.
                    if (_varGlobals.DtOrdersSolvelin?.AsEnumerable().Any(r => r.Field<int>("Ocupado") == 0) == true)
                    {
                        // CopyToDataTable throws on an empty sequence, so an empty result uses
                        // Clone, which keeps the schema with no rows.
                        var occupied = _varGlobals.DtOrdersSolvelin.AsEnumerable().Where(r => r.Field<int>("Ocupado") != 0).ToList();
                        _varGlobals.DtOrdersSolvelin = occupied.Count > 0 ? occupied.CopyToDataTable() : _varGlobals.DtOrdersSolvelin.Clone();

                    }
                }
                else
                {
                    // Offline path. The placeholder row is added by position into the empty
                    // table's columns, and its PLU comes from strPLU. Rows may be deleted by the
                    // user.
                    _varGlobals.DtOrdersSolvelin = CreateEmptyOrdersSolvelin();
                    timeInterval = 200;
                    if (_varGlobals.DtOrdersSolvelin is null || _varGlobals.DtOrdersSolvelin.Rows.Count == 0)
                    {
                        _varGlobals.DtOrdersSolvelin.Rows.Add("huellas digitales", "Regla de comida: PLU (Plato) debe existir en Catálogo PLU", "", "");
                        _varGlobals.DtOrdersSolvelin.Rows[0]["plu"] = _varGlobals.strPLU;
                        dgvOrdersSolvelin.AllowUserToDeleteRows = true;
                    }
                }


                if (_varGlobals.DtOrdersSolvelin is null) { return; }

                // "xx" makes the first catalogued row always start a new date group.
                string ultimaFecha = "xx";
                int individuales = 0;
                int groupCounter = 0;
                // Rows whose plu is not in the PLU catalog get group 0.
                HashSet<string> plus = _varGlobals.DtCatPlus
                        .AsEnumerable()
                        .Select(r => r.Field<string>("Plu")!)
                        .ToHashSet();

                _varGlobals.DtOrdersSolvelin.Columns.Add("OrderGroupNumber", typeof(int));
                foreach (DataRow orden in _varGlobals.DtOrdersSolvelin.AsEnumerable())
                {
                    if (plus.Contains(orden.Field<string>("plu")!))
                    {
                        // Rows are grouped in table order, not sorted order, and dates are
                        // compared as text. For one date, the first catalogued row gets 1 and the
                        // ones after it cycle 5, 6, 7, 8. For example, individuales 1→5, 2→6, 3→7,
                        // 4 (mod 4 = 0)→8, 5→5. A date that shows up again after another date
                        // restarts at 1.
                        if (ultimaFecha != orden["FechaAplicacion"].ToString())
                        {
                            groupCounter = 1;
                            ultimaFecha = orden["FechaAplicacion"].ToString()!;
                            individuales = 1;
                        }
                        else
                        {
                            groupCounter = (individuales % 4);
                            if (groupCounter == 1) groupCounter = 5;
                            else if (groupCounter == 2) groupCounter = 6;
                            else if (groupCounter == 3) groupCounter = 7;
                            else groupCounter = 8;
                            individuales += 1;
                        }
                    }
                    else
                    {
                        // Uncatalogued rows neither change ultimaFecha nor advance individuales,
                        // so the cycle carries on past them.
                        groupCounter = 0;
                    }
                    orden["OrderGroupNumber"] = groupCounter;
                }

                // The old columns are removed before the binding source switches to the new table.
                if (dgvOrdersSolvelin.InvokeRequired)
                {
                    dgvOrdersSolvelin.Invoke(() => dgvOrdersSolvelin.Columns.Clear());
                }
                else { dgvOrdersSolvelin.Columns.Clear(); } 
                // The sort below applies to the binding source's view. The table's own row order
                // is what the grouping above used.
                _varGlobals.BsOrdersSolvelin.DataSource = _varGlobals.DtOrdersSolvelin;

                // SortOrdersSolvelin: AplicationDate, Pad, OrderGroupNumber ,IdOrderInPad
                _varGlobals.BsOrdersSolvelin.Sort = "FechaAplicacion ASC";

                _varGlobals.BsOrdersSolvelin.Sort = "FechaAplicacion ASC, Pad ASC, OrderGroupNumber ASC, IdOrdenInPad ASC";

                if (!_varGlobals.BsOrdersSolvelin.DataSource.Equals(null) && _varGlobals.DtOrdersSolvelin.Rows.Count > 0)
				{
                    if (_varGlobals.DtOrdersSolvelin.Columns.Contains("plu"))
                    {
                        // Last() is the last row in table order, not in sorted view order. It
                        // receives the stored PLU and description.
                        _varGlobals.DtOrdersSolvelin.AsEnumerable().Last().SetField<string>(_varGlobals.DtOrdersSolvelin.Columns["plu"], _varGlobals.strPLU);
                        _varGlobals.DtOrdersSolvelin.AsEnumerable().Last().SetField<string>(_varGlobals.DtOrdersSolvelin.Columns["desc"], _varGlobals.strDesc);
                    }
                    else if (_varGlobals.DtOrdersSolvelin.Columns.Contains("Plu"))
                    {
                        _varGlobals.DtOrdersSolvelin.AsEnumerable().Last().SetField<string>(_varGlobals.DtOrdersSolvelin.Columns["Plu"], _varGlobals.strPLU);
                        _varGlobals.DtOrdersSolvelin.AsEnumerable().Last().SetField<string>(_varGlobals.DtOrdersSolvelin.Columns["Desc"], _varGlobals.strDesc);
                    }
                }

				// Pad del paciente, ordenar registros
				_varGlobals.BsOrdersSolvelin.Sort = "FechaAplicacion ASC, Pad ASC, OrderGroupNumber ASC, IdOrdenInPad ASC, plu";
				// Runs after DtOrdersSolvelin is set, so the sync copies these orders instead of
				// fetching them again.
				if (_varGlobals.GlobalIsWebApiHealthy)
				{ await UpdateTipoAlimentoDescriptionsFromSolvelinDbToPdvInBulk(); }

				if (_varGlobals.GlobalIsWebApiHealthy)
				{ 
                    // The generated rows go into the bound table, so they appear in the grid
                    // through BsOrdersSolvelin.
                    var nuevasFilas = AutoCompletePatientData();
                    nuevasFilas.ForEach(_varGlobals.DtOrdersSolvelin!.Rows.Add);
                }
                	
				if (!_varGlobals.GlobalSettingsFile)
				{
					_subsFunctions.HideDiag();
				}
				// A minimized start with new catalog entries shows a count summary. For example, 1
				// meal and 3 diets give "Se encontraron 1 comida y 3 dietas nuevas.". Otherwise
				// the orders view is filtered by meal type.
				if (_varGlobals.GlobalStartMinimized && _countNewMeals+_countNewDiets>0)
				{
					var parts = new List<string>();
					if (_countNewMeals > 0) parts.Add($"{_countNewMeals} comida{(_countNewMeals == 1 ? "" : "s")}");
					if (_countNewDiets > 0) parts.Add($"{_countNewDiets} dieta{(_countNewDiets == 1 ? "" : "s")}");

					var resumen = string.Join(" y ", parts);
					string msgNuevas = $"Se encontraron {resumen} nuevas.";

					MessageBox.Show(msgNuevas, "Catálogos");
				}
                else
                {
					// With all meals selected, a current time before the first schedule limit or
					// at or after the fourth one switches the view to the fourth schedule's meal
					// type. ScheduleTimeList needs at least four entries.
					if(_varGlobals.TypeOfMealSelected == "TODOS" && (DateTime.Now.TimeOfDay < _varGlobals.ScheduleTimeList[0].timeLimit || DateTime.Now.TimeOfDay >= _varGlobals.ScheduleTimeList[3].timeLimit))
					{
						_varGlobals.TypeOfMealSelected = _varGlobals.ScheduleTimeList[3].scheduleMealType;
					
					}
					_subsFunctions.SeeOrdersByMealType();
				}

            }
            catch (Exception ex)
            {

                // The message box depends only on API health, not on silent mode. The error is
                // always logged.
                if (_varGlobals.GlobalIsWebApiHealthy) { MessageBox.Show("[ReadOrders] - " + ex.Message); }
                Log.Error(ex, "[ReadOrders] - {ex}", ex.Message);
            }
            finally
            {

                // The PLU column can be edited only without a settings file or when the API is
                // offline. Each load also ends with no selection, the send button disabled and
                // send-all unchecked.
                if (dgvOrdersSolvelin.InvokeRequired)
                {
                    dgvOrdersSolvelin.Invoke(() =>
                    {
                        if ((!_varGlobals.GlobalSettingsFile || !_varGlobals.GlobalIsWebApiHealthy) )
                        {
                            dgvOrdersSolvelin.Columns[PLU_COLUMN_NAME].ReadOnly = false;
                        }
                        else
                        {
                            dgvOrdersSolvelin.Columns[PLU_COLUMN_NAME].ReadOnly = true;
                        }
                        dgvOrdersSolvelin.ClearSelection();
                        btnSendToApi.Enabled = false;
                        ChkSendAll.Checked = false;
                    });
                }
                else
                {
                    if ((!_varGlobals.GlobalSettingsFile || !_varGlobals.GlobalIsWebApiHealthy))
                    {
                        dgvOrdersSolvelin.Columns[PLU_COLUMN_NAME].ReadOnly = false;
                    }
                    else
                    {
                        dgvOrdersSolvelin.Columns[PLU_COLUMN_NAME].ReadOnly = true;
                    }
                    dgvOrdersSolvelin.ClearSelection();
                    btnSendToApi.Enabled = false;
                    ChkSendAll.Checked = false;
                }

				// Hides the splash screen after the timeInterval chosen above.
				await _subsFunctions.HideSplashScreenAsync(timeInterval);

			}



		}

        /// <summary>
        /// Fetches the menu details of every non-blank id, with at most maxConcurrency requests in
        /// flight, and returns all items in no set order. A duplicate id is fetched twice. An id
        /// whose request fails or throws is logged and contributes nothing. maxConcurrency must be
        /// positive: with 0 the first WaitAsync never completes.
        /// </summary>
        async Task<List<AssistDietMenuDetail>> FetchAllDetailsAsync(IEnumerable<string> ids, int maxConcurrency = 8)
		{
			var results = new ConcurrentBag<AssistDietMenuDetail>();
            // The semaphore is disposed only after WhenAll, so every task's Release runs while it
            // is still alive.
            using var sem = new SemaphoreSlim(maxConcurrency);
            var tasks = new List<Task>();

            foreach (var id in ids)
            {
                if (string.IsNullOrWhiteSpace(id)) continue;

                // Waiting before Task.Run makes the loop itself pause once maxConcurrency tasks
                // are running.
                await sem.WaitAsync();
                tasks.Add(Task.Run(async () =>
                {
                    try
                    {
                        var res = await _httpRequestsClient.GetDietMenuDetailsAsync(id).ConfigureAwait(false);

                        if (res.Success)
                        {
                           
                            var data = res.Data;

				            if (data is not null && data.Count >0)
				            {
				            	foreach (var item in res.Data!)
				            	{
				            	    results.Add(item);
				            	}
				            }
				        }
                    }
                    catch(Exception ex)
                    {
                        Log.Warning(ex, "No se pudo obtener detalle de DietMenuId={Id}", id);
                    }
                    finally
                    {
                        // Released in finally so a failed request still frees its slot. Without
                        // it, later ids would wait forever.
                        sem.Release();
                    }
                }));
            }
            await Task.WhenAll(tasks);
            return results.ToList();
        }


        private async Task SendOrderToPdv_v()
        {
            if (ChkSendAll.Checked && MessageBox.Show(
            "¿Estás seguro que deseas enviar TODAS las órdenes visibles?",
            "Confirmación de envio masivo",
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Warning)
            != DialogResult.Yes)
            { return; }
            _varGlobals.GlobalIsWebApiHealthy = true;
           
            
        }
        /// <summary>
        /// Waits 200 ms, then repaints the grid once a second for as long as ProcessingOrders stays
        /// set. It stops early if the form is disposed.
        /// </summary>
        private async Task SendOrderToPdv(bool showMsg = true)
        {
            await Task.Delay(200);

            while (_varGlobals.ProcessingOrders)
            {
                // BeginInvoke on a disposed control throws, so the call is made only while the
                // form is alive.
                if (!this.IsDisposed)
                {
                    // Esto pide ejecutar Refresh en el thread de UI
                    dgvOrdersSolvelin.BeginInvoke(
                        new Action(() => dgvOrdersSolvelin.Refresh())
                    );
                }

                if (this.IsDisposed)
                    break;

                await Task.Delay(1000);
            }
        }
   
        /// <summary>
        /// ClearSelection raises SelectionChanged, which disables the send button. The assignment
        /// after it must stay last so a checked box re-enables the button.
        /// </summary>
        private void chkSendAll_CheckedChanged(object sender, EventArgs e)
        {

            if (ChkSendAll.Checked == true)
            {
                dgvOrdersSolvelin.ClearSelection();
            }
            btnSendToApi.Enabled = ChkSendAll.Checked;
        }

        /// <summary>
        /// An exception escaping an async void handler would crash the UI message loop, so the
        /// load's exceptions are swallowed. "" loads every meal type.
        /// </summary>
        private async void BtnAll_Click(object sender, EventArgs e)
        {
            try
            {
                await StartUpAsync("");
            }
            catch{ }
        }

        /// <summary>
        /// Loads only the "DESAYUNO" orders. Errors are swallowed for the same reason as in
        /// BtnAll_Click.
        /// </summary>
        private async void btnBreakfast_Click(object sender, EventArgs e)
        {
            try { 
            await StartUpAsync("DESAYUNO");
        }catch{}
        }

        private async void BtnLunch_Click(object sender, EventArgs e)
        {
            try {
            await StartUpAsync("COMIDA");
            }catch{}
        }

        private async void btnDinning_Click(object sender, EventArgs e)
        {
            try {
            await StartUpAsync("CENA");
            }catch{}
        }

		/// <summary>
		/// Sends with the argument true. Errors are swallowed for the same async void reason.
		/// </summary>
		private async void btnSendToApi_Click(object sender, EventArgs e)
		{

			try
			{

				await SendToWebApiAsync(true);
			}
			catch { }
		}

		private void btnDietSheetPdf_Click(object sender, EventArgs e)
		{
			try
			{
				var rows = BuildDietSheetRows();


				if (rows.Count == 0)
				{
					MessageBox.Show("No hay órdenes cargadas para generar el reporte.", "Hojas de dietas", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}

				using var saveDialog = new SaveFileDialog
				{
					Title = "Generar hojas de dietas",
					Filter = "Documento PDF (*.pdf)|*.pdf",
					FileName = $"hojas_dietas_{DateTime.Now:yyyyMMdd_HHmmss}.pdf",
					InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
					AddExtension = true,
					DefaultExt = "pdf",
					OverwritePrompt = true
				};

				if (saveDialog.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}

				var report = new DietSheetPdfReport(
					DateTime.Today,
					string.IsNullOrWhiteSpace(lblMeal.Text) ? "TODOS" : lblMeal.Text.Trim(),
					rows);

				var exporter = new DietSheetPdfExporter();
				exporter.Generate(saveDialog.FileName, report);

				MessageBox.Show($"PDF generado correctamente:\n{saveDialog.FileName}", "Hojas de dietas", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error al generar reporte PDF de hojas de dietas.");
				MessageBox.Show($"No se pudo generar el PDF: {ex.Message}", "Hojas de dietas", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Obtiene desde la grilla solo los registros visibles de las órdenes para generar el reporte
		/// </summary>
		/// <returns></returns>
		private List<DietSheetPdfRow> BuildDietSheetRows()
		{
			var rows = new List<DietSheetPdfRow>();

			foreach (DataGridViewRow gridRow in dgvOrdersSolvelin.Rows)
			{
				// Skips the grid's new-row placeholder and rows hidden by the current filter.
				if (gridRow.IsNewRow || !gridRow.Visible)
				{
					continue;
				}
				rows.Add(new DietSheetPdfRow
					(
						GetGridCellText(gridRow, "Cuarto"),
						GetGridCellText(gridRow, "Nombre"),
						FormatReportDate(GetGridCellValue(gridRow, "fechanacimiento")), GetGridCellText(gridRow, "Edad"),
						GetGridCellText(gridRow, "Descripcion"),
						GetGridCellText(gridRow, "Condiciones"),
						GetFirstGridCellText(gridRow, "Alergias", "Alergia", "Allergies"),
						GetFirstGridCellText(gridRow, "EnfResponsable", "Responsable", "Enfermera")
					)
				);
			}

			// Numeric rooms come first, in numeric order, and non-numeric rooms after them. Ties
			// are broken by room text and then patient name, ignoring case. For example, "10",
			// "A1", "2" sort to 2, 10, A1.
			return rows
				.OrderBy(row => TryParseRoom(row.Room))
				.ThenBy(row => row.Room, StringComparer.OrdinalIgnoreCase)
				.ThenBy(row => row.PatientName, StringComparer.OrdinalIgnoreCase)
				.ToList();
		}

		/// <summary>
		/// A null, blank or non-numeric room gives int.MaxValue, so it sorts after every numeric
		/// room. For example, "101" gives 101.
		/// </summary>
		private static int TryParseRoom(string? room)
		{
			return int.TryParse(room, out var parsed) ? parsed : int.MaxValue;
		}

		/// <summary>
		/// A DateTime is formatted directly. Other values are parsed as text using the current
		/// culture. Unparsable text is returned unchanged, and null becomes "". In "dd/MM/yy", "/"
		/// prints the culture's date separator.
		/// </summary>
		private static string FormatReportDate(object? value)
		{
			if (value is DateTime dateTime)
			{
				return dateTime.ToString("dd/MM/yy");
			}

			var text = value?.ToString();
			if (!DateTime.TryParse(text, out var parsed))
			{
				return text ?? "";
			}
			return parsed.ToString("dd/MM/yy");
		}

		/// <summary>
		/// Returns the first non-blank value among several possible column names, and "" when none
		/// has one. Missing columns are treated as blank.
		/// </summary>
		private string GetFirstGridCellText(DataGridViewRow row, params string[] columnNames)
		{
			foreach (var columnName in columnNames)
			{
				var value = GetGridCellText(row, columnName);
				if (!string.IsNullOrWhiteSpace(value))
				{
					return value;
				}
			}

			return "";
		}

		/// <summary>
		/// Returns null for a column the orders grid lacks, because Cells[name] would throw. The
		/// row must belong to dgvOrdersSolvelin.
		/// </summary>
		private object? GetGridCellValue(DataGridViewRow row, string columnName)
		{
			if (!dgvOrdersSolvelin.Columns.Contains(columnName))
			{
				return null;
			}

			return row.Cells[columnName].Value;
		}

		private string GetGridCellText(DataGridViewRow row, string columnName)
		{
			return GetGridCellValue(row, columnName)?.ToString()?.Trim() ?? "";
		}

		private void dgvOrdersSolvelin_SelectionChanged(object sender, EventArgs e)
        {
            btnSendToApi.Enabled = dgvOrdersSolvelin.SelectedRows.Count > 0;
        }

        /// <summary>
        /// After a PLU cell edit, looks up the PLU in the catalog index and writes its description
        /// into the row. A PLU that is not in the catalog gets an empty description and a yellow
        /// row. The values go to both the grid cell and the bound DataRowView.
        /// </summary>
        private void dgvOrdersSolvelin_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
          

            if (e.RowIndex < 0) return;
            if (!string.Equals(
                    dgvOrdersSolvelin.Columns[e.ColumnIndex].Name,
                    PLU_COLUMN_NAME,
                    StringComparison.OrdinalIgnoreCase))
                return;

            var pluStr = dgvOrdersSolvelin.Rows[e.RowIndex].Cells[e.ColumnIndex].Value?.ToString()?.Trim();
            // The edit box starts with the formatted text, e.g. "20001(+1)": the "(+n)" that
            // CellFormatting adds is not part of the PLU.
            var extrasAt = pluStr?.IndexOf("(+") ?? -1;
            // Uses > 0, not >= 0, so a value that begins with "(+" is kept whole. For example,
            // "20001(+1)" becomes "20001".
            if (extrasAt > 0) pluStr = pluStr![..extrasAt].TrimEnd();
            string desc = string.Empty;
            DataRow? found=null;

            // False for a blank PLU, when the index has not been built, or when the PLU is not a
            // key.
            var exist = !string.IsNullOrEmpty(pluStr) && _varGlobals.idxCatPlus != null && _varGlobals.idxCatPlus.TryGetValue(pluStr, out found);

            if (exist)
            {
				// Uses Nombre_Largo when the catalog has it, otherwise the row's second field, and
				// "" for a row with one field.
				desc = !found!.Table.Columns.Contains("Nombre_Largo") ? found.ItemArray.Length <= 1 ? string.Empty : (found[1]?.ToString() ?? string.Empty) : (found["Nombre_Largo"]?.ToString() ?? string.Empty);
			}
            dgvOrdersSolvelin.Rows[e.RowIndex].Cells["desc"].Value = desc;
            dgvOrdersSolvelin.Rows[e.RowIndex].DefaultCellStyle.BackColor = exist ? dgvOrdersSolvelin.DefaultCellStyle.BackColor : Color.Yellow;

            // Writing through the DataRowView puts the trimmed PLU into the bound data, even
            // though the cell itself showed formatted text.
            if (dgvOrdersSolvelin.Rows[e.RowIndex].DataBoundItem is DataRowView rowView)
            {
                rowView[PLU_COLUMN_NAME] = pluStr ?? string.Empty;
                rowView["desc"] = desc;
                // A changed PLU replaces the day's list, so the send takes that single PLU.
                if (pluStr != _pluBeforeEdit && rowView.Row.Table.Columns.Contains("pluslist"))
                    rowView["pluslist"] = DBNull.Value;
            }

        }

        /// <summary>
        /// Needs both a settings file and a healthy API. The catalog is reset to an empty table
        /// before the fetch, so a fetch that throws leaves it empty rather than stale.
        /// </summary>
        async Task FetchPlus()
        {
            if (!_varGlobals.GlobalSettingsFile) { return; }
            if (!_varGlobals.GlobalIsWebApiHealthy) { return; }
			_varGlobals.DtCatPlus = new DataTable();
			try
			{
				_varGlobals.DtCatPlus = await _subsFunctions.FetchPlusCatalogAsync();

				_varGlobals.BsCatPlus.DataSource = _varGlobals.DtCatPlus;
				if (_varGlobals.DtCatPlus.Columns.Contains("id"))
				{
					_varGlobals.BsCatPlus.Sort = "Id ASC";
				}

			}
			catch (Exception ex)
			{
				Log.Warning("Error al leer Catalogo Plus - {ex}", ex.Message);
			}
		}
		/// <summary>
		/// Same pattern as FetchPlus for the diet catalog. Sorting by name is applied only when the
		/// column exists.
		/// </summary>
		async Task FetchDiets()
        {
			if (!_varGlobals.GlobalSettingsFile) { return; }
			if (!_varGlobals.GlobalIsWebApiHealthy) { return; }
			_varGlobals.DtCatDiets = new DataTable();
			try
			{
				_varGlobals.DtCatDiets = await _subsFunctions.FetchDietsCatalogAsync();

				_varGlobals.BsCatDiets.DataSource = _varGlobals.DtCatDiets;
				if (_varGlobals.DtCatDiets.Columns.Contains("dietname"))
				{
					_varGlobals.BsCatDiets.Sort = "DietName ASC";
				}

			}
			catch (Exception ex)
			{
				Log.Warning("Error al leer Catalogo Dietas - {ex}", ex.Message);
			}
		}
        /// <summary>
        /// Same pattern for the meal catalog. A failed fetch leaves DtCatMeals empty, so the next
        /// sync treats every meal name as new.
        /// </summary>
        async Task FetchMeals()
        {
			if (!_varGlobals.GlobalSettingsFile) { return; }
			if (!_varGlobals.GlobalIsWebApiHealthy) { return; }
			_varGlobals.DtCatMeals = new DataTable();
			try
			{
				_varGlobals.DtCatMeals = await _subsFunctions.FetchMealsCatalogAsync();

				_varGlobals.BsCatMeals.DataSource = _varGlobals.DtCatMeals;
				if (_varGlobals.DtCatMeals.Columns.Contains("mealname"))
				{
					_varGlobals.BsCatMeals.Sort = "MealName ASC";
				}

			}
			catch (Exception ex)
			{
				Log.Warning("Error al leer Catalogo Horarios de Comidas - {ex}", ex.Message);
			}
		}
	}
}
