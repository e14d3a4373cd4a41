/*
 * Drives the BelteLor main form and its dialogs through AppHarness and the Ui helpers, each test
 * starting a fresh app against the HTTP stub at app.Stub.Url. Controls are reached by field name
 * and private click handlers are invoked by name, and results are checked in data/settings.json
 * under app.Root, through app.Api against the stub, or in the form's own fields. The reply to a
 * dialog is handed to Ui.Answer or Ui.AnswerMessage before the call that opens it, so that order
 * must be kept. The debug-mode test swaps Serilog's global logger for an in-memory sink and
 * restores it afterwards.
 */
using System.Data;
using BelteLor.Classes;
using BelteLor.Models;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Serilog.Core;
using Serilog.Events;

namespace BelteLor.Tests;

public class AccountAndConfigurationTests
{
    /// <summary>
    /// Keeps the rendered text of every log event. Adds are locked, and the assertions at the end
    /// take the same lock, because events may be emitted from threads other than the test's.
    /// </summary>
    private sealed class Collector : ILogEventSink
    {
        public readonly List<string> Messages = new();
        public void Emit(LogEvent logEvent) { lock (Messages) Messages.Add(logEvent.RenderMessage()); }
    }

    [Fact]
    public void Configuration_SavedToSettingsFile_IsReadBackAfterARestart()
    {
        Ui.Run(async () =>
        {
            using var app = await AppHarness.StartAsync();
            var main = await app.MainFormAsync();
            Ui.Field<ComboBox>(main, "cmbPos").SelectedValue = "02";
            Ui.Field<ComboBox>(main, "cmbServer").SelectedValue = "0001";
            Ui.Field<ComboBox>(main, "cmbSalesType").SelectedValue = "2";
            Ui.Field<TextBox>(main, "txbOrderPrefix").Text = "HOSP";
            Ui.Field<CheckBox>(main, "chkUseMod").Checked = true;
            Ui.Field<CheckBox>(main, "ChkAutoAddMeals").Checked = false;
            // Replies to the message box that the save opens, which is why it comes before the
            // call.
            Ui.Answer("OK");
            Ui.Call(main, "btnSaveCfg_Click", main, EventArgs.Empty);

            // The file is read back directly, so each assertion also pins the JSON key name that
            // the save writes.
            var saved = JObject.Parse(File.ReadAllText(Path.Combine(app.Root, "data", "settings.json")));
            Assert.Equal("02", (string?)saved["Terminal"]);
            Assert.Equal("0001", (string?)saved["Server"]);
            Assert.Equal("2", (string?)saved["SalesType"]);
            Assert.Equal("HOSP", (string?)saved["OrderPrefix"]);
            Assert.True((bool)saved["UseMods"]!);
            Assert.False((bool)saved["AutoAddMeals"]!);

            // The fields are changed on screen, then "Leer Configuracion" after a restart shows the file's values.
            Ui.Field<TextBox>(main, "txbOrderPrefix").Text = "OTRO";
            Ui.Field<ComboBox>(main, "cmbPos").SelectedValue = "01";
            // A stored waiter that the catalog lacks shows the default one, not the first.
            saved["Server"] = "9999";
            // This key is written only to the file, so the later save proves that reading keeps it
            // rather than dropping it.
            saved["PdvWebApiKey"] = "clave-del-pdv";
            File.WriteAllText(Path.Combine(app.Root, "data", "settings.json"), saved.ToString());
            // Reloads the settings from disk as a restart would, picking up the edited Server and
            // PdvWebApiKey.
            app.ReloadConfiguration();
            Ui.Call(main, "btnReadCfg_Click", main, EventArgs.Empty);
            Assert.Equal("HOSP", Ui.Field<TextBox>(main, "txbOrderPrefix").Text);
            // "02" and "HOSP" come from the file and replace the on-screen "01" and "OTRO".
            Assert.Equal("02", Ui.Field<ComboBox>(main, "cmbPos").SelectedValue);
            Assert.Equal("2", Ui.Field<ComboBox>(main, "cmbSalesType").SelectedValue);
            Assert.Equal("0001", Ui.Field<ComboBox>(main, "cmbServer").SelectedValue);
            Assert.True(Ui.Field<CheckBox>(main, "chkUseMod").Checked);
            // Reading the configuration also sets the global flag, not just the checkbox.
            Assert.True(app.Globals.GlobalUseMods);

            // The stored API key is read under the name it is saved under, so a save keeps it.
            Ui.Answer("OK");
            Ui.Call(main, "btnSaveCfg_Click", main, EventArgs.Empty);
            Assert.Equal("clave-del-pdv", (string?)JObject.Parse(File.ReadAllText(Path.Combine(app.Root, "data", "settings.json")))["PdvWebApiKey"]);
        });
    }

