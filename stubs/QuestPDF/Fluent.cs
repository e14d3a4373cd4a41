// Stand-in for QuestPDF (not served by the package registry): the fluent API that BelteLor calls,
// building the element tree of stubs/QuestPDF/Layout.cs.
using QuestPDF.Elements;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public sealed class PageDescriptor
{
    internal PageSize PageSize = PageSizes.Letter;
    internal float MarginPoints;
    internal Func<TextStyle, TextStyle> TextStyle = s => s;
    internal readonly Slot HeaderSlot = new();
    internal readonly Slot ContentSlot = new();
    internal readonly Slot FooterSlot = new();

    public void Size(PageSize pageSize) => PageSize = pageSize;

    /// <summary>
    /// The unit argument is ignored in this stub, so the value is always taken as points, unlike
    /// QuestPDF, which converts it from the given unit to points.
    /// </summary>
    public void Margin(float value, Unit unit = Unit.Point) => MarginPoints = value;

    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => TextStyle = handler;

    public IContainer Header() => HeaderSlot;

    public IContainer Content() => ContentSlot;

    public IContainer Footer() => FooterSlot;
}

public sealed class ColumnDescriptor
{
    internal readonly ColumnElement Column = new();

    public IContainer Item()
    {
        var slot = new Slot(Column);
        Column.Items.Add(slot);
        return slot;
    }

    public void Spacing(float value) => Column.Spacing = value;
}

public sealed class RowDescriptor
{
    internal readonly RowElement Row = new();

    public IContainer RelativeItem(float size = 1)
    {
        var slot = new Slot(Row);
        Row.Items.Add((slot, size));
        return slot;
    }
}

public sealed class TableColumnsDefinitionDescriptor
{
    internal readonly TableElement Table;

    internal TableColumnsDefinitionDescriptor(TableElement table) => Table = table;

    public void ConstantColumn(float width) => Table.Columns.Add((true, width));

    public void RelativeColumn(float size = 1) => Table.Columns.Add((false, size));
}

public sealed class TableCellDescriptor
{
    private readonly List<Slot> _cells;
    private readonly TableElement _table;

    internal TableCellDescriptor(TableElement table, List<Slot> cells)
    {
        _table = table;
        _cells = cells;
    }

    public IContainer Cell()
    {
        var slot = new Slot(_table);
        _cells.Add(slot);
        return slot;
    }
}

public sealed class TableDescriptor
{
    internal readonly TableElement Table = new();

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler)
        => handler(new TableColumnsDefinitionDescriptor(Table));

    public void Header(Action<TableCellDescriptor> handler)
        => handler(new TableCellDescriptor(Table, Table.HeaderCells));

    public IContainer Cell() => new TableCellDescriptor(Table, Table.Cells).Cell();
}

/// <summary>The style of a whole text block.</summary>
public sealed class TextBlockDescriptor
{
    private readonly TextElement _text;

    internal TextBlockDescriptor(TextElement text) => _text = text;

    public TextBlockDescriptor Bold() => With(s => s.Bold());

    public TextBlockDescriptor FontSize(float size) => With(s => s.FontSize(size));

    public TextBlockDescriptor LetterSpacing(float spacing) => With(s => s.LetterSpacing(spacing));

    private TextBlockDescriptor With(Func<TextStyle, TextStyle> style)
    {
        _text.Style.Add(style);
        return this;
    }
}

/// <summary>Text made of spans, page numbers included.</summary>
public sealed class TextDescriptor
{
    internal readonly TextElement Text = new();

    public void Span(string text) => Text.Spans.Add((SpanKind.Text, text));

    public void CurrentPageNumber() => Text.Spans.Add((SpanKind.PageNumber, ""));

    public void TotalPages() => Text.Spans.Add((SpanKind.TotalPages, ""));
}

public static class ContainerExtensions
{
    private static Slot AsSlot(IContainer container) => (Slot)container;

    private static IContainer Wrap(IContainer container, Decorator decorator)
    {
        AsSlot(container).Set(decorator);
        return decorator.Inner;
    }

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
    {
        var descriptor = new ColumnDescriptor();
        handler(descriptor);
        AsSlot(container).Set(descriptor.Column);
    }

    public static void Row(this IContainer container, Action<RowDescriptor> handler)
    {
        var descriptor = new RowDescriptor();
        handler(descriptor);
        AsSlot(container).Set(descriptor.Row);
    }

    public static void Table(this IContainer container, Action<TableDescriptor> handler)
    {
        var descriptor = new TableDescriptor();
        handler(descriptor);
        AsSlot(container).Set(descriptor.Table);
    }

    public static TextBlockDescriptor Text(this IContainer container, string? text)
    {
        var element = AsSlot(container).Set(new TextElement());
        element.Spans.Add((SpanKind.Text, text ?? ""));
        return new TextBlockDescriptor(element);
    }

    public static void Text(this IContainer container, Action<TextDescriptor> handler)
    {
        var descriptor = new TextDescriptor();
        handler(descriptor);
        AsSlot(container).Set(descriptor.Text);
    }

    public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

    public static IContainer AlignCenter(this IContainer container)
        => Wrap(container, new AlignmentElement { Alignment = HorizontalAlignment.Center });

    public static IContainer AlignRight(this IContainer container)
        => Wrap(container, new AlignmentElement { Alignment = HorizontalAlignment.Right });

    public static IContainer Padding(this IContainer container, float value)
        => Wrap(container, new PaddingElement { Left = value, Top = value, Right = value, Bottom = value });

    public static IContainer PaddingTop(this IContainer container, float value)
        => Wrap(container, new PaddingElement { Top = value });

    public static IContainer Border(this IContainer container, float value)
        => Wrap(container, new BorderElement { Left = value, Top = value, Right = value, Bottom = value });

    public static IContainer BorderBottom(this IContainer container, float value)
        => Wrap(container, new BorderElement { Bottom = value });

    /// <summary>Colours the border that this container is the inside of.</summary>
    public static IContainer BorderColor(this IContainer container, string color)
    {
        if (AsSlot(container).Owner is BorderElement border) border.Color = color;
        return container;
    }

    public static IContainer Background(this IContainer container, string color)
        => Wrap(container, new BackgroundElement { Color = color });

    public static IContainer MinHeight(this IContainer container, float value)
        => Wrap(container, new MinHeightElement { MinHeight = value });
}
