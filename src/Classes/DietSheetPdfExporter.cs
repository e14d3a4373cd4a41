/*
 * Renders a diet sheet to a PDF file with QuestPDF. Generate takes a report holding a date, a meal
 * service name and patient rows, and builds a landscape Legal page from a header, a table and a
 * footer; QuestPDF spreads the table over as many pages as the rows need. Each DietSheetPdfRow
 * becomes one table row of eight cells. Those cells are added in the same order as the eight
 * column definitions and the eight header titles, so the three lists must stay aligned. AddHeader
 * and AddCell wrap text in the shared HeaderCell and BodyCell styles.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace BelteLor.Classes;

/// <summary>
/// Input for Generate; Rows supplies both the table body and the record count printed in the
/// footer.
/// </summary>
public sealed record DietSheetPdfReport(
    DateTime ReportDate,
    string MealName,
    IReadOnlyList<DietSheetPdfRow> Rows);

/// <summary>
/// Every field is a preformatted string, so the exporter prints patient data exactly as given and
/// does no date or number formatting of its own.
/// </summary>
public sealed record DietSheetPdfRow(
    string Room,
    string PatientName,
    string BirthDate,
    string Age,
    string DietType,
    string Conditions,
    string Allergies,
    string ResponsibleNurse);

public sealed class DietSheetPdfExporter
{
    public void Generate(string filePath, DietSheetPdfReport report)
    {
        // QuestPDF expects a license type to be configured before a document is generated; this is
        // a process-wide static setting, assigned again on each call.
        QuestPDF.Settings.License = LicenseType.Community;

        Document.Create(document =>
        {
            document.Page(page =>
            {
                // Legal landscape with 18 pt margins leaves the width for eight columns; every
                // text inherits the 7 pt Arial default unless a FontSize call overrides it.
                page.Size(PageSizes.Legal.Landscape());
                page.Margin(18, Unit.Point);
                page.DefaultTextStyle(text => text
                    .FontFamily("Arial")
                    .FontSize(7));

                // Header content is repeated at the top of every page QuestPDF produces.
                page.Header().Column(header =>
                {
                    header.Item().Row(row =>
                    {
                        // Relative widths 1.2, 2.8 and 2.1 sum to 6.1, so the left block gets
                        // about 20% of the row, the center about 46% and the right about 34%.
                        row.RelativeItem(1.2f).Column(left =>
                        {
                            left.Item().Text("SOLVELIN").FontSize(20).Bold();
                            left.Item().Text("HOSPITAL").FontSize(9).LetterSpacing(1);
                        });

                        row.RelativeItem(2.8f).AlignCenter().Column(center =>
                        {
                            center.Item().Text("HOJAS DE DIETAS").FontSize(16).Bold();
                            center.Item().PaddingTop(4).Text($"Servicio: {report.MealName}").FontSize(9);
                        });

                        row.RelativeItem(2.1f).AlignRight().Column(right =>
                        {
                            right.Item().Text("HOSPITAL SOLVELIN, S.A. de C.V.").FontSize(10).Bold();
                            right.Item().Text("Hojas de dietas").FontSize(8);
                            right.Item().Text($"Fecha: {report.ReportDate:dd/MM/yyyy}").FontSize(9);
                        });
                    });

                    header.Item().PaddingTop(10).Row(row =>
                    {
                        row.RelativeItem().Text("Firma de Supervisión ___________________________________").FontSize(8);
                        row.RelativeItem().Text("COMIDA _______________________").FontSize(8);
                        row.RelativeItem().Text("CENA _______________________").FontSize(8);
                    });
                });

                page.Content().PaddingTop(8).Table(table =>
                {
                    // Room (34 pt) and age (32 pt) have fixed widths; the other six share the
                    // remaining width in proportion to 1.65, 0.82, 1.28, 3.1, 1.65 and 1.1 (sum
                    // 9.6), so conditions takes about 32% of it.
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(34);
                        columns.RelativeColumn(1.65f);
                        columns.RelativeColumn(0.82f);
                        columns.ConstantColumn(32);
                        columns.RelativeColumn(1.28f);
                        columns.RelativeColumn(3.1f);
                        columns.RelativeColumn(1.65f);
                        columns.RelativeColumn(1.1f);
                    });

                    // Table header rows are repeated on each page when the table spans several
                    // pages.
                    table.Header(header =>
                    {
                        AddHeader(header, "CUARTO");
                        AddHeader(header, "NOMBRE DEL PACIENTE");
                        AddHeader(header, "FECHA NAC.");
                        AddHeader(header, "EDAD");
                        AddHeader(header, "TIPO DE DIETA");
                        AddHeader(header, "CONDICIONES");
                        AddHeader(header, "ALERGIAS");
                        AddHeader(header, "ENF. RESPONSABLE");
                    });

                    // Cells fill the table left to right and wrap to a new row after every eight,
                    // so each item must add exactly eight cells in column order; an empty Rows
                    // list leaves only the header row.
                    foreach (var item in report.Rows)
                    {
                        AddCell(table, item.Room, alignCenter: true);
                        AddCell(table, item.PatientName);
                        AddCell(table, item.BirthDate, alignCenter: true);
                        AddCell(table, item.Age, alignCenter: true);
                        AddCell(table, item.DietType);
                        AddCell(table, item.Conditions);
                        AddCell(table, item.Allergies);
                        AddCell(table, item.ResponsibleNurse);
                    }
                });

                page.Footer().Row(row =>
                {
                    // Uses local time at the moment of generation, separate from the ReportDate
                    // shown in the header.
                    row.RelativeItem().Text($"Generado: {DateTime.Now:yyyy-MM-dd HH:mm:ss}").FontSize(7);
                    row.RelativeItem().AlignCenter().Text(text =>
                    {
                        text.Span("Página ");
                        // CurrentPageNumber and TotalPages are filled in at layout time, giving
                        // text such as "Página 2 de 5".
                        text.CurrentPageNumber();
                        text.Span(" de ");
                        text.TotalPages();
                    });
                    // N0 formats the count with the current culture's group separators and no
                    // decimals, e.g. 1234 becomes "1,234" under en-US.
                    row.RelativeItem().AlignRight().Text($"Registros: {report.Rows.Count:N0}").FontSize(7);
                });
            });
        }).GeneratePdf(filePath);
    }

    private static void AddHeader(TableCellDescriptor header, string text)
    {
        header.Cell().Element(HeaderCell).AlignCenter().Text(text).Bold();
    }

    private static void AddCell(TableDescriptor table, string text, bool alignCenter = false)
    {
        // A body cell's height grows with wrapped text beyond the minimum set in BodyCell.
        var cell = table.Cell().Element(BodyCell);
        if (alignCenter)
            cell.AlignCenter().Text(text);
        else
            cell.Text(text);
    }

    /// <summary>
    /// Header cells have a 1 pt black border, light grey fill, at least 24 pt height and 2 pt
    /// padding.
    /// </summary>
    private static IContainer HeaderCell(IContainer container)
    {
        return container
            .Border(1).BorderColor(Colors.Black)
            .Background(Colors.Grey.Lighten3)
            .MinHeight(24)
            .Padding(2);
    }

    /// <summary>
    /// Body cells use a thinner 0.75 pt border and are at least 28 pt tall, so single-line rows
    /// still keep an even height.
    /// </summary>
    private static IContainer BodyCell(IContainer container)
    {
        return container
            .Border(0.75f).BorderColor(Colors.Black)
            .MinHeight(28)
            .Padding(2);
    }
}