    [Fact]
    public void AssistParameters_AreReadFromAndSentToTheApi()
    {
        Ui.Run(async () =>
        {
            using var app = await AppHarness.StartAsync();
            var main = await app.MainFormAsync();
            var prefix = Ui.Field<TextBox>(main, "txbOrderPrefix");
            // Cleared so that "ASSIST" can only have come from the API.
            prefix.Text = "";
            await Ui.Handler(main, "btnGetAssistDataFromApi_Click", 800);
            Assert.Equal("ASSIST", prefix.Text);

            prefix.Text = "PISO3";
            Ui.Field<ComboBox>(main, "cmbPos").SelectedValue = "02";
            await Ui.Handler(main, "btnSendAssistDataToApi_Click", 800);
            // Single also checks that the stub holds exactly one parameter record after the send.
            var stored = (await app.Api.GetAssistParametersAsync()).Data!.Single();
            Assert.Equal("PISO3", stored.AssistOrderPrefix);
            Assert.Equal("02", stored.AssistOrderTerminal);
        });
    }

    [Fact]
    public void DebugMode_PutsTheBodiesOfTheCallsInTheRequestLog()
    {
        var collector = new Collector();
        // Saved so that the finally block restores it even if the run throws, leaving other tests'
        // logging untouched.
        var previous = Serilog.Log.Logger;
        Serilog.Log.Logger = new Serilog.LoggerConfiguration().MinimumLevel.Verbose().WriteTo.Sink(collector).CreateLogger();
        try
        {
            Ui.Run(async () =>
            {
                using var app = await AppHarness.StartAsync();
                var main = await app.MainFormAsync();
                var debug = Ui.Field<CheckBox>(main, "ChkDebugMode");
                var parameters = new AssistParameters { AssistOrderPrefix = "SIN-CUERPO" };

                // The first post carries "SIN-CUERPO" with debug off and the second "CON-CUERPO"
                // with debug on. The assertions below expect only the second body in the log.
                debug.Checked = false;
                await app.Api.PostAssistParametersAsync(parameters);
                parameters.AssistOrderPrefix = "CON-CUERPO";
                debug.Checked = true;
                await app.Api.PostAssistParametersAsync(parameters);
            });
        }
        finally
        {
            Serilog.Log.Logger = previous;
        }

        // The same lock as Emit, since the sink may still be written to.
        lock (collector.Messages)
        {
            Assert.Contains(collector.Messages, m => m.Contains("CON-CUERPO"));
            Assert.DoesNotContain(collector.Messages, m => m.Contains("SIN-CUERPO"));
        }
    }

