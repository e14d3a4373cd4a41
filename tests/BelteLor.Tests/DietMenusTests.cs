/*
 * Drives the diet menu screens end to end on an app started through AppHarness: schedules on the
 * main form, the FrmDiets_v1 menu editor, the diet display, and the schedule data view with its
 * CSV export. Each step selects grid rows or calls a form handler and then waits a fixed delay so
 * the loads started by a selection can finish, and every result is confirmed through the harness's
 * API rather than the grids alone. The seeded data relied on holds menu id 1, MENU GENERAL, with
 * twelve diet and meal rows, and schedule id 1 running from 2020 through 2040. OpenEditorAsync,
 * SelectAsync and Cell are the helpers shared by the tests.
 */
using System.Data;
using BelteLor.Models;

namespace BelteLor.Tests;

public class DietMenusTests
{
    /// <summary>
    /// Convert.ToInt32 lets the cell match whatever numeric type the table holds, and First throws
    /// if no row has that id.
    /// </summary>
    private static DataGridViewRow Row(DataGridView grid, int scheduleId)
        => grid.Rows.Cast<DataGridViewRow>().First(r => Convert.ToInt32(r.Cells["DietMenuScheduleId"].Value) == scheduleId);

    [Fact]
    public void Schedules_AddRefusesOverlap_UpdateAndDelete()
    {
        Ui.Run(async () =>
        {
            using var app = await AppHarness.StartAsync();
            var form = await app.MainFormAsync();
            var menus = Ui.Field<DataGridView>(form, "dgvDietMenus");
            var dtpStart = Ui.Field<DateTimePicker>(form, "dtpStart");
            var dtpEnd = Ui.Field<DateTimePicker>(form, "dtpEnd");
            var grid = Ui.Field<DataGridView>(form, "dgvDietMenuSchedules");

            // The seeded schedule shows its own dates, also once a menu is picked for it.
            grid.ClearSelection();
            // The schedule row is selected before a menu is, so the menu's selection must not
            // replace the dates the schedule put in the pickers.
            Row(grid, 1).Selected = true;
            await SelectAsync(menus, _ => true);
            Assert.Equal((new DateTime(2020, 1, 1), new DateTime(2040, 12, 31)), (dtpStart.Value.Date, dtpEnd.Value.Date));

            // A range that overlaps the seeded schedule is refused and nothing is posted.
            await Ui.Handler(form, "btnNewDietMenuSchedule_Click");
            menus.Rows[0].Selected = true;
            // Waits for the menu selection to settle before the pickers are set, so the range
            // tested is the one typed here.
            await Task.Delay(500);
            dtpStart.Value = new DateTime(2030, 3, 1);
            dtpEnd.Value = new DateTime(2030, 3, 7);
            await Ui.Handler(form, "btnAddSchedule_Click");
            // The catalog still holds exactly the one seeded schedule.
            Assert.Single((await app.Api.GetDietMenuSchedulesCatalogAsync()).Data!);

            // The seeded schedule covers 2020..2040, so a new range must lie outside it. The menu
            // still highlighted from the refused one is picked again.
            await Ui.Handler(form, "btnNewDietMenuSchedule_Click");
            menus.Rows[0].Selected = true;
            await Task.Delay(500);
            dtpStart.Value = new DateTime(2041, 1, 5);
            dtpEnd.Value = new DateTime(2041, 1, 11);
            Ui.Field<TextBox>(form, "txbDietMenuScheduleName").Text = "ENERO 2041";
            await Ui.Handler(form, "btnAddSchedule_Click");

            var schedules = (await app.Api.GetDietMenuSchedulesCatalogAsync()).Data!;
            var added = Assert.Single(schedules, s => s.DietMenuScheduleName == "ENERO 2041");
            Assert.Equal(new DateTime(2041, 1, 5), added.StartDate.Date);
            // The added schedule has the picked start date and DietMenuId 1, the menu in row 0.
            Assert.Equal(1, added.DietMenuId);

            // Selecting the new schedule and changing its end updates it (selecting it also selects
            // its menu, which proposes a new name).
            grid.ClearSelection();
            Row(grid, added.DietMenuScheduleId).Selected = true;
            await Task.Delay(500);
            // With a stored schedule selected, the same add button saves a change, moving the end
            // from 11 to 20 January.
            dtpEnd.Value = new DateTime(2041, 1, 20);
            await Ui.Handler(form, "btnAddSchedule_Click");
            Assert.Equal(new DateTime(2041, 1, 20),
                (await app.Api.GetDietMenuSchedulesCatalogAsync()).Data!.Single(s => s.DietMenuScheduleId == added.DietMenuScheduleId).EndDate.Date);

            grid.ClearSelection();
            Row(grid, added.DietMenuScheduleId).Selected = true;
            await Task.Delay(500);
            Ui.Answer("Yes");
            await Ui.Handler(form, "btnDelDietMenuSchedule_Click");
            // After the confirmed delete, no schedule with the new id is left in the catalog.
            Assert.DoesNotContain((await app.Api.GetDietMenuSchedulesCatalogAsync()).Data!, s => s.DietMenuScheduleId == added.DietMenuScheduleId);

            // An update the service refuses (the schedule is gone there) keeps what was on screen.
            grid.ClearSelection();
            Row(grid, 1).Selected = true;
            await Task.Delay(500);
            // Schedule 1 is removed through the API and not through the form, so the save below
            // targets a schedule the service no longer has.
            Assert.True((await app.Api.DeleteDietMenuSchedulesCatalogAsync("1")).Success);
            await Ui.Handler(form, "btnAddSchedule_Click");
            // The label still reads 1, so the refused save left the form's state as it was.
            Assert.Equal("1", Ui.Field<Label>(form, "lblDietMenuScheduleId").Text);

            // A row whose dates are empty in the bound table takes the default week.
            var table = (DataTable)((BindingSource)grid.DataSource).DataSource;
            // The last three values are DBNull, so the row has no dates in the bound table.
            table.Rows.Add(99, "SIN FECHAS", 1, "MENU GENERAL", DBNull.Value, DBNull.Value, DBNull.Value);
            grid.ClearSelection();
            Row(grid, 99).Selected = true;
            // Empty dates fall back to today through today plus six, a seven-day span.
            Assert.Equal((DateTime.Today, DateTime.Today.AddDays(6)), (dtpStart.Value.Date, dtpEnd.Value.Date));
            form.Dispose();
        });
    }

