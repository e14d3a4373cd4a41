/*
 * Holds one meal of the catalog, with its start and end times kept as text. The name constructor
 * copies the name into the description and sets MealIsEnabled to 1.
 */
namespace BelteLor.Models;

public class AssistMeal
{
    public int MealId { get; set; }
    public string MealName { get; set; } = string.Empty;
    public string? MealDescription { get; set; }
    public int MealUseTimeInterval { get; set; }
    public string? MealStartTime { get; set; }
    public string? MealEndTime { get; set; }
    public int MealIsEnabled { get; set; }

    public AssistMeal() { }

    public AssistMeal(string mealName)
    {
        MealName = mealName;
        MealDescription = mealName;
        MealIsEnabled = 1;
    }
}