    [Fact]
    public void UserData_IsSavedAndShownAsTheApiReturnsIt()
    {
        Ui.Run(async () =>
        {
            using var app = await AppHarness.StartAsync();
            var main = await app.MainFormAsync();
            // These are the values that the stub returns for the logged-in user.
            Assert.Equal("admin", Ui.Field<Label>(main, "LblLoggedUsername").Text);
            Assert.Equal("Laura", Ui.Field<TextBox>(main, "txbFirstName").Text);

            Ui.Field<TextBox>(main, "txbFirstName").Text = "Lucia";
            Ui.Field<TextBox>(main, "txbPhone").Text = "5550199";
            await Ui.Handler(main, "btnChangeUserData_Click", 800);

            var me = (await app.Api.GetUserMeDataAsync()).Data!;
            Assert.Equal("Lucia", me.FirstName);
            Assert.Equal("5550199", me.PhoneNumber);
            // The last name was not edited and still reads "Mendez" after the change.
            Assert.Equal("Mendez", Ui.Field<TextBox>(main, "txbLastName").Text);
        });
    }

    /// <summary>
    /// Builds a dialog answer. It returns false and touches nothing for any form that is not
    /// FrmChangePassword. For that dialog it fills the current password and the new one twice, for
    /// the confirmation, then returns the result of clicking "Aceptar".
    /// </summary>
    private static Func<Form, bool> FillPassword(string current, string next) => dialog =>
    {
        if (dialog is not FrmChangePassword frm) return false;
        Ui.Field<TextBox>(frm, "txbCurrentPassword").Text = current;
        Ui.Field<TextBox>(frm, "txbNewPassword").Text = next;
        Ui.Field<TextBox>(frm, "txbConfirmPassword").Text = next;
        return Ui.Click(frm, "Aceptar");
    };

    [Fact]
    public void Password_WrongCurrentIsRefused_RightOneChangesTheNextLogin()
    {
        Ui.Run(async () =>
        {
            using var app = await AppHarness.StartAsync();
            var main = await app.MainFormAsync();
            // A separate AuthApi on the stub's address checks logins on its own, apart from the
            // app's session.
            var authApi = new AuthApi(new HttpClient { BaseAddress = app.Stub.Url }, NullLogger<AuthApi>.Instance);

            var said = "";
            // A wrong current password; the message the app shows is captured in said.
            Ui.Answer(FillPassword("incorrecta", "nueva456"));
            Ui.AnswerMessage(text => said = text);
            await Ui.Handler(main, "btnChangeUserPassword_Click", 1500);
            Assert.Equal("No se pudo modificar contraseña", said);
            // The refused change must leave the new password unusable.
            Assert.Null(await authApi.LoginAsync(new LoginRequest { Username = "admin", Password = "nueva456" }));

            // "admin123" is the current password, so this change goes through, and "OK" answers
            // the confirmation.
            Ui.Answer(FillPassword("admin123", "nueva456"));
            Ui.Answer("OK");
            await Ui.Handler(main, "btnChangeUserPassword_Click", 1500);
            Assert.NotNull(await authApi.LoginAsync(new LoginRequest { Username = "admin", Password = "nueva456" }));
            // After the change the old password is refused.
            Assert.Null(await authApi.LoginAsync(new LoginRequest { Username = "admin", Password = "admin123" }));
        });
    }

    [Fact]
    public void Logs_CreatesTheLogsFolder_AndTheProgramGoesOnWithoutADesktop()
    {
        Ui.Run(async () =>
        {
            using var app = await AppHarness.StartAsync();
            var main = await app.MainFormAsync();
            // The folder is absent before the click, so its existence afterwards shows that the
            // click created it.
            Assert.False(Directory.Exists(Path.Combine(app.Root, "logs")));
            // Mono has no shell to open a folder with: that is logged and the program goes on.
            Ui.Call(main, "BtnLogs_Click", main, EventArgs.Empty);
            Assert.True(Directory.Exists(Path.Combine(app.Root, "logs\\")));
        });
    }