    /// <summary>
    /// Resolves the editor from the harness services and shows it, then polls every 100 ms, up to
    /// 100 times (about ten seconds), until the menus grid has rows, and waits half a second more;
    /// if the menus never load it returns anyway and the caller's row lookups fail.
    /// </summary>
    internal static async Task<FrmDiets_v1> OpenEditorAsync(AppHarness app)
    {
        var frm = (FrmDiets_v1)app.Services.GetService(typeof(FrmDiets_v1))!;
        frm.Show();
        var menus = Ui.Field<DataGridView>(frm, "dgvDietMenus");
        for (var i = 0; i < 100 && menus.Rows.Count == 0; i++) await Task.Delay(100);
        await Task.Delay(500);
        return frm;
    }

    /// <summary>
    /// Clears the selection and selects the first matching row, then waits 800 ms for the work the
    /// selection starts; First throws when no row matches, so a missing row fails the step that
    /// needed it.
    /// </summary>
    internal static async Task SelectAsync(DataGridView grid, Func<DataGridViewRow, bool> which)
    {
        grid.ClearSelection();
        grid.Rows.Cast<DataGridViewRow>().First(which).Selected = true;
        await Task.Delay(800);
    }

    /// <summary>
    /// A null cell reads as an empty string, so the row predicates never throw on a missing value.
    /// </summary>
    private static string Cell(DataGridViewRow r, string column) => r.Cells[column].Value?.ToString() ?? "";

