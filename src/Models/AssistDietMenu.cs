/*
 * Models the diet menus and the date ranges that schedule them. It also models each menu's detail,
 * which groups PLU lines by diet, meal and weekday, and the flat DietMenuRow that shows one menu,
 * diet and meal as a row of text per day. Enabled flags are ints, not bools.
 */
namespace BelteLor.Models;

public class AssistDietMenu
{
    public int DietMenuId { get; set; }
    public string DietMenuName { get; set; } = string.Empty;
    public string? DietMenuDescription { get; set; }
    public int DietMenuIsEnabled { get; set; }
}

public class AssistDietMenuSchedule
{
    public int DietMenuScheduleId { get; set; }
    public string? DietMenuScheduleName { get; set; }
    public int DietMenuId { get; set; }
    public string? DietMenuName { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public int DietMenuScheduleIsEnabled { get; set; }
}

/// <summary>
/// Detalle de un menú de dieta: por cada dieta y comida, los PLUs de cada día ("sun".."sat").
/// </summary>
public class AssistDietMenuDetail
{
    public int DietMenuId { get; set; }
    public string? DietMenuIdName { get; set; }
    /// <summary>
    /// Starts as an empty list, so a new detail can be filled by adding to it without a null check,
    /// unless a caller assigns null.
    /// </summary>
    public List<AssistDietMenuDetailDiet> Diets { get; set; } = new();
}

public class AssistDietMenuDetailDiet
{
    public int Id { get; set; }
    public int DietId { get; set; }
    public string? DietIdName { get; set; }
    public int MealId { get; set; }
    public string? MealIdName { get; set; }
    /// <summary>
    /// The default instance compares keys ignoring case, so a lookup of "Mon" finds the list stored
    /// under "mon". A dictionary assigned through the setter keeps whatever comparer it was built
    /// with.
    /// </summary>
    public Dictionary<string, List<AssistDietMenuDetailDietPlus>> PlusByDay { get; set; }
        = new(StringComparer.OrdinalIgnoreCase);
}

public class AssistDietMenuDetailDietPlus
{
    public int? Id { get; set; }
    public int LineOrder { get; set; }
    public string Plu { get; set; } = string.Empty;
    public decimal Quantity { get; set; }
    public string? PluName { get; set; }
    public bool IsMod { get; set; }
}

/// <summary>
/// Fila de la vista de programación de menús (FrmData): un menú, dieta y comida por día.
/// </summary>
public class DietMenuRow
{
    public int Id { get; set; }
    public string? Menu { get; set; }
    public string? Dieta { get; set; }
    public string? Comida { get; set; }
    public string? Sun { get; set; }
    public string? Mon { get; set; }
    public string? Tue { get; set; }
    public string? Wed { get; set; }
    public string? Thu { get; set; }
    public string? Fri { get; set; }
    public string? Sat { get; set; }
}
