/*
 * Drives the main form as a user would, through AppHarness and the Ui helpers, which call private
 * handlers and read private fields by name. Dialog answers are queued before the handler that
 * opens the dialog. The tests cover loading a meal's orders with the day's PLUs and saving a
 * snapshot, editing and looking up PLU cells, sending selected rows and reading them back in the
 * audit viewer, writing the diet sheet PDF, and reading a saved snapshot back. OtherPatientsSeed
 * writes a modified copy of the default seed for the test that needs other patients. TodaysList
 * reads the expected PLUs from the API rather than hard-coding them.
 */
using System.Data;
using BelteLor.Models;
using Newtonsoft.Json.Linq;

namespace BelteLor.Tests;

public class OrdersTests
{
    /// <summary>The default seed with other patients: other rooms, names and diets, one diet that no catalog has.</summary>
    private static string OtherPatientsSeed()
    {
        var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent!;
        var seed = JObject.Parse(File.ReadAllText(Path.Combine(dir.FullName, "stubs", "PdvWebApi", "seed.json")));
        var patients = new[]
        {
            ("201", "ROSA ELENA CAMPOS", "LIQUIDA", "DESAYUNO"), ("202", "PEDRO SALAS NUNEZ", "BLANDA", "DESAYUNO"),
            ("203", "CARMEN ORTIZ VELA", "RENAL", "DESAYUNO"), ("204", "JORGE LUNA PARRA", "NORMAL", "CENA"),
            ("205", "ELSA MORA GIL", "BLANDA", "CENA")
        };
        // Replaces every order with five: three breakfasts and two dinners. The index keeps each
        // patient's birth day, record number and pad distinct, and with five patients the appended
        // day is always a single digit.
        seed["Orders"] = new JArray(patients.Select((p, i) => JObject.FromObject(new OrderDto
        {
            Cuarto = p.Item1, Fecha = "2026-12-14", Hora = "08:00", FechaIndicacion = "2026-12-14", Nombre = p.Item2,
            FechaNacimiento = "1970-01-0" + (i + 1), Edad = "56", Sexo = "F", Expediente = "X" + i, TipoAlimento = p.Item4,
            Descripcion = p.Item3, Condiciones = "NINGUNA", Alergias = "NINGUNA", EnfResponsable = "ENF. LARA",
            Ocupado = 1, FechaAplicacion = "2026-12-14", Pad = i + 1, IdOrdenInPad = 1
        })));
        // A unique name keeps tests that run at the same time from overwriting each other's seed;
        // the file is left in the temp folder.
        var path = Path.Combine(Path.GetTempPath(), $"seed-otros-{Guid.NewGuid():N}.json");
        File.WriteAllText(path, seed.ToString());
        return path;
    }

    /// <summary>
    /// A null cell value reads as "", so a missing value and an empty one compare the same.
    /// </summary>
    private static string Cell(DataGridViewRow r, string column) => r.Cells[column].Value?.ToString() ?? "";

    /// <summary>Opens the row's PLU cell as a user does, types this text (null leaves it as shown), and leaves the cell.</summary>
    private static void EditPlu(DataGridView grid, DataGridViewRow row, string? typed)
    {
        grid.CurrentCell = row.Cells["plu"];
        // BeginEdit(false) opens the editor without selecting its text; the assert fails if the
        // cell is read-only. EndEdit then commits the value, so the form's end-of-edit handling
        // runs just as it does after typing.
        Assert.True(grid.BeginEdit(false));
        if (typed != null) grid.EditingControl.Text = typed;
        grid.EndEdit();
    }

    private static async Task<List<AssistDietMenuDetailDietPlus>> TodaysList(AppHarness app, string diet, string meal)
    {
        // The key is the first three letters of the English DayOfWeek name in lowercase (Wednesday
        // gives "wed"). Enum names do not depend on culture, so this matches PlusByDay keys on any
        // machine.
        var day = DateTime.Today.DayOfWeek.ToString().Substring(0, 3).ToLowerInvariant();
        // Single throws unless menu "1" has exactly one entry and exactly one diet and meal pair
        // matches.
        return (await app.Api.GetDietMenuDetailsAsync("1")).Data!.Single().Diets
            .Single(d => d.DietIdName == diet && d.MealIdName == meal).PlusByDay[day];
    }

