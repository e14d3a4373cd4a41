// Stand-in for QuestPDF (not served by the package registry): the layout engine behind the fluent
// calls. Elements measure their height for a given width and draw themselves through PDFsharp;
// the page content is cut into blocks (column items, table rows) that are placed page by page,
// with a table's header repeated at the top of each page that it continues on.
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

internal sealed class RenderContext
{
    public RenderContext(XGraphics graphics, TextStyle defaultStyle)
    {
        Graphics = graphics;
        DefaultStyle = defaultStyle;
    }

    public XGraphics Graphics { get; set; }
    public TextStyle DefaultStyle { get; }
    public int PageNumber { get; set; }
    public int TotalPages { get; set; }
}

/// <summary>A piece of page content that is placed whole on one page.</summary>
internal sealed class Block
{
    public Block(float height, Action<RenderContext, float, float> draw, bool isSpace = false)
    {
        Height = height;
        Draw = draw;
        IsSpace = isSpace;
    }

    public float Height { get; }
    public Action<RenderContext, float, float> Draw { get; }
    public bool IsSpace { get; }

    /// <summary>The table header drawn first when this block opens a page.</summary>
    public Block? Header { get; set; }

    public static Block Space(float height) => new(height, (_, _, _) => { }, isSpace: true);
}

internal abstract class Element
{
    public abstract float Height(RenderContext ctx, float width);

    public abstract void Draw(RenderContext ctx, float x, float y, float width, float height);

    /// <summary>The width that the content needs, at most maxWidth.</summary>
    public virtual float NaturalWidth(RenderContext ctx, float maxWidth) => maxWidth;

    public virtual IEnumerable<Block> Blocks(RenderContext ctx, float width)
    {
        var height = Height(ctx, width);
        yield return new Block(height, (c, x, y) => Draw(c, x, y, width, height));
    }

    /// <summary>
    /// The alpha of the result is always 255 and only six-digit hex is read in this stub, unlike
    /// QuestPDF, which also accepts colours with an alpha part such as #AARRGGBB.
    /// </summary>
    internal static XColor ParseColor(string color)
    {
        var hex = color.TrimStart('#');
        var argb = Convert.ToInt32(hex, 16);
        return XColor.FromArgb(255, (argb >> 16) & 0xFF, (argb >> 8) & 0xFF, argb & 0xFF);
    }
}

/// <summary>The container that the fluent calls fill with one element.</summary>
internal sealed class Slot : Element, IContainer
{
    public Slot(Element? owner = null)
    {
        Owner = owner;
    }

    /// <summary>The element whose inside this slot is (BorderColor looks for its border).</summary>
    public Element? Owner { get; }
    public Element? Child { get; set; }

    public T Set<T>(T element) where T : Element
    {
        Child = element;
        return element;
    }

    public override float Height(RenderContext ctx, float width) => Child?.Height(ctx, width) ?? 0;

    public override void Draw(RenderContext ctx, float x, float y, float width, float height)
        => Child?.Draw(ctx, x, y, width, height);

    public override float NaturalWidth(RenderContext ctx, float maxWidth)
        => Child?.NaturalWidth(ctx, maxWidth) ?? 0;

    public override IEnumerable<Block> Blocks(RenderContext ctx, float width)
        => Child?.Blocks(ctx, width) ?? Enumerable.Empty<Block>();
}

internal abstract class Decorator : Element
{
    protected Decorator()
    {
        Inner = new Slot(this);
    }

    public Slot Inner { get; }

    public override float Height(RenderContext ctx, float width) => Inner.Height(ctx, width);

    public override float NaturalWidth(RenderContext ctx, float maxWidth) => Inner.NaturalWidth(ctx, maxWidth);
}

internal sealed class PaddingElement : Decorator
{
    public float Left, Top, Right, Bottom;

    public override float Height(RenderContext ctx, float width)
        => Top + Bottom + Inner.Height(ctx, Math.Max(0, width - Left - Right));

    public override float NaturalWidth(RenderContext ctx, float maxWidth)
        => Left + Right + Inner.NaturalWidth(ctx, Math.Max(0, maxWidth - Left - Right));

    public override void Draw(RenderContext ctx, float x, float y, float width, float height)
        => Inner.Draw(ctx, x + Left, y + Top, Math.Max(0, width - Left - Right), Math.Max(0, height - Top - Bottom));

    public override IEnumerable<Block> Blocks(RenderContext ctx, float width)
    {
        if (Top > 0) yield return Block.Space(Top);
        foreach (var block in Inner.Blocks(ctx, Math.Max(0, width - Left - Right)))
        {
            var inner = block;
            yield return new Block(inner.Height, (c, x, y) => inner.Draw(c, x + Left, y), inner.IsSpace) { Header = inner.Header };
        }
        if (Bottom > 0) yield return Block.Space(Bottom);
    }
}

internal sealed class BorderElement : Decorator
{
    public float Left, Top, Right, Bottom;
    public string Color = "#000000";

