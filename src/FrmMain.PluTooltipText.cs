/*
 * Builds a fixed-width text tooltip for a list of PLU rows: the header, a rule line, column
 * titles, then one aligned line per row with code, name, right-aligned quantity and a
 * one-character flag. Helpers format quantities with two decimals, look up a PLU's long name in
 * the catalog table, and shorten names with an ellipsis.
 */
using System.Data;

namespace BelteLor
{
    public partial class FrmMain : Form
    {
        #region Tooltip de PLUs

        // Prettify tooltip (aligned columns)
        private string BuildPluTooltipTextPretty(
    string header,
    List<(string Plu, string Name, string Qty, string Mod)> rows)
        {
            // ajustá si cambiás anchos
            const int WPLU = 5;
            const int WNOM = 35;
            const int WQTY = 7;
            const int WMOD = 1;

            // 5+2+35+2+7+2+1 = 54, so the rule line under the header is 54 characters wide.
            int innerW = WPLU + 2 + WNOM + 2 + WQTY + 2 + WMOD; // "PLU" + "  " + "NOMBRE" + "  " + "QTY" + "  " + "M"
            var sb = new System.Text.StringBuilder();

            sb.AppendLine(header);
            sb.AppendLine(new string('─', innerW));

            // Encabezado de columnas
            sb.AppendLine(
                $"{"PLU".PadRight(WPLU)}" + "  " +
                $"{"NOMBRE".PadRight(WNOM)}" + "  " +
                $"{"QTY".PadLeft(WQTY)}" + "  " +
                $"{"M"}"
            );

            foreach (var it in rows)
            {
                string codPlu = (it.Plu ?? "").Trim();
                // The name is cut to 35 columns with Trunc.
                string nombre = Trunc((it.Name ?? "").Trim(), WNOM);
                // PadLeft never shortens, so a quantity longer than 7 characters shifts the flag
                // column right.
                string qty = (it.Qty ?? "0.00").PadLeft(WQTY);
                // Only the first character of Mod is kept; a null or empty Mod becomes a space.
                string mod = (it.Mod ?? " ").Length > 0 ? (it.Mod ?? " ").Substring(0, 1) : " ";

                sb.AppendLine(
                    $"{codPlu.PadRight(WPLU)}" + "  " +
                    $"{nombre.PadRight(WNOM)}" + "  " +
                    $"{qty}" + "  " +
                    $"{mod}"
                );
            }

            return sb.ToString();
        }

        private static string FormatQtySafe(decimal q)
        {
            // Invariant culture keeps "." as the decimal separator, so 3.456m gives "3.46".
            return q.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
        }

        private string LookupPluNameSafe(string plu)
        {
            try
            {
                // A missing table, no match or any exception all yield an empty name.
                if (_varGlobals?.DtCatPlus == null)
                    return "";

                // Ids are trimmed and compared ignoring case, and the first matching row wins.
                var row = _varGlobals.DtCatPlus.AsEnumerable()
                    .FirstOrDefault(r =>
                        string.Equals((r.Field<string>("Id") ?? "").Trim(),
                                      plu.Trim(),
                                      StringComparison.OrdinalIgnoreCase));

                return row?.Field<string>("Nombre_Largo") ?? "";
            }
            catch { return ""; }
        }

        private static string Trunc(string s, int max)
        {
            if (string.IsNullOrEmpty(s)) return "";
            // With max 35, a 40-character name becomes its first 34 characters plus "…", 35 in
            // all.
            return (s.Length <= max) ? s : s.Substring(0, Math.Max(0, max - 1)) + "…";
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
