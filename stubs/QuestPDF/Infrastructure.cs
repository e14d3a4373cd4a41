// Stand-in for QuestPDF (not served by the package registry): the infrastructure types that
// BelteLor names.
namespace QuestPDF.Infrastructure;

/// <summary>A slot that takes one element; the fluent methods fill it.</summary>
public interface IContainer
{
}

public interface IDocumentContainer
{
}

public enum Unit
{
    Point
}

public enum LicenseType
{
    Community,
    Professional,
    Enterprise
}

/// <summary>Named by an alias in the program; no member of it is used.</summary>
public sealed class Image
{
    private Image()
    {
    }
}

/// <summary>Text style: family, size, weight and letter spacing (in em). Each call returns a new style.</summary>
public sealed class TextStyle
{
    internal string Family { get; private set; } = "Arial";
    internal float Size { get; private set; } = 12;
    internal bool IsBold { get; private set; }
    internal float Spacing { get; private set; }

    public static TextStyle Default { get; } = new();

    public TextStyle FontFamily(string family) => With(family, Size, IsBold, Spacing);
    public TextStyle FontSize(float size) => With(Family, size, IsBold, Spacing);
    public TextStyle Bold() => With(Family, Size, true, Spacing);
    public TextStyle LetterSpacing(float spacing) => With(Family, Size, IsBold, spacing);

    private static TextStyle With(string family, float size, bool bold, float spacing)
        => new() { Family = family, Size = size, IsBold = bold, Spacing = spacing };
}
