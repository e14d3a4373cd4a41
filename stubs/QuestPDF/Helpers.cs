// Stand-in for QuestPDF (not served by the package registry): page sizes and colours.
namespace QuestPDF.Helpers;

/// <summary>A page size in points.</summary>
public sealed class PageSize
{
    public float Width { get; }
    public float Height { get; }

    public PageSize(float width, float height)
    {
        Width = width;
        Height = height;
    }

    /// <summary>The same size with the longer side across.</summary>
    public PageSize Landscape() => new(Math.Max(Width, Height), Math.Min(Width, Height));
}

public static class PageSizes
{
    public static PageSize Letter => new(612, 792);
    public static PageSize Legal => new(612, 1008);
}

/// <summary>Colours as "#RRGGBB".</summary>
public static class Colors
{
    public const string Black = "#000000";
    public const string White = "#FFFFFF";

    public static class Grey
    {
        public const string Lighten1 = "#BDBDBD";
        public const string Lighten2 = "#E0E0E0";
        public const string Lighten3 = "#EEEEEE";
    }
}
