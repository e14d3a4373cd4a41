/*
 * Manages the diet-type and meal catalogs in the PDV API through two read-only grids. ReloadAsync
 * fetches both catalogs, keeps them in _diets and _meals and shows them as DataTables. Each button
 * builds or edits an item and passes the API call to SaveAsync, which reloads everything on
 * success. Selected maps the current grid row back to a list item by position, so each table must
 * be built from its list in the same order. API failures are reported with the error code and
 * message kept in VarGlobalsService.
 */
using System.Data;
using Serilog;
using BelteLor.Classes;

namespace BelteLor
{
    /// <summary>
    /// Catálogos de tipos de dieta y de comidas: alta, habilitar o deshabilitar, y baja, en la API PDV.
    /// </summary>
    public partial class FrmCatalogs : Form
    {
        private readonly VarGlobalsService _varGlobals;
        private readonly SubsFunctions _subsFunctions;
        private readonly HttpRequestsClient _httpRequestsClient;
        /// <summary>
        /// Replaced on every successful reload; Selected indexes into these lists, so they must
        /// match the rows of the grids' current tables.
        /// </summary>
        private List<AssistDiet> _diets = new();
        private List<AssistMeal> _meals = new();

        public FrmCatalogs(VarGlobalsService varGlobals, SubsFunctions subsFunctions, HttpRequestsClient httpRequestsClient)
        {
            _varGlobals = varGlobals;
            _subsFunctions = subsFunctions;
            _httpRequestsClient = httpRequestsClient;
            InitializeComponent();
        }

        /// <summary>
        /// Loads both catalogs when the form first shows.
        /// </summary>
        private async void FrmCatalogs_Load(object sender, EventArgs e)
        {
            await ReloadAsync();
        }

        private async Task ReloadAsync()
        {
            // The two requests run one after the other; if either fails, neither grid is touched
            // and both keep what they showed before.
            var diets = await _httpRequestsClient.GetDietsCatalogAsync();
            var meals = await _httpRequestsClient.GetMealsCatalogAsync();
            if (!diets.Success || !meals.Success)
            {
                ShowApiError();
                return;
            }

            // A successful result with null Data becomes an empty list, so the grid shows no rows
            // instead of failing.
            _diets = diets.Data ?? new List<AssistDiet>();
            _meals = meals.Data ?? new List<AssistMeal>();
            dgvDiets.DataSource = await _subsFunctions.ListOf_To_DatatableAsync(_diets);
            dgvMeals.DataSource = await _subsFunctions.ListOf_To_DatatableAsync(_meals);
            // Formatting comes after binding, once each grid has the columns generated from its
            // new source.
            _subsFunctions.DgvFormat(dgvDiets);
            _subsFunctions.DgvFormat(dgvMeals);
        }

        private void ShowApiError()
        {
            // A null message falls back to "Error desconocido".
            var msg = _varGlobals.GlobalHttpErrorMessage ?? "Error desconocido";
            MessageBox.Show($"API PDV no disponible ( {_varGlobals.GlobalHttpErrorCode} ): {msg}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Guarda en la API y recarga; muestra el error de la API si falla.
        /// </summary>
        private async Task SaveAsync<T>(Func<Task<ApiResult<T>>> call)
        {
            // The call runs inside the try, so exceptions from sending or from the reload are
            // logged as warnings and never reach the user.
            try
            {
                var result = await call();
                if (!result.Success)
                {
                    ShowApiError();
                    return;
                }
                // On success both catalogs are fetched again, so the grids show the server's state
                // rather than local edits.
                await ReloadAsync();
            }
            catch (Exception ex)
            {
                Log.Warning("Error al guardar catálogo - {ex}", ex.Message);
            }
        }

        /// <summary>
        /// Elemento de la fila actual. La tabla guarda las filas en el orden de la lista, así que
        /// la posición de la fila enlazada en su tabla es su índice (la de la rejilla cambia al
        /// ordenar por una columna).
        /// </summary>
        private T? Selected<T>(DataGridView dgv, List<T> items) where T : class
            => dgv.CurrentRow?.DataBoundItem is DataRowView view
               && view.Row.Table.Rows.IndexOf(view.Row) is var index and >= 0
               && index < items.Count ? items[index] : null;

        private async void BtnAddDiet_Click(object sender, EventArgs e)
        {
            // Names that are empty after trimming are rejected before any request.
            var name = txbDietName.Text.Trim();
            if (name.Length == 0)
            {
                MessageBox.Show("Captura el nombre de la dieta.", "Catálogos", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            await SaveAsync(() => _httpRequestsClient.PostDietCatalogAsync(new AssistDiet(name)));
            // Cleared after SaveAsync returns whether the save worked or not, since SaveAsync
            // catches all exceptions and reports API failures itself.
            txbDietName.Clear();
        }

        private async void BtnToggleDiet_Click(object sender, EventArgs e)
        {
            if (Selected(dgvDiets, _diets) is not { } diet) return;
            // 1 becomes 0 and any other value becomes 1. The item in _diets is changed before
            // posting, so if the post fails it keeps the flipped value until the next reload.
            diet.DietIsEnabled = diet.DietIsEnabled == 1 ? 0 : 1;
            await SaveAsync(() => _httpRequestsClient.PostDietCatalogAsync(diet));
        }

        private async void BtnDelDiet_Click(object sender, EventArgs e)
        {
            if (Selected(dgvDiets, _diets) is not { } diet) return;
            // Anything but Yes stops without a request.
            if (MessageBox.Show($"¿Eliminar la dieta {diet.DietName}?", "Catálogos", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            await SaveAsync(() => _httpRequestsClient.DeleteDietsCatalogAsync(diet.DietId.ToString()));
        }

        private async void BtnAddMeal_Click(object sender, EventArgs e)
        {
            var name = txbMealName.Text.Trim();
            if (name.Length == 0)
            {
                MessageBox.Show("Captura el nombre de la comida.", "Catálogos", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Both pickers are always read and formatted as 24-hour "HH:mm", e.g. 7:30 PM becomes
            // "19:30", even when the Horario box is unchecked; the box only sets
            // MealUseTimeInterval to 1 or 0.
            var meal = new AssistMeal(name)
            {
                MealUseTimeInterval = ChkMealUseTimeInterval.Checked ? 1 : 0,
                MealStartTime = dtpMealStart.Value.ToString("HH:mm"),
                MealEndTime = dtpMealEnd.Value.ToString("HH:mm")
            };
            await SaveAsync(() => _httpRequestsClient.PostMealCatalogAsync(meal));
            txbMealName.Clear();
        }

        private async void BtnToggleMeal_Click(object sender, EventArgs e)
        {
            if (Selected(dgvMeals, _meals) is not { } meal) return;
            // Same flip as for diets: 1 becomes 0, anything else 1, changed on the listed item
            // before posting.
            meal.MealIsEnabled = meal.MealIsEnabled == 1 ? 0 : 1;
            await SaveAsync(() => _httpRequestsClient.PostMealCatalogAsync(meal));
        }

        private async void BtnDelMeal_Click(object sender, EventArgs e)
        {
            if (Selected(dgvMeals, _meals) is not { } meal) return;
            if (MessageBox.Show($"¿Eliminar la comida {meal.MealName}?", "Catálogos", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            // Deletes by id sent as text, after the same Yes confirmation.
            await SaveAsync(() => _httpRequestsClient.DeleteMealsCatalogAsync(meal.MealId.ToString()));
        }
    }
}