    [Fact]
    public void DayPlus_AddedOrderedAndSaved_GiveTheirPlusToThatDietAndMealsOrders()
    {
        Ui.Run(async () =>
        {
            using var app = await AppHarness.StartAsync();
            var frm = await OpenEditorAsync(app);
            // Three-letter lowercase English day name, the key form PlusByDay uses; Monday gives
            // "mon".
            var day = DateTime.Today.DayOfWeek.ToString().Substring(0, 3).ToLowerInvariant();
            await SelectAsync(Ui.Field<DataGridView>(frm, "dgvDietMenus"), r => Cell(r, "DietMenuName") == "MENU GENERAL");
            await SelectAsync(Ui.Field<DataGridView>(frm, "dgvDietMenuDetails"), r => Cell(r, "DietIdName") == "BLANDA" && Cell(r, "MealIdName") == "COMIDA");
            Ui.Call(frm, "ApplyDay", day);

            // The day's list is emptied, then filled from the catalog grid with one click each.
            var dayPlus = Ui.Field<DataGridView>(frm, "dgvDayPlus");
            // Reselects row 0 on each pass, because removal acts on the selected row.
            while (dayPlus.Rows.Count > 0)
            {
                dayPlus.ClearSelection();
                dayPlus.Rows[0].Selected = true;
                Ui.Call(frm, "RemoveSelectedRow");
            }
            var catalog = Ui.Field<DataGridView>(frm, "dgvPlus");
            // 10005 is clicked twice so the consolidation below has a duplicate to merge.
            foreach (var plu in new[] { "10005", "10009", "10005" })
            {
                await SelectAsync(catalog, r => r.Cells[0].Value?.ToString() == plu);
                Ui.Call(frm, "dgvPlus_CellClick", catalog, new DataGridViewCellEventArgs(0, catalog.SelectedRows[0].Index));
            }

            // The repeated PLU is consolidated into one line with quantity 2, then moved last.
            Ui.Call(frm, "btnConsolidateDay_Click", frm, EventArgs.Empty);
            // Two lines remain: 10005 with quantity 2, and 10009.
            Assert.Equal(2, dayPlus.Rows.Count);
            dayPlus.ClearSelection();
            dayPlus.Rows[0].Selected = true;
            // Row 0, the merged 10005, moves down one place, which puts 10009 first.
            Ui.Call(frm, "MoveSelectedRow", 1);
            // Where the decimal separator is a comma, "1,5" is one and a half.
            var culture = Thread.CurrentThread.CurrentCulture;
            // The finally block restores the previous culture even if the save throws.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-ES");
            try
            {
                // Row 0 is now 10009, so it takes 1.5 and 10005 keeps its 2.
                dayPlus.Rows[0].Cells["Qty"].Value = "1,5";
                await Ui.Handler(frm, "btnSaveDietDetail_Click", 2000);
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }

            var detail = (await app.Api.GetDietMenuDetailsAsync("1")).Data!.Single().Diets
                .Single(d => d.DietIdName == "BLANDA" && d.MealIdName == "COMIDA");
            var saved = detail.PlusByDay[day];
            // The saved order follows the grid, and LineOrder counts from 1 in that order.
            Assert.Equal(new[] { "10009", "10005" }, saved.Select(p => p.Plu));
            Assert.Equal((1.5m, 2m), (saved[0].Quantity, saved[1].Quantity));
            Assert.Equal(new[] { 1, 2 }, saved.Select(p => p.LineOrder));
            frm.Close();

            // Today's lunch orders of a BLANDA patient now take that list; its first PLU goes to the row.
            var main = await app.MainFormAsync();
            // The COMIDA orders are reloaded, so the BLANDA row must now show 10009, the first
            // saved PLU.
            await Ui.CallAsync(main, "StartUpAsync", "COMIDA", false);
            var orders = Ui.Field<DataGridView>(main, "dgvOrdersSolvelin");
            var row = orders.Rows.Cast<DataGridViewRow>().Single(r => Cell(r, "Descripcion") == "BLANDA");
            Assert.Equal("10009", Cell(row, "plu"));
            Assert.Equal("GELATINA", Cell(row, "desc"));
            main.Dispose();
        });
    }