    [Fact]
    public void Catalogs_AddSwitchOffAndDelete_ReachTheApiAndTheMenuEditor()
    {
        Ui.Run(async () =>
        {
            using var app = await AppHarness.StartAsync();
            var main = await app.MainFormAsync();
            Ui.Call(main, "BtnCat_Click", main, EventArgs.Empty);
            await Task.Delay(1000);
            // Single also fails if the click opened no catalogs form or more than one.
            var cat = Application.OpenForms.OfType<FrmCatalogs>().Single();

            // A blank name is refused with a message and nothing is posted.
            var before = (await app.Api.GetDietsCatalogAsync()).Data!.Count;
            Ui.Answer("OK");
            await Ui.Handler(cat, "BtnAddDiet_Click", 800);
            Assert.Equal(before, (await app.Api.GetDietsCatalogAsync()).Data!.Count);

            Ui.Field<TextBox>(cat, "txbDietName").Text = "HIPERPROTEICA";
            await Ui.Handler(cat, "BtnAddDiet_Click", 800);
            Ui.Field<TextBox>(cat, "txbMealName").Text = "COLACION";
            Ui.Field<CheckBox>(cat, "ChkMealUseTimeInterval").Checked = true;
            // 16:00 and 17:30 today are expected back from the API as "16:00" and "17:30".
            Ui.Field<DateTimePicker>(cat, "dtpMealStart").Value = DateTime.Today.AddHours(16);
            Ui.Field<DateTimePicker>(cat, "dtpMealEnd").Value = DateTime.Today.AddHours(17.5);
            await Ui.Handler(cat, "BtnAddMeal_Click", 800);

            var meal = (await app.Api.GetMealsCatalogAsync()).Data!.Single(m => m.MealName == "COLACION");
            // A tuple compare: the time-interval flag 1, both times, and the new meal enabled as
            // 1.
            Assert.Equal((1, "16:00", "17:30", 1), (meal.MealUseTimeInterval, meal.MealStartTime, meal.MealEndTime, meal.MealIsEnabled));

            // After a sort by name the row acted on is still the one selected.
            var diets = Ui.Field<DataGridView>(cat, "dgvDiets");
            // The descending sort makes the grid's row order differ from the data's, so the
            // handlers must act on the selected row.
            diets.Sort(diets.Columns["DietName"]!, System.ComponentModel.ListSortDirection.Descending);
            diets.CurrentCell = diets.Rows.Cast<DataGridViewRow>().Single(r => r.Cells["DietName"].Value?.ToString() == "LIQUIDA").Cells["DietName"];
            await Ui.Handler(cat, "BtnToggleDiet_Click", 800);
            // The toggle is expected to leave LIQUIDA with DietIsEnabled 0.
            Assert.Equal(0, (await app.Api.GetDietsCatalogAsync()).Data!.Single(d => d.DietName == "LIQUIDA").DietIsEnabled);

            diets.CurrentCell = diets.Rows.Cast<DataGridViewRow>().Single(r => r.Cells["DietName"].Value?.ToString() == "NORMAL").Cells["DietName"];
            // Confirms the delete question.
            Ui.Answer("Yes");
            await Ui.Handler(cat, "BtnDelDiet_Click", 800);
            Assert.DoesNotContain((await app.Api.GetDietsCatalogAsync()).Data!, d => d.DietName == "NORMAL");

            // "Recargar Catalogos" in the menu editor lists what changed.
            var editor = await DietMenusTests.OpenEditorAsync(app);
            await Ui.Handler(editor, "BtnCatReload_Click", 2500);
            // The combo items are DataRowView rows, so names are read by column.
            var dietNames = Ui.Field<ComboBox>(editor, "cboDietId").Items.Cast<DataRowView>().Select(r => r["DietName"].ToString()).ToList();
            Assert.Contains("HIPERPROTEICA", dietNames);
            Assert.DoesNotContain("NORMAL", dietNames);
            Assert.Contains("COLACION", Ui.Field<ComboBox>(editor, "cboMealId").Items.Cast<DataRowView>().Select(r => r["MealName"].ToString()));
        });
    }
}
