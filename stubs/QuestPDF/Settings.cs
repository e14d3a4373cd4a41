// Stand-in for QuestPDF (not served by the package registry): the license setting.
using QuestPDF.Infrastructure;

namespace QuestPDF;

public static class Settings
{
    /// <summary>Kept for the callers; this stand-in draws the same with any value.</summary>
    public static LicenseType? License { get; set; }
}
