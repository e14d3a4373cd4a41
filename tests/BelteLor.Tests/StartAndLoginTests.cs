/*
 * Tests startup through the login dialog and the first data load. One test fails the login and
 * then passes it, and checks the session data shown on the main window and kept in the globals.
 * The other checks the combos and the Dietas tab after the first load. It also checks that the
 * unknown diet used by an order was added to the catalog, disabled.
 */
namespace BelteLor.Tests;

public class StartAndLoginTests
{
    private static Func<Form, bool> Login(string user, string password) => dialog =>
    {
        // Returning false for any other form leaves that dialog for another queued answer.
        if (dialog is not FrmLogin login) return false;
        Ui.Field<TextBox>(login, "TxbUsername").Text = user;
        Ui.Field<TextBox>(login, "TxbPassword").Text = password;
        return Ui.Click(login, "Entrar");
    };

    [Fact]
    public void Login_RefusedPasswordAsksAgain_ThenTheMainWindowShowsTheUser()
    {
        Ui.Run(async () =>
        {
            using var app = await AppHarness.StartAsync(login: false);
            // Answers run in order: the wrong password, the OK on the refusal message, then the
            // right password.
            Ui.Answer(Login("admin", "incorrecta"));
            Ui.Answer("OK");
            Ui.Answer(Login("admin", "admin123"));
            var main = await app.MainFormAsync();

            Assert.Equal("Ordenes Cuartos a Pdv", main.Text);
            Assert.Equal("admin", Ui.Field<Label>(main, "LblLoggedUsername").Text);
            Assert.Equal("Administrador", Ui.Field<Label>(main, "LblLoggedRole").Text);
            Assert.Equal("laura.mendez@hospital.example", Ui.Field<TextBox>(main, "txbEmail").Text);
            Assert.Equal("admin", app.Globals.GlobalUsername);
            Assert.Equal("1", app.Globals.GlobalUserId);
        });
    }

    [Fact]
    public void FirstLoad_FillsTheCombosAndDietasTab_AndAddsTheOrdersUnknownDietDisabled()
    {
        Ui.Run(async () =>
        {
            using var app = await AppHarness.StartAsync();
            var main = await app.MainFormAsync();

            Assert.Equal(2, Ui.Field<ComboBox>(main, "cmbSalesType").Items.Count);
            Assert.Equal(2, Ui.Field<ComboBox>(main, "cmbPos").Items.Count);
            Assert.Equal(2, Ui.Field<ComboBox>(main, "cmbServer").Items.Count);
            Assert.Equal(1, Ui.Field<DataGridView>(main, "dgvDietMenus").Rows.Count);
            Assert.Equal(1, Ui.Field<DataGridView>(main, "dgvDietMenuSchedules").Rows.Count);

            var added = (await app.Api.GetDietsCatalogAsync()).Data!.Single(d => d.DietName == "HIPOSODICA");
            // A zero flag marks the added diet as disabled.
            Assert.Equal(0, added.DietIsEnabled);
            Assert.Equal(3, (await app.Api.GetMealsCatalogAsync()).Data!.Count);
        });
    }
}
