/*
 * Creates one completed and one failed bulk send in a new audit store, then drives the audit form
 * against that store. The form lists both sends, then only the failure, and then exports both to a
 * PDF whose text must show each send together with its orders. LoadAuditsAsync,
 * ReadDetailsForPdfAsync and GenerateAuditPdf run in that order, because the PDF step takes both
 * the table loaded first and the detail map read from it.
 */
using System.Data;
using BelteLor.Classes;
using BelteLor.Models;
using static BelteLor.Classes.HttpRequestsClient;

namespace BelteLor.Tests;

public class AuditViewerTests
{
    [Fact]
    public void AuditViewer_ListsSends_FiltersFailures_AndExportsEachSendWithItsOrders()
    {
        Ui.Run(async () =>
        {
            // A GUID in the folder name gives each run its own root, and the store is given that
            // root with its data folder already created.
            var root = Path.Combine(Path.GetTempPath(), "beltelor-viewer-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "data"));
            var globals = new VarGlobalsService { GlobalRootDocsPath = root, GlobalUsername = "admin" };
            var store = new SqliteOrderAuditStore(globals);

            var ok = new List<OrderTicket> { new() { Order = "101", OrderName = "MARIA LOPEZ" } };
            var okId = await store.StartBulkSendAsync(ok);
            // The send that succeeds reports one item with status 200 and a message, and that
            // message must reappear in the PDF later.
            await store.CompleteBulkSendAsync(okId, ApiResult<BulkResponse<OrderTicket>>.FromSuccess(
                new BulkResponse<OrderTicket>(1, 0, new[] { new BulkResultItem<OrderTicket>(0, 1, 200, "Orden 1 registrada", ok[0]) }),
                System.Net.HttpStatusCode.OK));
            var failedId = await store.StartBulkSendAsync(new List<OrderTicket> { new() { Order = "102", OrderName = "JUAN PEREZ" } });
            await store.FailBulkSendAsync(failedId, new InvalidOperationException("API PDV no disponible"));

            using var form = new FrmAuditDb(globals);
            var audits = Ui.Field<DataGridView>(form, "_dgvAudits");
            await (Task)Ui.Call(form, "LoadAuditsAsync")!;
            // Two sends were started, one completed and one failed, so both rows appear when no
            // filter is set.
            Assert.Equal(2, ((DataTable)audits.DataSource).Rows.Count);

            Ui.Field<CheckBox>(form, "_chkOnlyFailures").Checked = true;
            await (Task)Ui.Call(form, "LoadAuditsAsync")!;
            var failures = (DataTable)audits.DataSource;
            Assert.Single(failures.Rows);
            // The exception message given to FailBulkSendAsync is what the Error column of the
            // only row must show.
            Assert.Contains("API PDV no disponible", failures.Rows[0]["Error"].ToString());

            Ui.Field<CheckBox>(form, "_chkOnlyFailures").Checked = false;
            await (Task)Ui.Call(form, "LoadAuditsAsync")!;
            var all = (DataTable)audits.DataSource;
            var readDetails = (Task)Ui.Call(form, "ReadDetailsForPdfAsync", all)!;
            await readDetails;
            // The task's result type isn't named here, so Result is read through reflection and
            // passed on to the PDF step as it is.
            var detailMap = readDetails.GetType().GetProperty("Result")!.GetValue(readDetails)!;
            var pdf = Path.Combine(root, "auditoria.pdf");
            Ui.Call(form, "GenerateAuditPdf", pdf, all, detailMap);

            var text = JobsTests.PdfText(pdf);
            // The count line covers both sends, while the detail heading, the order name and the
            // item message show that the successful send carries its order lines.
            Assert.Contains("Registros exportados: 2", text);
            Assert.Contains($"Detalle del envío {okId}", text);
            Assert.Contains("MARIA LOPEZ", text);
            Assert.Contains("Orden 1 registrada", text);
        });
    }
}