    [Fact]
    public void MealButtons_LoadThatMealsOrdersWithTodaysPlus_AndSaveASnapshot()
    {
        Ui.Run(async () =>
        {
            using var app = await AppHarness.StartAsync(seed: OtherPatientsSeed());
            var main = await app.MainFormAsync();
            await Ui.Handler(main, "btnBreakfast_Click", 2000);

            var rows = Ui.Field<DataGridView>(main, "dgvOrdersSolvelin").Rows.Cast<DataGridViewRow>().ToList();
            // Only the three breakfast rooms are loaded; they are sorted because the grid's row
            // order is not part of the check.
            Assert.Equal(new[] { "201", "202", "203" }, rows.Select(r => Cell(r, "Cuarto")).OrderBy(c => c));
            Assert.All(rows, r => Assert.Equal("DESAYUNO", Cell(r, "TipoAlimento")));
            var liquida = rows.Single(r => Cell(r, "Descripcion") == "LIQUIDA");
            // The row shows the first entry of the day's list that is not a modifier.
            var first = (await TodaysList(app, "LIQUIDA", "DESAYUNO")).First(p => !p.IsMod);
            Assert.Equal(first.Plu, Cell(liquida, "plu"));
            Assert.Equal(first.PluName, Cell(liquida, "desc"));
            Assert.Equal(Color.GreenYellow, liquida.DefaultCellStyle.BackColor);
            var renal = rows.Single(r => Cell(r, "Descripcion") == "RENAL");
            Assert.Equal("", Cell(renal, "plu"));
            // The diet with no menu gets no PLU and a grey row, while a row with a PLU is
            // yellow-green.
            Assert.Equal(Color.Gainsboro, renal.DefaultCellStyle.BackColor);
            Assert.Equal("DESAYUNO", Ui.Field<Label>(main, "lblMeal").Text);
            // Loading a meal writes exactly one snapshot, with the meal in its file name.
            Assert.Single(Directory.GetFiles(Path.Combine(app.Root, "data", "orders"), "order_*_DESAYUNO.json"));

            await Ui.Handler(main, "BtnAll_Click", 2000);
            Assert.Equal(5, Ui.Field<DataGridView>(main, "dgvOrdersSolvelin").Rows.Count);
            Assert.Equal("TODOS", Ui.Field<Label>(main, "lblMeal").Text);
        });
    }

    [Fact]
    public void PluCell_ShowsExtrasAndTheDaysList_AndTypedPlusAreLookedUp()
    {
        Ui.Run(async () =>
        {
            using var app = await AppHarness.StartAsync();
            var main = await app.MainFormAsync();
            await Ui.Handler(main, "BtnLunch_Click", 2000);
            var grid = Ui.Field<DataGridView>(main, "dgvOrdersSolvelin");
            var row = grid.Rows.Cast<DataGridViewRow>().Single(r => Cell(r, "Descripcion") == "BLANDA");
            var pluColumn = grid.Columns["plu"]!.Index;
            var list = await TodaysList(app, "BLANDA", "COMIDA");
            var baseCount = list.Count(p => !p.IsMod);

            // The handler is called directly with hand-built formatting args. With three
            // non-modifier PLUs the cell reads as the first PLU followed by "(+2)"; modifiers are
            // not counted.
            var formatting = new DataGridViewCellFormattingEventArgs(pluColumn, row.Index, Cell(row, "plu"), typeof(string), new DataGridViewCellStyle());
            Ui.Call(main, "dgvOrdersSolvelin_CellFormatting", grid, formatting);
            Assert.Equal($"{list[0].Plu}(+{baseCount - 1})", formatting.Value);

            var tooltip = (string)Ui.Call(main, "BuildPluTooltipTextFromRow", row.Index)!;
            Assert.All(list.Where(p => !p.IsMod), p => Assert.Contains(p.Plu, tooltip));
            // The tooltip lists only the base PLUs; Single also requires the day's list to hold
            // exactly one modifier.
            Assert.DoesNotContain(list.Single(p => p.IsMod).Plu, tooltip);

            // Opened and left, the cell keeps its PLU and the day's list.
            EditPlu(grid, row, null);
            Assert.Equal(list[0].Plu, Cell(row, "plu"));
            // The hidden pluslist column keeps the whole list, modifiers included, after an edit
            // that typed nothing.
            Assert.Equal(list.Count, ((DataRowView)row.DataBoundItem).Row.Field<List<AssistDietMenuDetailDietPlus>>("pluslist")!.Count);

            // A PLU in the catalog fills the description from it.
            EditPlu(grid, row, "10008");
            Assert.Equal("CALDO DE POLLO", Cell(row, "desc"));

            // A PLU not in the catalog clears the description and turns the row yellow.
            EditPlu(grid, row, "12345");
            Assert.Equal("", Cell(row, "desc"));
            Assert.Equal(Color.Yellow, row.DefaultCellStyle.BackColor);
        });
    }