    [Fact]
    public void MenuEditor_SavesANewMenu_AndDeletesItAfterConfirmation()
    {
        Ui.Run(async () =>
        {
            using var app = await AppHarness.StartAsync();
            var frm = await OpenEditorAsync(app);
            Ui.Call(frm, "btnNewDietMenu_Click", frm, EventArgs.Empty);
            Ui.Field<TextBox>(frm, "txbDietMenuName").Text = "MENU INVIERNO";
            Ui.Field<TextBox>(frm, "txbDietMenuDesc").Text = "Menu de temporada";
            await Ui.Handler(frm, "btnSaveDietMenu_Click");

            var created = Assert.Single((await app.Api.GetDietMenuAsync()).Data!, m => m.DietMenuName == "MENU INVIERNO");
            // The description typed in the editor must come back unchanged from the API.
            Assert.Equal("Menu de temporada", created.DietMenuDescription);

            // A diet row clicked, then another menu: the editor shows that menu's (no) diets.
            var menus = Ui.Field<DataGridView>(frm, "dgvDietMenus");
            var details = Ui.Field<DataGridView>(frm, "dgvDietMenuDetails");
            bool LiquidaCena(DataGridViewRow r) => Cell(r, "DietIdName") == "LIQUIDA" && Cell(r, "MealIdName") == "CENA";
            await SelectAsync(menus, r => Cell(r, "DietMenuName") == "MENU GENERAL");
            await SelectAsync(details, LiquidaCena);
            await SelectAsync(menus, r => Cell(r, "DietMenuName") == "MENU INVIERNO");
            // The new menu has no details, so switching to it must empty the grid even though a
            // detail row was selected before.
            Assert.Equal(0, details.Rows.Count);

            // "Borrar" drops a diet and meal; saved again as a new one, the menu stays selected.
            await SelectAsync(menus, r => Cell(r, "DietMenuName") == "MENU GENERAL");
            await SelectAsync(details, LiquidaCena);
            // The row is read before it is deleted, keeping its DietId and MealId so it can be
            // added back.
            var liquida = (await app.Api.GetDietMenuDetailsAsync("1")).Data!.Single().Diets.Single(d => d.DietIdName == "LIQUIDA" && d.MealIdName == "CENA");
            Ui.Answer("OK");
            await Ui.Handler(frm, "btnDelDietDetail_Click", 1500);
            Assert.DoesNotContain(details.Rows.Cast<DataGridViewRow>(), LiquidaCena);
            Ui.Call(frm, "btnNewDietDetail_Click", frm, EventArgs.Empty);
            Ui.Field<ComboBox>(frm, "cboDietId").SelectedValue = liquida.DietId;
            Ui.Field<ComboBox>(frm, "cboMealId").SelectedValue = liquida.MealId;
            var catalog = Ui.Field<DataGridView>(frm, "dgvPlus");
            await SelectAsync(catalog, r => r.Cells[0].Value?.ToString() == "10009");
            Ui.Call(frm, "dgvPlus_CellClick", catalog, new DataGridViewCellEventArgs(0, catalog.SelectedRows[0].Index));
            await Ui.Handler(frm, "btnSaveDietDetail_Click", 1500);
            var readded = (await app.Api.GetDietMenuDetailsAsync("1")).Data!.Single().Diets.Single(d => d.DietIdName == "LIQUIDA" && d.MealIdName == "CENA");
            // With no day applied, the one clicked PLU is saved under "mon".
            Assert.Equal("10009", Assert.Single(readded.PlusByDay["mon"]).Plu);
            // A save that went well empties the day's list for the next entry.
            Assert.Equal(0, Ui.Field<DataGridView>(frm, "dgvDayPlus").Rows.Count);

            // "Recargar" with a menu selected reloads the menus.
            await Ui.Handler(frm, "btnCatPlus_Click", 3000);
            // Two menus are listed: MENU GENERAL and the one just made.
            Assert.Equal(2, menus.Rows.Count);

            await SelectAsync(Ui.Field<DataGridView>(frm, "dgvDietMenus"), r => Cell(r, "DietMenuName") == "MENU INVIERNO");
            Ui.Answer("OK");
            await Ui.Handler(frm, "btnDelDietMenu_Click", 2500);
            Assert.DoesNotContain((await app.Api.GetDietMenuAsync()).Data!, m => m.DietMenuName == "MENU INVIERNO");
            // Only the new menu is gone, and the seeded one remains.
            Assert.Contains((await app.Api.GetDietMenuAsync()).Data!, m => m.DietMenuName == "MENU GENERAL");

            // Saved again under its deleted id, the menu is refused; its detail is not sent under
            // no menu, and the typed name stays for another try.
            Ui.Field<Label>(frm, "lblDietMenuId").Text = created.DietMenuId.ToString();
            Ui.Field<TextBox>(frm, "txbDietMenuName").Text = "MENU INVIERNO";
            await Ui.Handler(frm, "btnSaveDietMenu_Click");
            Assert.Equal("MENU INVIERNO", Ui.Field<TextBox>(frm, "txbDietMenuName").Text);
            frm.Close();
        });
    }

