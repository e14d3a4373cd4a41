/*
 * Shows one diet menu read-only: header fields, a grid of its diets, and for the selected diet,
 * seven day boxes with its PLU codes and the name of each day's first PLU. The constructor only
 * stores the menu, detail and service objects. FrmDisplay_Load binds them when the form loads, and
 * UpdateData rebinds new objects on an already open form. Both raise _isLoadingDetails around grid
 * binding, so dgvDietMenuDetails_SelectionChanged ignores selection events that binding itself
 * fires.
 */
using BelteLor.Classes;
using BelteLor.Common;
using System.Data;

namespace BelteLor
{
    public partial class FrmDisplay : Form
    {
        private readonly VarGlobalsService _varGlobals;
        private readonly SubsFunctions _subsFunctions;
        private AssistDietMenu _assistDietMenuData { get; set; }
        private AssistDietMenuDetail _assistDietMenuDetailData { get; set; }

        public FrmDisplay(
            AssistDietMenu assistDietMenu,
            AssistDietMenuDetail assistDietMenuDetail,
            VarGlobalsService varGlobals,
            SubsFunctions subsFunctions)
        {
            InitializeComponent();

            _varGlobals = varGlobals;
            _subsFunctions = subsFunctions;

            _assistDietMenuData = assistDietMenu;
            _assistDietMenuDetailData = assistDietMenuDetail;
        }

        /// <summary>
        /// Guards the selection handler while the grid is rebound; it must be reset to false
        /// afterwards or row clicks would stop filling the day boxes.
        /// </summary>
        private bool _isLoadingDetails = false;

        private void FrmDisplay_Load(object sender, EventArgs e)
        {
            txbDietMenuName.Text = _assistDietMenuData.DietMenuName;
            txbDietMenuDesc.Text = _assistDietMenuData.DietMenuDescription;
            // Only a value of exactly 1 shows as checked; any other value leaves the box
            // unchecked.
            chkDietMenuIsEnabled.Checked = _assistDietMenuData.DietMenuIsEnabled == 1;

            _isLoadingDetails = true;

            // DgvFormat is called both before and after the data source is set, all while the
            // loading flag is up.
            _subsFunctions.DgvFormat(dgvDietMenuDetails, true);
            dgvDietMenuDetails.DataSource = _assistDietMenuDetailData.Diets;
            _subsFunctions.DgvFormat(dgvDietMenuDetails, true);

            _isLoadingDetails = false;
        }

        public void UpdateData(AssistDietMenu newMenu, AssistDietMenuDetail newDetail)
        {
            // 1) Asignar referencias
            _assistDietMenuData = newMenu;
            _assistDietMenuDetailData = newDetail;

            // 2) Actualizar encabezados
            txbDietMenuName.Text = _assistDietMenuData.DietMenuName;
            txbDietMenuDesc.Text = _assistDietMenuData.DietMenuDescription;
            chkDietMenuIsEnabled.Checked = _assistDietMenuData.DietMenuIsEnabled == 1;

            // 3) Recargar grilla de detalles
            _isLoadingDetails = true;

            // Clearing the data source first makes the grid rebind even when the same list
            // instance is passed again.
            dgvDietMenuDetails.DataSource = null;
            dgvDietMenuDetails.DataSource = _assistDietMenuDetailData.Diets;
            _subsFunctions.DgvFormat(dgvDietMenuDetails, true);

            // 4) Evitar que auto-seleccione una fila en la carga
            dgvDietMenuDetails.ClearSelection();

            _isLoadingDetails = false;
        }



        private void chkDietMenuIsEnabled_MouseDown(object sender, MouseEventArgs e)
        {
            // Each mouse press flips the check state directly.
            chkDietMenuIsEnabled.Checked = !chkDietMenuIsEnabled.Checked;
        }

        private void chkDietMenuIsEnabled_KeyDown(object sender, KeyEventArgs e)
        {
            // Marks every key press on the checkbox as handled.
            e.Handled = true;
        }

        private void groupBox1_Enter(object sender, EventArgs e)
        {

        }

        private void dgvDietMenuDetails_SelectionChanged(object sender, EventArgs e)
        {
            // Skips events raised while Load or UpdateData is binding the grid.
            if (_isLoadingDetails) return;
            if (dgvDietMenuDetails.SelectedRows.Count <= 0) return;

            // The cast yields null for rows not bound to an AssistDietMenuDetailDiet, such as an
            // empty new row.
            AssistDietMenuDetailDiet rowData =
                dgvDietMenuDetails.SelectedRows[0].DataBoundItem as AssistDietMenuDetailDiet;

            if (rowData == null) return;

            // Normalizar diccionario
            PlusCompat.EnsureAllDays(rowData.PlusByDay);

            // Both maps use the same seven day keys, so each key addresses a code box and its
            // matching name box.
            var plusMap = new Dictionary<string, TextBox>
            {
                { "sun", txbSunPlu },
                { "mon", txbMonPlu },
                { "tue", txbTuePlu },
                { "wed", txbWedPlu },
                { "thu", txbThuPlu },
                { "fri", txbFriPlu },
                { "sat", txbSatPlu }
            };

            var nameMap = new Dictionary<string, TextBox>
            {
                { "sun", txbSunPluName },
                { "mon", txbMonPluName },
                { "tue", txbTuePluName },
                { "wed", txbWedPluName },
                { "thu", txbThuPluName },
                { "fri", txbFriPluName },
                { "sat", txbSatPluName }
            };

            foreach (var dayKey in plusMap.Keys)
            {
                // A day missing from PlusByDay falls back to an empty list, which blanks the code
                // box and clears the name box.
                rowData.PlusByDay.TryGetValue(dayKey, out var list);
                if (list == null) list = new List<AssistDietMenuDetailDietPlus>();

                // --- CSV limpio ---
                var plusCodes = list
                    .Select(x => (x.Plu ?? "").Trim())
                    .Where(p => p.Length > 0) // si algún día viene vacío, se ignora
                    .ToList();

                // For PLU values " 101", "" and "205 ", trimming and dropping empties gives
                // "101,205".
                var csv = string.Join(",", plusCodes);

                plusMap[dayKey].Text = csv;

                // --- Nombre del plus (del primero) ---
                var first = list.FirstOrDefault();
                // Only the first entry is used for the name, even when it has a blank code and
                // later entries do not.
                var firstPlu = (first?.Plu ?? "").Trim();
                var firstName = (first?.PluName ?? "").Trim();

                // 1) Si ya viene el nombre en el modelo, úsalo
                if (!string.IsNullOrWhiteSpace(firstName))
                {
                    // A name already present in the model wins, and the catalog lookup is skipped.
                    nameMap[dayKey].Text = firstName;
                    continue;
                }

                // 2) Si no trae nombre, intenta sacarlo del catálogo por código
                if (_varGlobals.idxCatPlus != null
                    && !string.IsNullOrWhiteSpace(firstPlu)
                    && _varGlobals.idxCatPlus.TryGetValue(firstPlu, out var row))
                {
                    // Column 1 of the catalog row supplies the name; a DBNull value becomes an
                    // empty string.
                    nameMap[dayKey].Text = row?[1] is not DBNull ? row?[1]?.ToString() : string.Empty;
                }
                else
                {
                    // Clears the name when there is no catalog, the first code is blank, or the
                    // code is not in the catalog.
                    nameMap[dayKey].Clear();
                }
            }
        }
    }
}
