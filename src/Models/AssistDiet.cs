/*
 * Holds one diet of the catalog. The name constructor copies the name into the description and
 * sets DietIsEnabled to 1.
 */
namespace BelteLor.Models;

public class AssistDiet
{
    public int DietId { get; set; }
    public string DietName { get; set; } = string.Empty;
    public string? DietDescription { get; set; }
    public int DietIsEnabled { get; set; }

    public AssistDiet() { }

    public AssistDiet(string dietName)
    {
        DietName = dietName;
        DietDescription = dietName;
        DietIsEnabled = 1;
    }
}