    [Fact]
    public void Duplicate_CopiesTheMenuWithAllItsDietsAndDays()
    {
        Ui.Run(async () =>
        {
            using var app = await AppHarness.StartAsync();
            var frm = await OpenEditorAsync(app);
            await SelectAsync(Ui.Field<DataGridView>(frm, "dgvDietMenus"), r => Cell(r, "DietMenuName") == "MENU GENERAL");
            // For the FrmDup dialog, the new name is typed and whichever of the three captions its
            // accept button has is clicked; any other dialog gives false.
            Ui.Answer(dialog =>
            {
                if (dialog is not FrmDup dup) return false;
                Ui.Field<TextBox>(dup, "txbNewName").Text = "MENU COPIA";
                return Ui.Click(dup, "Aceptar") || Ui.Click(dup, "OK") || Ui.Click(dup, "Ok");
            });
            await Ui.Handler(frm, "btnCopyDietMenu_Click", 4000);

            var copy = Assert.Single((await app.Api.GetDietMenuAsync()).Data!, m => m.DietMenuName == "MENU COPIA");
            var original = (await app.Api.GetDietMenuDetailsAsync("1")).Data!.Single().Diets;
            var copied = (await app.Api.GetDietMenuDetailsAsync(copy.DietMenuId.ToString())).Data!.Single().Diets;
            // The copy has as many diet rows as the source, and for each DietId and MealId pair
            // every day lists the same PLUs in the same order.
            Assert.Equal(original.Count, copied.Count);
            foreach (var diet in original)
            {
                var twin = copied.Single(d => d.DietId == diet.DietId && d.MealId == diet.MealId);
                foreach (var day in diet.PlusByDay.Keys)
                    Assert.Equal(diet.PlusByDay[day].Select(p => p.Plu), twin.PlusByDay[day].Select(p => p.Plu));
            }
            frm.Close();
        });
    }

    [Fact]
    public void RandomFill_FillsEveryEmptyDay_StartingWithABasePlu()
    {
        Ui.Run(async () =>
        {
            using var app = await AppHarness.StartAsync();
            // An empty menu is posted straight through the API, so every day the fill reaches
            // starts empty.
            var empty = (await app.Api.PostDietMenuAsync(new AssistDietMenu { DietMenuName = "MENU VACIO", DietMenuIsEnabled = 1 })).Data!.Single();
            app.Globals.GlobalDevMode = true;
            var frm = await OpenEditorAsync(app);
            await SelectAsync(Ui.Field<DataGridView>(frm, "dgvDietMenus"), r => Cell(r, "DietMenuName") == "MENU VACIO");
            // Each day may receive at most 3 PLUs.
            Ui.Field<TextBox>(frm, "txbRandomPlus").Text = "3";
            Ui.Answer("OK");
            await Ui.Handler(frm, "btnRandomPlus_Click", 3000);

            var catalog = (await app.Api.GetPlusCatalogAsync()).Data!.ToDictionary(p => p.Id);
            var diets = (await app.Api.GetDietMenuDetailsAsync(empty.DietMenuId.ToString())).Data!.Single().Diets;
            Assert.Equal(4 * 3, diets.Count);
            foreach (var list in diets.SelectMany(d => d.PlusByDay.Values))
            {
                // Each list holds 1 to 3 PLUs, and its first PLU has Mod "0" in the catalog.
                Assert.InRange(list.Count, 1, 3);
                Assert.Equal("0", catalog[list[0].Plu].Mod);
                // Every PLU is five digits starting with 0 to 8, and none starts with 9, 888, 889
                // or 89.
                Assert.All(list, p => Assert.Matches("^[0-8][0-9]{4}$", p.Plu));
                Assert.All(list, p => Assert.DoesNotMatch("^(9|888|889|89)", p.Plu));
            }
            frm.Close();
        });
    }

    [Fact]
    public void DeleteAll_AfterBothConfirmations_LeavesNoMenuDetailOrSchedule()
    {
        Ui.Run(async () =>
        {
            using var app = await AppHarness.StartAsync();
            app.Globals.GlobalDevMode = true;
            var frm = await OpenEditorAsync(app);
            Ui.Answer("OK");
            Ui.Answer("OK");
            Ui.Answer("OK");
            await Ui.Handler(frm, "btnCleanAll_Click", 3000);

            // Menus, details and schedules are all empty once the confirmations are given.
            Assert.Empty((await app.Api.GetDietMenuAsync()).Data!);
            Assert.Empty((await app.Api.GetDietMenuDetailsAsync()).Data!);
            Assert.Empty((await app.Api.GetDietMenuSchedulesCatalogAsync()).Data!);
            frm.Close();
        });
    }

