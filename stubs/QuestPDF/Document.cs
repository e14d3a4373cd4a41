// Stand-in for QuestPDF (not served by the package registry): a document of pages, paginated
// and written as PDF through PDFsharp.
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public sealed class Document : IDocumentContainer
{
    private readonly List<PageDescriptor> _pages = new();

    private Document()
    {
    }

    public static Document Create(Action<IDocumentContainer> handler)
    {
        var document = new Document();
        handler(document);
        return document;
    }

    internal void AddPage(PageDescriptor page) => _pages.Add(page);

    public void GeneratePdf(string filePath)
    {
        DejaVuFontResolver.Register();

        // First the content of every page set is cut into pages, so that "page N of M" is known
        // when the pages are drawn.
        var layouts = new List<(PageDescriptor Page, RenderContext Ctx, List<List<(Block Block, float Y)>> Pages, float HeaderHeight)>();
        foreach (var page in _pages)
        {
            var size = new XSize(page.PageSize.Width, page.PageSize.Height);
            var ctx = new RenderContext(XGraphics.CreateMeasureContext(size, XGraphicsUnit.Point, XPageDirection.Downwards),
                page.TextStyle(TextStyle.Default));
            var width = page.PageSize.Width - 2 * page.MarginPoints;
            var headerHeight = page.HeaderSlot.Height(ctx, width);
            var footerHeight = page.FooterSlot.Height(ctx, width);
            var contentHeight = page.PageSize.Height - 2 * page.MarginPoints - headerHeight - footerHeight;
            layouts.Add((page, ctx, Paginate(page.ContentSlot.Blocks(ctx, width), contentHeight), headerHeight));
        }

        var document = new PdfDocument();
        var total = layouts.Sum(l => l.Pages.Count);
        var number = 0;
        foreach (var (page, ctx, pages, headerHeight) in layouts)
        {
            var width = page.PageSize.Width - 2 * page.MarginPoints;
            foreach (var blocks in pages)
            {
                var pdfPage = document.AddPage();
                pdfPage.Width = XUnit.FromPoint(page.PageSize.Width);
                pdfPage.Height = XUnit.FromPoint(page.PageSize.Height);
                using var graphics = XGraphics.FromPdfPage(pdfPage);
                ctx.Graphics = graphics;
                ctx.PageNumber = ++number;
                ctx.TotalPages = total;

                var m = page.MarginPoints;
                page.HeaderSlot.Draw(ctx, m, m, width, headerHeight);
                foreach (var (block, y) in blocks)
                    block.Draw(ctx, m, m + headerHeight + y);
                var footerHeight = page.FooterSlot.Height(ctx, width);
                page.FooterSlot.Draw(ctx, m, page.PageSize.Height - m - footerHeight, width, footerHeight);
            }
        }

        document.Save(filePath);
    }

    /// <summary>
    /// Places the blocks top to bottom, opening a new page when the next one does not fit; a page
    /// that continues a table starts with its header. Spaces are dropped at the top of a page.
    /// </summary>
    private static List<List<(Block Block, float Y)>> Paginate(IEnumerable<Block> blocks, float height)
    {
        var pages = new List<List<(Block, float)>> { new() };
        var y = 0f;
        foreach (var block in blocks)
        {
            var current = pages[pages.Count - 1];
            if (y + block.Height > height && current.Count > 0)
            {
                if (block.IsSpace) continue;
                current = new List<(Block, float)>();
                pages.Add(current);
                y = 0;
                if (block.Header != null)
                {
                    current.Add((block.Header, 0));
                    y = block.Header.Height;
                }
            }

            if (block.IsSpace && current.Count == 0) continue;
            current.Add((block, y));
            y += block.Height;
        }
        return pages;
    }
}

public static class DocumentExtensions
{
    public static void Page(this IDocumentContainer document, Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        ((Document)document).AddPage(page);
    }
}

/// <summary>Gives PDFsharp the DejaVu Sans faces for every family that the program names.</summary>
internal sealed class DejaVuFontResolver : IFontResolver
{
    private const string FontFolder = "/usr/share/fonts/truetype/dejavu";

    public static void Register()
    {
        if (GlobalFontSettings.FontResolver == null)
            GlobalFontSettings.FontResolver = new DejaVuFontResolver();
    }

    public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        => new(isBold ? "DejaVuSans-Bold" : "DejaVuSans");

    public byte[] GetFont(string faceName) => File.ReadAllBytes(Path.Combine(FontFolder, faceName + ".ttf"));
}
