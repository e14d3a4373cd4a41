using System.Data;
using BelteLor.Models;

namespace BelteLor.Tests;

public class DietMenusTests
{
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

            // The seeded schedule covers 2020..2040, so a new range must lie outside it.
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
            Assert.Equal(1, added.DietMenuId);

            // A range that overlaps the seeded schedule is refused and nothing is posted.
            await Ui.Handler(form, "btnNewDietMenuSchedule_Click");
            menus.Rows[0].Selected = true;
            await Task.Delay(500);
            dtpStart.Value = new DateTime(2030, 3, 1);
            dtpEnd.Value = new DateTime(2030, 3, 7);
            await Ui.Handler(form, "btnAddSchedule_Click");
            Assert.Equal(2, (await app.Api.GetDietMenuSchedulesCatalogAsync()).Data!.Count);

            // Selecting the new schedule and changing its end updates it (selecting it also selects
            // its menu, which proposes a new name).
            var grid = Ui.Field<DataGridView>(form, "dgvDietMenuSchedules");
            grid.ClearSelection();
            Row(grid, added.DietMenuScheduleId).Selected = true;
            await Task.Delay(500);
            dtpEnd.Value = new DateTime(2041, 1, 20);
            await Ui.Handler(form, "btnAddSchedule_Click");
            Assert.Equal(new DateTime(2041, 1, 20),
                (await app.Api.GetDietMenuSchedulesCatalogAsync()).Data!.Single(s => s.DietMenuScheduleId == added.DietMenuScheduleId).EndDate.Date);

            grid.ClearSelection();
            Row(grid, added.DietMenuScheduleId).Selected = true;
            await Task.Delay(500);
            Ui.Answer("Yes");
            await Ui.Handler(form, "btnDelDietMenuSchedule_Click");
            Assert.DoesNotContain((await app.Api.GetDietMenuSchedulesCatalogAsync()).Data!, s => s.DietMenuScheduleId == added.DietMenuScheduleId);
            form.Dispose();
        });
    }
}