    public override void Draw(RenderContext ctx, float x, float y, float width, float height)
    {
        Inner.Draw(ctx, x, y, width, height);
        var color = ParseColor(Color);
        var g = ctx.Graphics;
        if (Top > 0) g.DrawLine(new XPen(color, Top), x, y, x + width, y);
        if (Bottom > 0) g.DrawLine(new XPen(color, Bottom), x, y + height, x + width, y + height);
        if (Left > 0) g.DrawLine(new XPen(color, Left), x, y, x, y + height);
        if (Right > 0) g.DrawLine(new XPen(color, Right), x + width, y, x + width, y + height);
    }
}

internal sealed class BackgroundElement : Decorator
{
    public string Color = "#FFFFFF";

    public override void Draw(RenderContext ctx, float x, float y, float width, float height)
    {
        ctx.Graphics.DrawRectangle(new XSolidBrush(ParseColor(Color)), x, y, width, height);
        Inner.Draw(ctx, x, y, width, height);
    }
}

internal sealed class MinHeightElement : Decorator
{
    public float MinHeight;

    public override float Height(RenderContext ctx, float width) => Math.Max(MinHeight, Inner.Height(ctx, width));

    public override void Draw(RenderContext ctx, float x, float y, float width, float height)
        => Inner.Draw(ctx, x, y, width, height);
}

internal enum HorizontalAlignment
{
    Center,
    Right
}

internal sealed class AlignmentElement : Decorator
{
    public HorizontalAlignment Alignment;

    public override float Height(RenderContext ctx, float width)
        => Inner.Height(ctx, Inner.NaturalWidth(ctx, width));

    public override float NaturalWidth(RenderContext ctx, float maxWidth) => maxWidth;

    public override void Draw(RenderContext ctx, float x, float y, float width, float height)
    {
        var natural = Inner.NaturalWidth(ctx, width);
        var offset = Alignment == HorizontalAlignment.Center ? (width - natural) / 2 : width - natural;
        Inner.Draw(ctx, x + offset, y, natural, height);
    }
}

internal sealed class ColumnElement : Element
{
    public readonly List<Slot> Items = new();
    public float Spacing;

    public override float Height(RenderContext ctx, float width)
        => Items.Sum(i => i.Height(ctx, width)) + Spacing * Math.Max(0, Items.Count - 1);

    public override float NaturalWidth(RenderContext ctx, float maxWidth)
        => Items.Count == 0 ? 0 : Items.Max(i => i.NaturalWidth(ctx, maxWidth));

    public override void Draw(RenderContext ctx, float x, float y, float width, float height)
    {
        foreach (var item in Items)
        {
            var h = item.Height(ctx, width);
            item.Draw(ctx, x, y, width, h);
            y += h + Spacing;
        }
    }

    public override IEnumerable<Block> Blocks(RenderContext ctx, float width)
    {
        for (var i = 0; i < Items.Count; i++)
        {
            if (i > 0 && Spacing > 0) yield return Block.Space(Spacing);
            foreach (var block in Items[i].Blocks(ctx, width)) yield return block;
        }
    }
}

internal sealed class RowElement : Element
{
    public readonly List<(Slot Slot, float Weight)> Items = new();

    private float[] Widths(float width)
    {
        var total = Items.Sum(i => i.Weight);
        return Items.Select(i => total <= 0 ? 0 : width * i.Weight / total).ToArray();
    }

    public override float Height(RenderContext ctx, float width)
    {
        var widths = Widths(width);
        return Items.Count == 0 ? 0 : Items.Select((i, n) => i.Slot.Height(ctx, widths[n])).Max();
    }

    public override void Draw(RenderContext ctx, float x, float y, float width, float height)
    {
        var widths = Widths(width);
        for (var n = 0; n < Items.Count; n++)
        {
            Items[n].Slot.Draw(ctx, x, y, widths[n], height);
            x += widths[n];
        }
    }
}

internal sealed class TableElement : Element
{
    public readonly List<(bool Constant, float Size)> Columns = new();
    public readonly List<Slot> HeaderCells = new();
    public readonly List<Slot> Cells = new();

    private float[] Widths(float width)
    {
        var fixedWidth = Columns.Where(c => c.Constant).Sum(c => c.Size);
        var relative = Columns.Where(c => !c.Constant).Sum(c => c.Size);
        var left = Math.Max(0, width - fixedWidth);
        return Columns.Select(c => c.Constant ? c.Size : (relative <= 0 ? 0 : left * c.Size / relative)).ToArray();
    }

    private IEnumerable<List<Slot>> RowsOf(List<Slot> cells)
    {
        var count = Math.Max(1, Columns.Count);
        for (var i = 0; i < cells.Count; i += count)
            yield return cells.Skip(i).Take(count).ToList();
    }