    [Fact]
    public void DietasTab_SelectingAMenuProposesASchedule_AndShowsItsDietsByDay()
    {
        Ui.Run(async () =>
        {
            using var app = await AppHarness.StartAsync();
            var main = await app.MainFormAsync();
            await SelectAsync(Ui.Field<DataGridView>(main, "dgvDietMenus"), r => Cell(r, "DietMenuName") == "MENU GENERAL");

            var today = DateTime.Today;
            // Choosing a menu on the main form proposes a name from today to today plus six days,
            // formatted yyyy-MM-dd, and moves the end picker to the same last day.
            Assert.Equal($"MENU GENERAL del {today:yyyy-MM-dd} al {today.AddDays(6):yyyy-MM-dd}", Ui.Field<TextBox>(main, "txbDietMenuScheduleName").Text);
            Assert.Equal(today.AddDays(6), Ui.Field<DateTimePicker>(main, "dtpEnd").Value.Date);

            await Ui.Handler(main, "BtnShowDiet_Click");
            var display = Application.OpenForms.OfType<FrmDisplay>().Single();
            var diets = Ui.Field<DataGridView>(display, "dgvDietMenuDetails");
            // The display form lists all twelve diet and meal rows of the menu.
            Assert.Equal(12, diets.Rows.Count);
            await SelectAsync(diets, r => Cell(r, "DietIdName") == "DIABETICA" && Cell(r, "MealIdName") == "CENA");
            var mon = (await app.Api.GetDietMenuDetailsAsync("1")).Data!.Single().Diets
                .Single(d => d.DietIdName == "DIABETICA" && d.MealIdName == "CENA").PlusByDay["mon"];
            // Monday's PLUs appear joined by commas, and the name box shows the first PLU's name.
            Assert.Equal(string.Join(",", mon.Select(p => p.Plu)), Ui.Field<TextBox>(display, "txbMonPlu").Text);
            Assert.Equal(mon[0].PluName, Ui.Field<TextBox>(display, "txbMonPluName").Text);
        });
    }

    [Fact]
    public void ScheduleView_MarksIncompleteDaysAndUnknownPlus_AndExportsCsv()
    {
        Ui.Run(async () =>
        {
            using var app = await AppHarness.StartAsync();
            var detail = (await app.Api.GetDietMenuDetailsAsync("1")).Data!.Single();
            var liquida = detail.Diets.Single(d => d.DietIdName == "LIQUIDA" && d.MealIdName == "CENA");
            // Emptying Saturday makes the row incomplete, and 12345, which is not in the catalog,
            // makes Sunday invalid; only this diet is posted, and the other rows stay stored.
            liquida.PlusByDay["sat"] = new List<AssistDietMenuDetailDietPlus>();
            liquida.PlusByDay["sun"][0].Plu = "12345";
            detail.Diets = new List<AssistDietMenuDetailDiet> { liquida };
            Assert.True((await app.Api.PostDietMenuDetailAsync(detail)).Success);

            var main = await app.MainFormAsync();
            await Ui.Handler(main, "BtnShowDietMenuSchedule_Click", 3000);
            var view = Application.OpenForms.OfType<FrmData>().Single();
            var grid = Ui.Field<DataGridView>(view, "dgvDietMenuData");
            var sunday = grid.Rows.Cast<DataGridViewRow>().Single(r => r.DataBoundItem is DietMenuRow { Dieta: "LIQUIDA", Comida: "CENA" }).Cells["Sun"];
            // The Sunday cell holding the unknown PLU is painted Khaki.
            Assert.Equal(Color.Khaki, sunday.Style.BackColor);
            var path = Path.Combine(app.Root, "dietas.csv");
            Assert.True((bool)Ui.Call(view, "ExportGridAsCsvFunctional", path)!);

            var lines = File.ReadAllLines(path);
            // A header plus one line for each of the twelve rows.
            Assert.Equal(1 + 12, lines.Length);
            var row = lines.Single(l => l.Contains("LIQUIDA") && l.Contains("CENA"));
            Assert.Contains("INCOMPLETA+INVALIDA", row);
            Assert.Contains("12345", row);
            // Field 10 holds the status, and the other eleven rows read OK; Skip(1) leaves out the
            // header.
            Assert.Equal(11, lines.Skip(1).Count(l => l.Split(',')[10] == "OK"));
        });
    }

