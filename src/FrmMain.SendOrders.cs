/*
 * Builds one POS order per grid row of diet orders and posts them all to the web API in a single
 * bulk request, keeping an audit record of the send. Rows are read cell by cell, and their PLU is
 * checked against the catalog index in _varGlobals.idxCatPlus. Each order then gets either grouped
 * principal and modifier lines from the row's bound plus list, or one fallback line priced from
 * the catalog. The audit store must be called in order: StartBulkSendAsync before the POST, then
 * CompleteBulkSendAsync after it, or FailBulkSendAsync from the catch. The _sending flag and the
 * _varGlobals health and error fields are shared with code outside this method.
 */
using Serilog;
using BelteLor.Classes;
using BelteLor.Common;
using System.Data;
using System.Text;

namespace BelteLor;

/// <summary>
/// Pantalla principal de órdenes: DataGridView, envío a POS, PDF y mantenimiento.
/// </summary>
public partial class FrmMain : Form
{
    /// <summary>
    /// Envía las órdenes seleccionadas (o todas las visibles) al API del PDV en un solo lote
    /// y registra la auditoría del envío con StartBulkSendAsync + CompleteBulkSendAsync.
    /// </summary>
    private async Task SendToWebApiAsync(bool showMsg)
    {
        // Interlocked.Exchange returns the previous value, so a second call while a send is
        // running returns at once. This return is outside the try, so it leaves the button, cursor
        // and flag of the running send untouched.
        if (Interlocked.Exchange(ref _sending, 1) == 1) return;

        try
        {
            // The button and cursor are restored in the finally, including on the early returns
            // inside this try.
            btnSendToApi.Enabled = false;
            Cursor = Cursors.WaitCursor;

            // Confirmation is asked only for an interactive send-all. Declining returns, and the
            // finally still resets the UI and the flag.
            if (showMsg && ChkSendAll.Checked)
            {
                if (MessageBox.Show("¿Estás seguro que deseas enviar TODAS las órdenes visibles?",
                                    "Confirmación de envio masivo",
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Warning) != DialogResult.Yes)
                    return;
            }

            // The flag is set healthy before sending. The catch reads it again to choose between
            // the "API not available" message and the generic error message.
            _varGlobals.GlobalIsWebApiHealthy = true;
            // Stays null until StartBulkSendAsync returns, so a failure before that point reaches
            // FailBulkSendAsync with a null id.
            long? auditBatchId = null;
            try
            {
                // Send-all takes every grid row except the new-row placeholder. Otherwise only the
                // selected rows are taken.
                var gridRows = ChkSendAll.Checked
                    ? dgvOrdersSolvelin.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).ToList()
                    : dgvOrdersSolvelin.SelectedRows.Cast<DataGridViewRow>().ToList();

                // With no rows there is no audit record and no request.
                if (gridRows.Count == 0) return;

                var orders = new List<OrderTicket>();

                foreach (var row in gridRows)
                {
                    string room = Convert.ToString(row.Cells["Cuarto"].Value) ?? string.Empty;
                    string dateOrder = Convert.ToString(row.Cells["Fecha"].Value) ?? string.Empty;
                    string hourOrder = Convert.ToString(row.Cells["Hora"].Value) ?? string.Empty;
                    string patient = Convert.ToString(row.Cells["Nombre"].Value) ?? string.Empty;
                    string birthdate = string.Empty;
                    object? fnCell = row.Cells["FechaNacimiento"].Value;
                    // A DateTime cell is formatted directly. Other non-null values are parsed with
                    // DateTime.TryParse, and a value that does not parse leaves the birthdate
                    // empty.
                    if (fnCell is DateTime dtFn)
                        birthdate = dtFn.ToString("yyyy-MM-dd");
                    else if (fnCell != null && fnCell != DBNull.Value && DateTime.TryParse(fnCell.ToString(), out var parsedFn))
                        birthdate = parsedFn.ToString("yyyy-MM-dd");
                    string age = Convert.ToString(row.Cells["Edad"].Value) ?? string.Empty;
                    string sex = Convert.ToString(row.Cells["Sexo"].Value) ?? string.Empty;
                    string record = Convert.ToString(row.Cells["Expediente"].Value) ?? string.Empty;
                    string foodType = Convert.ToString(row.Cells["TipoAlimento"].Value) ?? string.Empty;
                    string description = Convert.ToString(row.Cells["Descripcion"].Value) ?? string.Empty;
                    string conditions = Convert.ToString(row.Cells["Condiciones"].Value) ?? string.Empty;
                    string plu = Convert.ToString(row.Cells[PLU_COLUMN_NAME].Value) ?? string.Empty;
                    string desc = Convert.ToString(row.Cells["desc"].Value) ?? string.Empty;

                    // The plus list comes from the "pluslist" column of the bound DataRow. Unbound
                    // rows get null and end up on the single fallback line.
                    List<AssistDietMenuDetailDietPlus>? plusAppliedSource = row.DataBoundItem is DataRowView drv
                        ? drv.Row.Field<List<AssistDietMenuDetailDietPlus>>("pluslist")
                        : null;
                    // These four checks skip the row silently, and a skipped row adds no order: a
                    // blank PLU, no catalog index, a PLU missing from the index, or a DBNull in
                    // the first catalog column.
                    if (string.IsNullOrWhiteSpace(plu)) continue;
                    if (_varGlobals.idxCatPlus is null) continue;
                    if (!_varGlobals.idxCatPlus.TryGetValue(plu, out DataRow? dr)) continue;
                    if (dr?[0] is DBNull) continue;

                    // Tiempo de alimento derivado del comentario (cuando aplica)
                    string pt = foodType?.ToUpper() ?? string.Empty;
                    if (pt == "TODO EL DIA" || pt == "TODO EL DÍA" || pt == "COLACION")
                        foodType = _varGlobals.GlobalStartupMeal;

                    // One ticket per row, keyed by the room value.
                    OrderTicket order = new()
                    {
                        Order = room,
                        OpenStatus = "1",
                        OrderType = "ORDEN ASSIST",
                        SalesType = _salesType,
                        Production = true,
                        Terminal = _terminal,
                        Server = _server,
                        OrderName = patient
                    };

                    // The catalog row supplies the description from column 1 and the base price
                    // from column 3. A DBNull price becomes 0.
                    desc = dr?[1]?.ToString()!;

                    decimal basePrice = dr?[3] is DBNull ? 0m : Convert.ToDecimal(dr?[3]);

                    PluOrder entrada = new()
                    {
                        Plu = plu,
                        Description = desc,
                        Quantity = 1m,
                        UnitPrice = basePrice,
                        SubTotal = basePrice,
                        Tax = 0m,
                        TaxTable = "0"
                    };

                    // These two lines carry text only, with no PLU or price. They are attached
                    // either to principal lines or to the fallback line.
                    SubPlus subComentario = new() { Description = $"{foodType.TrimEnd()} - {description.TrimEnd()} - {conditions.TrimEnd()}" };
                    SubPlus subInfoPaciente = new() { Description = $"{patient.TrimEnd()} - {birthdate.TrimEnd()} - {age.TrimEnd()} - {sex.TrimEnd()} - {record.TrimEnd()}" };

                    // Later edits, such as clearing IsMod, act on the list returned here.
                    List<AssistDietMenuDetailDietPlus> filteredPlus = plusAppliedSource is not null
                        ? PlusCompat.CloneList(plusAppliedSource)
                        : new List<AssistDietMenuDetailDietPlus>();

                    // With modifiers disabled, null entries and every modifier are dropped, so
                    // each remaining item becomes a principal with no children.
                    if (!_varGlobals.GlobalUseMods && filteredPlus.Count > 0)
                    {
                        filteredPlus = filteredPlus.Where(p => p != null && !p.IsMod).ToList();
                    }

                    if (filteredPlus.Count > 0)
                    {
                        if (_varGlobals.GlobalUseMods && filteredPlus.Count > 0)
                        {
                            bool allAreMods = filteredPlus.All(p => p.IsMod);
                            if (allAreMods)
                            {
                                // When every item is a modifier, the first one is promoted so the
                                // grouping below has a head line.
                                filteredPlus[0].IsMod = false;
                            }
                        }

                        // Each non-modifier starts a new group, and the modifiers after it become
                        // its children. For example, [A, m1, m2, B, m3] gives (A,[m1,m2]) and
                        // (B,[m3]). A leading modifier with no principal before it becomes the
                        // principal itself: [m1, m2, A] gives (m1,[m2]) and (A,[]).
                        var groups = new List<(AssistDietMenuDetailDietPlus Principal, List<AssistDietMenuDetailDietPlus> Children)>();
                        AssistDietMenuDetailDietPlus? currentPrincipal = null;
                        var currentChildren = new List<AssistDietMenuDetailDietPlus>();

                        foreach (AssistDietMenuDetailDietPlus p in filteredPlus)
                        {
                            if (!p.IsMod)
                            {
                                if (currentPrincipal is not null)
                                {
                                    groups.Add((currentPrincipal!, currentChildren));
                                    // A new list is created rather than cleared, because the tuple
                                    // just added holds a reference to the old one.
                                    currentChildren = new List<AssistDietMenuDetailDietPlus>();
                                }
                                currentPrincipal = p;
                            }
                            else
                            {
                                if (currentPrincipal is null)
                                {
                                    currentPrincipal = p;
                                }
                                else
                                {
                                    currentChildren.Add(p);
                                }
                            }
                        }

                        // Flushes the final group, which the loop never closes.
                        if (currentPrincipal is not null)
                            groups.Add((currentPrincipal!, currentChildren));

                        int totalGroups = groups.Count;
                        int gi = 0;
                        foreach (var (Principal, Children) in groups)
                        {
                            gi++;
                            // gi counts every group, including those skipped on the next line, so
                            // isLastGroup means last by position in groups.
                            bool isLastGroup = gi == totalGroups;
                            if (string.IsNullOrWhiteSpace(Principal.Plu)) continue;

                            string displayName = !string.IsNullOrWhiteSpace(Principal.PluName) ? Principal.PluName : desc;
                            // A zero or negative quantity is sent as 1. The subtotal is the unit
                            // price from GetPluPrice times the quantity, for example 2 × 35.50 = 71.00. Tax
                            // is always zero.
                            decimal qty = Principal.Quantity <= 0 ? 1 : Principal.Quantity;
                            // GetPluPrice also returns a catalog name. That name is used only when
                            // both PluName and the row description are blank.
                            decimal unitPrice = GetPluPrice(Principal.Plu, out string? fallbackName);
                            if (string.IsNullOrWhiteSpace(displayName)) displayName = fallbackName!;

                            PluOrder principalPlu = new()
                            {
                                Plu = Principal.Plu,
                                Description = displayName,
                                Quantity = qty,
                                UnitPrice = unitPrice,
                                SubTotal = unitPrice * qty,
                                Tax = 0m,
                                TaxTable = "0"
                            };

                            List<SubPlus> subList = new();
                            foreach (AssistDietMenuDetailDietPlus child in Children)
                            {
                                if (string.IsNullOrWhiteSpace(child.Plu)) continue;
                                decimal childQty = child.Quantity <= 0 ? 1 : child.Quantity;
                                decimal childUnit = GetPluPrice(child.Plu, out string? childName);
                                // The child name falls back from PluName, to the catalog name, to
                                // the PLU code itself.
                                string childDisplay = string.IsNullOrWhiteSpace(child.PluName) ? childName?.ToString() ?? child.Plu : child.PluName;
                                subList.Add(new SubPlus
                                {
                                    Plu = child.Plu,
                                    Description = childDisplay,
                                    Quantity = childQty,
                                    UnitPrice = childUnit,
                                    SubTotal = childUnit * childQty,
                                    Tax = 0m,
                                    TaxTable = "0"
                                });
                            }

                            // With per-PLU client info on, every principal gets the patient and
                            // comment lines. Otherwise only the last group does. In both cases
                            // these lines come after the priced children.
                            if (_useDietClientPerPlu || isLastGroup)
                            {
                                subList.Add(subInfoPaciente);
                                subList.Add(subComentario);
                            }

                            principalPlu.SubPlus = subList;
                            (order.Plus ??= new List<PluOrder>()).Add(principalPlu);
                        }

                        // If no group produced a line, for example when every principal had a
                        // blank Plu, the row falls through to the fallback line.
                        if (order.Plus != null && order.Plus.Count > 0)
                        {
                            orders.Add(order);
                            continue;
                        }
                    }

                    // Fallback si no hubo componentes válidos tras filtrar
                    entrada.SubPlus = new List<SubPlus>(2) { subInfoPaciente, subComentario };
                    // The fallback sends the catalog PLU with quantity 1 at the base price,
                    // followed by the patient and comment lines.
                    order.Plus = new List<PluOrder>(1) { entrada };

                    orders.Add(order);
                } // foreach orders

                // If every row was skipped, no audit record is created and nothing is posted.
                if (orders.Count == 0) return;

                // Envío en granel: se crea la fila de auditoría, se envía el lote y se registra la respuesta.
                auditBatchId = await _orderAuditStore.StartBulkSendAsync(orders);

                ApiResult<HttpRequestsClient.BulkResponse<OrderTicket>?> r =
                    await _httpRequestsClient.PostOrdersBulkAsync(orders);

                // Completion is recorded with the whole result, whether it succeeded or not.
                await _orderAuditStore.CompleteBulkSendAsync(auditBatchId, r);

                if (r.Success && r.Data is not null)
                {
                    int succeeded = r.Data.Succeeded;
                    int failed = r.Data.Failed;

                    // Entries whose Status is not 200 are listed by their Index in the batch,
                    // together with the API's message.
                    var errores = r.Data.Results.Where(rr => rr.Status != 200).ToList();

                    var sb = new StringBuilder();
                    sb.AppendLine($"Órdenes enviadas correctamente: {succeeded}");
                    sb.AppendLine($"Órdenes fallidas: {failed}");

                    if (errores.Count > 0)
                    {
                        sb.AppendLine("Detalles de fallas:");
                        foreach (var err in errores)
                            sb.AppendLine($"- Orden #{err.Index}: {err.Message}");
                    }

                    // The summary is built every time but shown only for an interactive send when
                    // GlobalSendOrders is off.
                    if (showMsg && !_varGlobals.GlobalSendOrders)
                        MessageBox.Show(sb.ToString(), "Resultado de envío", MessageBoxButtons.OK, MessageBoxIcon.Information);

                }
                else if (showMsg && !_varGlobals.GlobalSendOrders)
                {
                    MessageBox.Show("No se recibió respuesta válida del API.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the block ends here, including ones from StartBulkSendAsync
                // or CompleteBulkSendAsync. If FailBulkSendAsync throws, its exception leaves the
                // method, but the finally still runs.
                await _orderAuditStore.FailBulkSendAsync(auditBatchId, ex);

                if (!_varGlobals.GlobalIsWebApiHealthy)
                {
                    string msgApi = _varGlobals.GlobalHttpErrorMessage ?? "Error desconocido";

                    if (showMsg && !_varGlobals.GlobalSendOrders)
                        MessageBox.Show($"API PDV no disponible ( {_varGlobals.GlobalHttpErrorCode} ): {msgApi}",
                                        "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    // The error code and message are logged as structured Serilog properties.
                    Log.Error(ex, "API PDV no disponible ( {VarGlobalsGlobalHttpErrorCode} ): {Msg}",
                              _varGlobals.GlobalHttpErrorCode, msgApi);
                }
                else
                {
                    if (showMsg && !_varGlobals.GlobalSendOrders)
                        MessageBox.Show($"Error en envio de ordenes a Pdv - {ex.Message}");

                    Log.Error(ex, "Error en envio de ordenes a Pdv - {ex}", ex.Message);
                }
            }
        }
        finally
        {
            Cursor = Cursors.Default;
            btnSendToApi.Enabled = true;
            // Clearing the flag last lets the next send start only after the UI has been restored.
            Interlocked.Exchange(ref _sending, 0);
        }
    }
}