    private Block RowBlock(RenderContext ctx, List<Slot> row, float[] widths)
    {
        var height = row.Select((c, n) => c.Height(ctx, widths[n])).DefaultIfEmpty(0).Max();
        return new Block(height, (c, x, y) =>
        {
            for (var n = 0; n < row.Count; n++)
            {
                row[n].Draw(c, x, y, widths[n], height);
                x += widths[n];
            }
        });
    }

    public override float Height(RenderContext ctx, float width) => Blocks(ctx, width).Sum(b => b.Height);

    public override void Draw(RenderContext ctx, float x, float y, float width, float height)
    {
        foreach (var block in Blocks(ctx, width))
        {
            block.Draw(ctx, x, y);
            y += block.Height;
        }
    }

    public override IEnumerable<Block> Blocks(RenderContext ctx, float width)
    {
        var widths = Widths(width);
        Block? header = null;
        if (HeaderCells.Count > 0)
        {
            var rows = RowsOf(HeaderCells).Select(r => RowBlock(ctx, r, widths)).ToList();
            header = new Block(rows.Sum(r => r.Height), (c, x, y) =>
            {
                foreach (var r in rows)
                {
                    r.Draw(c, x, y);
                    y += r.Height;
                }
            });
            yield return header;
        }

        foreach (var row in RowsOf(Cells))
        {
            var block = RowBlock(ctx, row, widths);
            block.Header = header;
            yield return block;
        }
    }
}

internal enum SpanKind
{
    Text,
    PageNumber,
    TotalPages
}

/// <summary>
/// Text yields a single block from the base Blocks, so a paragraph is never split and moves whole
/// to a new page in this stub, unlike QuestPDF, which continues a long text on the next page.
/// </summary>
internal sealed class TextElement : Element
{
    public readonly List<(SpanKind Kind, string Text)> Spans = new();
    public readonly List<Func<TextStyle, TextStyle>> Style = new();

    private TextStyle ResolveStyle(RenderContext ctx) => Style.Aggregate(ctx.DefaultStyle, (s, f) => f(s));

    private string Content(RenderContext ctx) => string.Concat(Spans.Select(s => s.Kind switch
    {
        SpanKind.PageNumber => ctx.PageNumber.ToString(),
        SpanKind.TotalPages => ctx.TotalPages.ToString(),
        _ => s.Text
    }));

    private static XFont Font(TextStyle style)
        => new(style.Family, style.Size, style.IsBold ? XFontStyleEx.Bold : XFontStyleEx.Regular);

    private static float LineHeight(TextStyle style) => style.Size * 1.2f;

    private static float Measure(RenderContext ctx, string text, XFont font, TextStyle style)
        => (float)ctx.Graphics.MeasureString(text, font).Width + style.Spacing * style.Size * text.Length;

    /// <summary>Breaks the text into lines that fit the width, at spaces, or inside a word too long for a line.</summary>
    private List<string> Lines(RenderContext ctx, float width, TextStyle style)
    {
        var font = Font(style);
        var lines = new List<string>();
        foreach (var paragraph in Content(ctx).Replace("\r", "").Split('\n'))
        {
            var line = "";
            foreach (var word in paragraph.Split(' '))
            {
                var candidate = line.Length == 0 ? word : line + " " + word;
                if (Measure(ctx, candidate, font, style) <= width || candidate.Length == 0)
                {
                    line = candidate;
                    continue;
                }

                if (line.Length > 0) lines.Add(line);
                line = word;
                while (line.Length > 1 && Measure(ctx, line, font, style) > width)
                {
                    var cut = line.Length - 1;
                    while (cut > 1 && Measure(ctx, line.Substring(0, cut), font, style) > width) cut--;
                    lines.Add(line.Substring(0, cut));
                    line = line.Substring(cut);
                }
            }
            lines.Add(line);
        }
        return lines;
    }

    public override float Height(RenderContext ctx, float width)
    {
        var style = ResolveStyle(ctx);
        return Lines(ctx, width, style).Count * LineHeight(style);
    }

    public override float NaturalWidth(RenderContext ctx, float maxWidth)
    {
        var style = ResolveStyle(ctx);
        var font = Font(style);
        return Math.Min(maxWidth, Lines(ctx, maxWidth, style).Select(l => Measure(ctx, l, font, style)).DefaultIfEmpty(0).Max() + 0.5f);
    }

    public override void Draw(RenderContext ctx, float x, float y, float width, float height)
    {
        var style = ResolveStyle(ctx);
        var font = Font(style);
        var lineHeight = LineHeight(style);
        foreach (var line in Lines(ctx, width, style))
        {
            if (style.Spacing == 0)
            {
                ctx.Graphics.DrawString(line, font, XBrushes.Black, new XRect(x, y, width, lineHeight), XStringFormats.TopLeft);
            }
            else
            {
                var cx = x;
                foreach (var ch in line)
                {
                    var s = ch.ToString();
                    ctx.Graphics.DrawString(s, font, XBrushes.Black, new XRect(cx, y, width, lineHeight), XStringFormats.TopLeft);
                    cx += Measure(ctx, s, font, style);
                }
            }
            y += lineHeight;
        }
    }
}