    [Fact]
    public void SendToPdv_SendsSelectedRowsWithAKnownPlu_AndAuditsTheSend()
    {
        Ui.Run(async () =>
        {
            using var app = await AppHarness.StartAsync();
            var main = await app.MainFormAsync();
            await Ui.Handler(main, "btnDinning_Click", 2000);
            var grid = Ui.Field<DataGridView>(main, "dgvOrdersSolvelin");
            grid.ClearSelection();
            // Room 101's PLU is typed over the day's list: that PLU alone is sent.
            var dayList = await TodaysList(app, "DIABETICA", "CENA");
            EditPlu(grid, grid.Rows.Cast<DataGridViewRow>().Single(r => Cell(r, "Cuarto") == "101"), "10001");
            // Editing moves the current cell, which selects that row, so the selection is cleared
            // again before choosing exactly rooms 101 and 102.
            grid.ClearSelection();
            foreach (var r in grid.Rows.Cast<DataGridViewRow>().Where(r => Cell(r, "Cuarto") is "101" or "102")) r.Selected = true;

            // Room 102's diet is not on the menu: it has no PLU and is not sent. A catalog price
            // left empty is sent as 0.
            app.Globals.idxCatPlus!["10001"][3] = DBNull.Value;
            Ui.Answer("OK");
            await Ui.Handler(main, "btnSendToApi_Click", 2500);

            using var connection = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={Path.Combine(app.Root, "data", "orders_audit.db")}");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT a.send_mode, a.orders_count, a.succeeded, d.room, d.status FROM order_send_audit a JOIN order_send_audit_detail d ON d.audit_id = a.id";
            using var reader = command.ExecuteReader();
            Assert.True(reader.Read());
            // The only detail row is room 101's manual send, one order that succeeded with HTTP
            // status 200.
            Assert.Equal(("manual", 1, 1, "101", 200), (reader.GetString(0), reader.GetInt32(1), reader.GetInt32(2), reader.GetString(3), reader.GetInt32(4)));
            Assert.False(reader.Read());

            // "Auditoría BD" shows that send with its order.
            var seen = "";
            var request = "";
            // The callback can be called again: it returns false while the details are still empty
            // and after clicking the request button, and only reads the values once the JSON has
            // the expected patient.
            Ui.Answer(dialog =>
            {
                if (dialog is not FrmAuditDb viewer) return false;
                var details = Ui.Field<DataGridView>(viewer, "_dgvDetails");
                if (details.Rows.Count == 0) return false;
                // The request button shows the stored request JSON of the selected send.
                var json = Ui.Field<TextBox>(viewer, "_txbJson");
                if (!json.Text.Contains("MARIA LOPEZ GARCIA"))
                {
                    Ui.Field<Button>(viewer, "_btnRequest").PerformClick();
                    return false;
                }
                // Packs the number of audited sends and the first detail room into one string, so
                // a single assert checks both.
                seen = $"{Ui.Field<DataGridView>(viewer, "_dgvAudits").Rows.Count}:{details.Rows[0].Cells["Cuarto"].Value}";
                request = json.Text;
                viewer.Close();
                return true;
            });
            await Ui.Handler(main, "btnAuditDb_Click", 2500);
            Assert.Equal("1:101", seen);
            Assert.Contains("10001", request);
            // None of the day's PLUs appear, because the typed PLU replaced the whole list for
            // that row.
            Assert.All(dayList, p => Assert.DoesNotContain(p.Plu, request));
        });
    }