    [Fact]
    public void ScheduleView_SaveKeepsStoredDaysWhole_AndChecksTheRowsAFilterHides()
    {
        Ui.Run(async () =>
        {
            using var app = await AppHarness.StartAsync();
            // Serializes menu 1's stored detail, so the states before and after a save compare as
            // strings.
            async Task<string> Stored() => Newtonsoft.Json.JsonConvert.SerializeObject((await app.Api.GetDietMenuDetailsAsync("1")).Data);
            var main = await app.MainFormAsync();
            await Ui.Handler(main, "BtnShowDietMenuSchedule_Click", 3000);
            var view = Application.OpenForms.OfType<FrmData>().Single();

            // With nothing changed the days keep all their PLUs.
            var before = await Stored();
            var said = "";
            Ui.AnswerMessage(text => said = text);
            await Ui.CallAsync(view, "GuardarCambiosAsync");
            // A save with nothing changed leaves the stored JSON exactly as it was.
            Assert.Equal(before, await Stored());

            // An unknown PLU in a complete row, hidden by "solo incompletos", still stops the save.
            var detail = (await app.Api.GetDietMenuDetailsAsync("1")).Data!.Single();
            // Only NORMAL with DESAYUNO is posted back, now with an unknown first PLU on Monday.
            detail.Diets = detail.Diets.Where(d => d.DietIdName == "NORMAL" && d.MealIdName == "DESAYUNO").ToList();
            detail.Diets[0].PlusByDay["mon"][0].Plu = "12345";
            Assert.True((await app.Api.PostDietMenuDetailAsync(detail)).Success);
            // The view is reloaded so it reads the unknown PLU before the filter is turned on.
            await Ui.CallAsync(view, "LoadData");
            Ui.Field<CheckBox>(view, "chkSoloIncompletos").Checked = true;
            var withUnknown = await Stored();
            app.Globals.GlobalStartMinimized = false;
            Ui.AnswerMessage(text => said = text);
            await Ui.CallAsync(view, "GuardarCambiosAsync");
            Assert.Contains("12345", said);
            // The message names the unknown PLU, and the stored data is left as it was before the
            // save.
            Assert.Equal(withUnknown, await Stored());
        });
    }

    [Fact]
    public void DayPlus_UnknownPluIsWarnedBeforeSaving_AndDecliningSavesNothing()
    {
        Ui.Run(async () =>
        {
            using var app = await AppHarness.StartAsync();
            var frm = await OpenEditorAsync(app);
            await SelectAsync(Ui.Field<DataGridView>(frm, "dgvDietMenus"), r => Cell(r, "DietMenuName") == "MENU GENERAL");
            await SelectAsync(Ui.Field<DataGridView>(frm, "dgvDietMenuDetails"), r => Cell(r, "DietIdName") == "NORMAL" && Cell(r, "MealIdName") == "DESAYUNO");
            Ui.Call(frm, "ApplyDay", "mon");
            Ui.Field<TextBox>(frm, "txbDayPlu").Text = "12345";
            Ui.Field<Button>(frm, "btnAddDayPlu").PerformClick();
            // The add accepts 12345 into the day's list even though the catalog doesn't have it.
            Assert.Contains(Ui.Field<DataGridView>(frm, "dgvDayPlus").Rows.Cast<DataGridViewRow>(), r => Cell(r, "Plu") == "12345");

            var warning = "";
            Ui.Answer(dialog =>
            {
                // The warning is read from the dialog's private msgbox_text field, or an empty
                // string if that field is missing, and then No is clicked.
                warning = dialog.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.GetValue(dialog) as string ?? "";
                return Ui.Click(dialog, "No");
            });
            await Ui.Handler(frm, "btnSaveDietDetail_Click", 1500);

            Assert.Contains("no están en el catálogo", warning);
            var mon = (await app.Api.GetDietMenuDetailsAsync("1")).Data!.Single().Diets
                .Single(d => d.DietIdName == "NORMAL" && d.MealIdName == "DESAYUNO").PlusByDay["mon"];
            // Declining the warning means Monday is not saved with 12345.
            Assert.DoesNotContain(mon, p => p.Plu == "12345");
        });
    }
}
