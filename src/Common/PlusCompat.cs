namespace BelteLor.Common;

/// <summary>
/// Utilidades para los PLUs por día de un menú de dieta (claves "sun".."sat").
/// </summary>
public static class PlusCompat
{
    public static readonly string[] DayKeys = { "sun", "mon", "tue", "wed", "thu", "fri", "sat" };

    /// <summary>
    /// Garantiza que existan los siete días, cada uno con una lista (nunca null).
    /// </summary>
    public static void EnsureAllDays(Dictionary<string, List<AssistDietMenuDetailDietPlus>> plusByDay)
    {
        if (plusByDay == null) return;

        foreach (var day in DayKeys)
        {
            if (!plusByDay.TryGetValue(day, out var list) || list == null)
                plusByDay[day] = new List<AssistDietMenuDetailDietPlus>();
        }
    }

    /// <summary>
    /// Copia profunda de los PLUs por día; el diccionario resultante ignora mayúsculas en las claves.
    /// </summary>
    public static Dictionary<string, List<AssistDietMenuDetailDietPlus>> ClonePlus(
        Dictionary<string, List<AssistDietMenuDetailDietPlus>>? plusByDay)
    {
        var copy = new Dictionary<string, List<AssistDietMenuDetailDietPlus>>(StringComparer.OrdinalIgnoreCase);
        if (plusByDay != null)
        {
            foreach (var kv in plusByDay)
                copy[NormalizeDay(kv.Key)] = CloneList(kv.Value);
        }
        EnsureAllDays(copy);
        return copy;
    }

    /// <summary>
    /// Copia profunda de una lista de PLUs; los elementos null se omiten.
    /// </summary>
    public static List<AssistDietMenuDetailDietPlus> CloneList(IEnumerable<AssistDietMenuDetailDietPlus>? list)
    {
        if (list == null) return new List<AssistDietMenuDetailDietPlus>();

        return list.Where(p => p != null).Select(p => new AssistDietMenuDetailDietPlus
        {
            Id = p.Id,
            LineOrder = p.LineOrder,
            Plu = p.Plu,
            Quantity = p.Quantity,
            PluName = p.PluName,
            IsMod = p.IsMod
        }).ToList();
    }

    /// <summary>
    /// Convierte un nombre de día ("Monday", "MON", "lunes") a su clave de tres letras ("mon").
    /// </summary>
    public static string NormalizeDay(string? day)
    {
        var d = (day ?? string.Empty).Trim().ToLowerInvariant();
        return d switch
        {
            "domingo" or "dom" => "sun",
            "lunes" or "lun" => "mon",
            "martes" or "mar" => "tue",
            "miercoles" or "miércoles" or "mie" or "mié" => "wed",
            "jueves" or "jue" => "thu",
            "viernes" or "vie" => "fri",
            "sabado" or "sábado" or "sab" or "sáb" => "sat",
            _ => d.Length >= 3 ? d.Substring(0, 3) : d
        };
    }
}
