/*
 * Fills a diet menu's PLU assignments at random and saves them through the HTTP client. The button
 * handler checks that a menu is selected and that the PLU catalog is loaded, then builds three
 * candidate PLU pools from the current filter. It walks every diet × meal pair from the two combo
 * boxes, starting from the menu's stored detail when one exists. With the force box checked, every
 * weekday gets a fresh random list; otherwise only days with no PLUs are filled. Pairs that gained
 * a list are posted in one request, then the details are fetched again and the grid is rebound.
 */
using System.Data;
using BelteLor.Common;

namespace BelteLor;

public partial class FrmDiets_v1 : Form
{
    /// <summary>
    /// Case-insensitive map from meal name to a rank of 1 to 3, so "cena" and "CENA" both give 3.
    /// </summary>
    private static readonly Dictionary<string, int> MealOrder =
        new(StringComparer.OrdinalIgnoreCase)
        {
            { "DESAYUNO", 1 },
            { "COMIDA", 2 },
            { "CENA", 3 }
        };

    /// <summary>
    /// The same three meal names, in the rank order of MealOrder.
    /// </summary>
    private static readonly string[] _continueMeals = new[] { "DESAYUNO", "COMIDA", "CENA" };


    /// <summary>
    /// As an async void event handler, all work sits inside the try so that exceptions are logged
    /// and shown here instead of escaping to the message loop.
    /// </summary>
    private async void btnRandomPlus_Click(object sender, EventArgs e)
    {
        try
        {
            // Skips the run while another load is in progress; this return still passes through
            // finally, which resets the cursor and re-enables the controls.
            if (_isLoading || _isLoadingDetails) return;

            // The menu id comes from the label text, so empty or non-numeric text stops here.
            if (string.IsNullOrWhiteSpace(lblDietMenuId.Text) ||
                !int.TryParse(lblDietMenuId.Text, out var dietMenuId))
            {
                MessageBox.Show("Selecciona primero un Menú de Dieta.", "Atención",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (_varGlobals.DtCatPlus == null || _varGlobals.DtCatPlus.Rows.Count == 0)
            {
                // The catalog is loaded on first use and checked again afterwards, because the
                // fetch can still leave it empty.
                await FetchPlus();

                if (_varGlobals.DtCatPlus == null || _varGlobals.DtCatPlus.Rows.Count == 0)
                {
                    MessageBox.Show("No hay PLUs disponibles en el catálogo.", "Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            var useMods = _varGlobals.GlobalUseMods;
            var filter = txbPluFilterRoot.Text?.Trim();

            // Three pools are built: base PLUs with a price above 0, base PLUs of any price, and,
            // when mods are on, all PLUs. With mods off, the third pool is the second one. Each
            // pool must be non-empty.
            var candidatesBaseWithPrice = GetCandidatePluIds(filter, onlyBase: true, requirePrice: true);
            if (candidatesBaseWithPrice.Count == 0)
            {
                MessageBox.Show("No hay PLUs BASE (Mod=0) con precio mayor a 0 válidos según el filtro actual.",
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            var candidatesBaseAny = GetCandidatePluIds(filter, onlyBase: true, requirePrice: false);
            if (candidatesBaseAny.Count == 0)
            {
                MessageBox.Show("No hay PLUs BASE (Mod=0) válidos para asignar según el filtro actual.",
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            var candidatesMods = useMods
                ? GetCandidatePluIds(filter, onlyBase: false, requirePrice: false)
                : candidatesBaseAny;

            if (candidatesMods.Count == 0)
            {
                MessageBox.Show("No hay PLUs válidos para asignar según el filtro actual.",
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            var days = new[] { "mon", "tue", "wed", "thu", "fri", "sat", "sun" };

            // These controls stay disabled during generation and the post, and finally turns them
            // back on.
            btnRandomPlus.Enabled = false;
            chkForceRandom.Enabled = false;
            Cursor = Cursors.WaitCursor;

            var existingMenu = _varGlobals.LstDietMenusDetails
                .FirstOrDefault(d => d.DietMenuId == dietMenuId);

            // Indexes stored rows by (DietId, MealId) and is null when the menu has no stored
            // details. A duplicate pair makes ToDictionary throw, which the catch below reports.
            var existing = existingMenu?.Diets
                ?.ToDictionary(d => (d.DietId, d.MealId));

            // Every item of the diet and meal combo boxes is read through their ValueMember and
            // DisplayMember columns. Their cross product decides which pairs are considered.
            var dietOptions = cboDietId.Items.Cast<DataRowView>()
                .Select(dr => new
                {
                    Id = Convert.ToInt32(dr[cboDietId.ValueMember]),
                    Name = dr[cboDietId.DisplayMember]?.ToString() ?? string.Empty
                })
                .ToList();

            var mealOptions = cboMealId.Items.Cast<DataRowView>()
                .Select(dr => new
                {
                    Id = Convert.ToInt32(dr[cboMealId.ValueMember]),
                    Name = dr[cboMealId.DisplayMember]?.ToString() ?? string.Empty
                })
                .ToList();

            var details = new List<AssistDietMenuDetailDiet>();

            foreach (var d in dietOptions)
            {
                foreach (var m in mealOptions)
                {
                    AssistDietMenuDetailDiet detail;

                    if (existing != null &&
                        existing.TryGetValue((d.Id, m.Id), out var exists))
                    {
                        // A stored pair keeps its Id and names, so the post refers to that record
                        // rather than adding a new one.
                        detail = new AssistDietMenuDetailDiet
                        {
                            Id = exists.Id,
                            DietId = exists.DietId,
                            DietIdName = exists.DietIdName,
                            MealId = exists.MealId,
                            MealIdName = exists.MealIdName,
                            PlusByDay = PlusCompat.ClonePlus(exists.PlusByDay)
                        };
                    }
                    else
                    {
                        detail = new AssistDietMenuDetailDiet
                        {
                            DietId = d.Id,
                            DietIdName = d.Name,
                            MealId = m.Id,
                            MealIdName = m.Name,
                            PlusByDay = new Dictionary<string, List<AssistDietMenuDetailDietPlus>>(StringComparer.OrdinalIgnoreCase)
                        };
                    }

                    // Sets the upper bound of PLUs per day. Text that fails to parse leaves 0, and
                    // Next(1, 1) returns 1, so each day then gets a single draw. With "3", counts
                    // range from 1 to 3.
                    int.TryParse(txbRandomPlus.Text.Trim(), out var rangeMax);

                    PlusCompat.EnsureAllDays(detail.PlusByDay);

                    var changed = false;

                    if (chkForceRandom.Checked)
                    {
                        foreach (var day in days)
                        {
                            // Each day draws its own count.
                            var count = _random.Next(1, rangeMax + 1);
                            var pluIds = PickRandomPluForDay(count, useMods,
                                candidatesBaseWithPrice,
                                candidatesBaseAny,
                                candidatesMods);

                            // An empty pick leaves the day as it was and does not mark the pair
                            // changed.
                            if (pluIds.Count == 0)
                                continue;

                            var list = new List<AssistDietMenuDetailDietPlus>(pluIds.Count);
                            for (var i2 = 0; i2 < pluIds.Count; i2++)
                            {
                                var plu = pluIds[i2];
                                // The first line of a day is never a modifier; later lines are
                                // modifiers only when mods are on and IsPluMod says so. LineOrder
                                // is 1-based, so three picks give 1, 2, 3.
                                var isMod = useMods && i2 > 0 && IsPluMod(plu);

                                list.Add(new AssistDietMenuDetailDietPlus
                                {
                                    Id = null,
                                    LineOrder = i2 + 1,
                                    Plu = plu,
                                    Quantity = 1m,
                                    PluName = LookupPluName(plu),
                                    IsMod = isMod
                                });
                            }

                            detail.PlusByDay[day] = list;
                            changed = true;
                        }

                        // A pair is sent only if at least one of its days got a new list.
                        if (changed)
                            details.Add(detail);
                    }
                    else
                    {
                        // A day counts as missing when its key is absent or its list is null or
                        // empty. Days that already hold any PLU are left untouched.
                        var missingDays = days
                            .Where(dayKey =>
                                !detail.PlusByDay.TryGetValue(dayKey, out var ex)
                                || ex == null || ex.Count == 0)
                            .ToList();

                        if (missingDays.Count == 0)
                            continue;

                        foreach (var day in missingDays)
                        {
                            var count = _random.Next(1, rangeMax + 1);
                            var pluIds = PickRandomPluForDay(count, useMods,
                                candidatesBaseWithPrice,
                                candidatesBaseAny,
                                candidatesMods);

                            if (pluIds.Count == 0)
                                continue;

                            var list = new List<AssistDietMenuDetailDietPlus>(pluIds.Count);
                            for (var i2 = 0; i2 < pluIds.Count; i2++)
                            {
                                var plu = pluIds[i2];
                                var isMod = useMods && i2 > 0 && IsPluMod(plu);

                                list.Add(new AssistDietMenuDetailDietPlus
                                {
                                    Id = null,
                                    LineOrder = i2 + 1,
                                    Plu = plu,
                                    Quantity = 1m,
                                    PluName = LookupPluName(plu),
                                    IsMod = isMod
                                });
                            }

                            detail.PlusByDay[day] = list;
                            changed = true;
                        }

                        if (changed)
                            details.Add(detail);
                    }
                }
            }

            // Reached when no pair changed, for example on a non-forced run over a menu whose days
            // are all filled.
            if (details.Count == 0)
            {
                MessageBox.Show("No hay días vacíos para rellenar con PLUs (o no se pudo generar por reglas).",
                    "Información", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Only the changed pairs are posted, all in a single request for the menu.
            var request = new AssistDietMenuDetail
            {
                DietMenuId = dietMenuId,
                DietMenuIdName = txbDietMenuName.Text,
                Diets = details
            };

            var result = await _httpRequestsClient
                .PostDietMenuDetailAsync(request);

            if (!result.Success)
            {
                MessageBox.Show("Error al grabar PLUs aleatorios: " + result.StatusCode,
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Reloads the details and reruns the selection handler so the grids show what was
            // saved.
            await FetchDietMenuDetails();
            dgvDietMenus_SelectionChanged(dgvDietMenus, EventArgs.Empty);

            MessageBox.Show("PLUs aleatorios generados y guardados.", "OK",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            // The error is always logged; the dialog is suppressed when the app was started
            // minimized.
            Serilog.Log.Error(ex, "Error al generar PLUs aleatorios - {ex}", ex.Message);

            if (!_varGlobals.GlobalStartMinimized)
            {
                MessageBox.Show($"Error al generar PLUs aleatorios: {ex.Message}",
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        finally
        {
            // Runs on every exit, including early returns and exceptions.
            Cursor = Cursors.Default;
            btnRandomPlus.Enabled = true;
            chkForceRandom.Enabled = true;
        }
    }
    
    /// <summary>
    /// True when any row other than the new-entry row holds a trimmed 5-character PLU that is not
    /// flagged as a mod. A Mod cell that is null or not a bool counts as not a mod, so "12345" with
    /// an empty Mod cell returns true.
    /// </summary>
    private bool ExistsPlusInAnyGridCell()
        => dgvDayPlus.Rows.Cast<DataGridViewRow>()
            .Where(r => !r.IsNewRow)
            .Any(r =>
            {
                var plu = Convert.ToString(r.Cells["Plu"].Value)?.Trim() ?? "";
                if (plu.Length != 5)
                    return false;

                return !(r.Cells["Mod"].Value is bool isMod && isMod);
            });
    
    /// <summary>
    /// A pure prefix test: "89123" and "88812" match, while "88712" does not.
    /// </summary>
    private static bool IsModPluPrefix(string id)
    {
        // Robusto para cualquier longitud real que tengas
        return id.StartsWith("888") ||
               id.StartsWith("889") ||
               id.StartsWith("89") ||
               id.StartsWith("9");
    }
    
    /// <summary>
    /// Only the trimmed text "1" yields 1; DBNull (which converts to an empty string), "0" and
    /// "true" all yield 0.
    /// </summary>
    private static int ModFlagFrom(DataRow r)
        => Convert.ToString(r["Mod"])?.Trim() == "1" ? 1 : 0;

    private static decimal PrecioFrom(DataRow r)
    {
        // A DBNull price reads as 0m; any other value goes through Convert.ToDecimal.
        var v = r["Precio1"];
        return v != DBNull.Value ? Convert.ToDecimal(v) : 0m;
    }

}
