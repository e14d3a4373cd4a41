/*
 * Normalizes text for lookups and reads PLU names and prices from an in-memory index, alongside
 * records for bulk operation results. NormalizeText uppercases text, strips accents and caches the
 * result in a NormScope passed by ref, so repeated inputs are converted only once. GetPluPrice
 * relies on _varGlobals.idxCatPlus being filled beforehand.
 */
using System.Data;
using System.Globalization;
using System.Text;

namespace BelteLor
{
    public partial class FrmMain : Form
    {
        public record BulkResultItem<T>(
            int Index,
            int? Id,
            int Status,
            string? Message,
            T? Payload);

        /// <summary>
        /// Succeeded and Failed are stored exactly as the caller passes them; nothing here checks
        /// them against the contents of Results.
        /// </summary>
        public record BulkResponse<T>(
            int Succeeded,
            int Failed,
            IReadOnlyList<BulkResultItem<T>> Results);

        // Helpers de normalización
        private sealed class TupleStringComparer
            : IEqualityComparer<(string, string)>
        {
            private static readonly StringComparer Cmp = StringComparer.Ordinal;
            public bool Equals((string, string) x, (string, string) y) =>
                Cmp.Equals(x.Item1, y.Item1) && Cmp.Equals(x.Item2, y.Item2);
            /// <summary>
            /// A null item hashes like an empty string, so the two collide in the hash, but Equals
            /// still tells them apart with an ordinal comparison.
            /// </summary>
            public int GetHashCode((string, string) obj) =>
                HashCode.Combine(
                    Cmp.GetHashCode(obj.Item1 ?? ""),
                    Cmp.GetHashCode(obj.Item2 ?? ""));
        }
        /// <summary>
        /// Turns null into an empty string, then trims and uppercases, so " abc " becomes "ABC";
        /// NormCode below does the same.
        /// </summary>
        internal static string NormKey(string s)
    => (s ?? string.Empty).Trim().ToUpperInvariant();

        // Normaliza códigos
        internal static string NormCode(string s)
            => (s ?? string.Empty).Trim().ToUpperInvariant();


        // Normaliza columnas posibles de comida en PlansDelivery
        internal static string PickColumn(DataTable t, params string[] names)
        {
            foreach (var c in names) if (t.Columns.Contains(c)) return c;
            // If no listed column exists, this returns the first requested name anyway;
            // "dietmenuid" is used only when no names are passed.
            return names.FirstOrDefault() ?? "dietmenuid";
        }

        private static string NormalizeText(string s, ref NormScope scope)
        {
            if (string.IsNullOrWhiteSpace(s)) return string.Empty;
            // The cache key is the raw input, so " a" and "a" are stored as separate entries.
            if (scope.normCache.TryGetValue(s, out var cached)) return cached;
            // FormD splits accented letters into a base letter plus a combining mark, so "é"
            // becomes "E" plus a mark that the loop below drops.
            var t = s.Trim().ToUpperInvariant().Normalize(NormalizationForm.FormD);
            var sb = new System.Text.StringBuilder(t.Length);
            foreach (var ch in t)
            {
                var cat = CharUnicodeInfo.GetUnicodeCategory(ch);
                if (cat != UnicodeCategory.NonSpacingMark) sb.Append(ch);
            }
            // Recomposes the remaining characters so the output is in composed form.
            var n = sb.ToString().Normalize(NormalizationForm.FormC);
            scope.normCache[s] = n;
            return n;
        }

        // Mapea DayOfWeek a "mon".."sun"
        internal static string DayKey(DayOfWeek d) => d switch
        {
            DayOfWeek.Monday => "mon",
            DayOfWeek.Tuesday => "tue",
            DayOfWeek.Wednesday => "wed",
            DayOfWeek.Thursday => "thu",
            DayOfWeek.Friday => "fri",
            DayOfWeek.Saturday => "sat",
            _ => "sun"
        };

        // Comida activa por hora actual, sin llamadas a BD
        private static string CurrentMealNorm(ref NormScope scope, ref MealScope meals)
        {
            // intenta por la caché horaria
            var norm = !string.IsNullOrEmpty(meals.currentMealByTime)
                ? NormalizeText(meals.currentMealByTime, ref scope)
                : (!string.IsNullOrEmpty(meals.activeMealNorm) ? meals.activeMealNorm : "");
            // blindaje: acepta solo valores válidos o desayuno
            return (norm == meals.desayunoNorm || norm == meals.comidaNorm || norm == meals.cenaNorm)
                ? norm : meals.desayunoNorm;
        }

        //------------------------------------------------------//
        //  Helper central que lee PLU, RESTRICCIONES y PRECIO  //
        //------------------------------------------------------//
        private decimal GetPluPrice(string pluCode, out string pluLongName)
        {
            pluLongName = null;

            if (string.IsNullOrWhiteSpace(pluCode) || _varGlobals.idxCatPlus == null)
                return 0m;

            // A missing code and a null row both give a price of 0 and a null name.
            if (!_varGlobals.idxCatPlus.TryGetValue(pluCode, out var row) || row == null)
                return 0m;

            pluLongName = row.ItemArray.Length > 1 ? row[1]?.ToString() : null;

            // Any conversion failure, such as DBNull, non-numeric text or a row with too few
            // columns, also returns 0, the same as a real zero price.
            try { return Convert.ToDecimal(row[3]); } // Col 3 = Precio
            catch { return 0m; }
        }
    }
}