    /// <summary>Answers a file dialog with this path and its accept button ("Open", "Save").</summary>
    private static Func<Form, bool> ChooseFile(string path, string accept) => dialog =>
    {
        // The file-name box is the plain editable ComboBox. The exact type check skips subclasses,
        // and DropDownList is skipped because it cannot take typed text.
        var name = Ui.All(dialog).OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle != ComboBoxStyle.DropDownList && c.GetType() == typeof(ComboBox));
        if (name == null) return false;
        name.Text = path;
        return Ui.Click(dialog, accept);
    };

    [Fact]
    public void DietSheetPdf_WritesTheLoadedMealsOrdersByRoom_AndRefusesAnEmptyGrid()
    {
        Ui.Run(async () =>
        {
            using var app = await AppHarness.StartAsync();
            var main = await app.MainFormAsync();
            await Ui.Handler(main, "BtnLunch_Click", 2000);
            var pdf = Path.Combine(app.Root, "hojas.pdf");
            // The save dialog and the completion message are answered in the order the handler
            // opens them.
            Ui.Answer(ChooseFile(pdf, "Save"));
            Ui.Answer("OK");
            await Ui.Handler(main, "btnDietSheetPdf_Click", 1500);

            var text = JobsTests.PdfText(pdf);
            Assert.Contains("Servicio: COMIDA", text);
            Assert.Contains("Registros: 4", text);
            Assert.Contains("Página 1 de 1", text);
            // Orders are written by room, so the first room's patient comes before the second's.
            Assert.True(text.IndexOf("MARIA LOPEZ GARCIA") < text.IndexOf("LUIS RAMIREZ DIAZ"));
            Assert.Contains("PENICILINA", text);
            Assert.Contains("12/03/50", text);

            var grid = Ui.Field<DataGridView>(main, "dgvOrdersSolvelin");
            // Clone keeps the columns but no rows, so the grid looks empty to the handler.
            grid.DataSource = ((DataTable)grid.DataSource).Clone();
            var said = "";
            Ui.AnswerMessage(text => said = text);
            await Ui.Handler(main, "btnDietSheetPdf_Click", 800);
            Assert.Contains("No hay órdenes cargadas", said);
        });
    }

    [Fact]
    public void ReadJson_LoadsASnapshotTheProgramSaved_WithTheMealInItsName()
    {
        Ui.Run(async () =>
        {
            using var app = await AppHarness.StartAsync();
            var main = await app.MainFormAsync();
            var folder = Path.Combine(app.Root, "data", "orders");
            await Ui.Handler(main, "BtnLunch_Click", 2000);
            // Assert.Single also returns the one snapshot path, which is opened later.
            var snapshot = Assert.Single(Directory.GetFiles(folder, "order_*_COMIDA.json"));
            await Ui.Handler(main, "BtnAll_Click", 2000);
            // Counted after a second load, so the final check shows that reading a file writes no
            // new snapshot.
            var saved = Directory.GetFiles(folder).Length;

            // Double-clicking the version label makes the otherwise hidden read-file button
            // visible.
            Ui.Call(main, "LblVer_DoubleClick", main, EventArgs.Empty);
            Assert.True(Ui.Field<Button>(main, "btnReadFile").Visible);
            Ui.Answer(ChooseFile(snapshot, "Open"));
            await Ui.Handler(main, "btnReadFile_Click", 2500);

            var rows = Ui.Field<DataGridView>(main, "dgvOrdersSolvelin").Rows.Cast<DataGridViewRow>().ToList();
            Assert.Equal(4, rows.Count);
            Assert.All(rows, r => Assert.Equal("COMIDA", Cell(r, "TipoAlimento")));
            Assert.Equal("COMIDA", Ui.Field<Label>(main, "lblMeal").Text);
            Assert.Equal(saved, Directory.GetFiles(folder).Length);

            // A file that is no snapshot is reported to the user.
            var broken = Path.Combine(app.Root, "roto.json");
            File.WriteAllText(broken, "{ no es json");
            // Cleared before reading the broken file, whose error is expected to appear as a
            // message.
            app.Globals.GlobalStartMinimized = false;
            var said = "";
            Ui.Answer(ChooseFile(broken, "Open"));
            Ui.AnswerMessage(text => said = text);
            await Ui.Handler(main, "btnReadFile_Click", 2500);
            Assert.Contains("Error en lectura de ordenes", said);
        });
    }
}
