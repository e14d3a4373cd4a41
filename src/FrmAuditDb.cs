/*
 * Shows a read-only browser over a SQLite audit database of order sends: a filter bar, a grid of
 * sends, a grid of per-order details for the selected send, and a text box for stored JSON.
 * LoadAuditsAsync queries the send table using the date, search and failure filters. Selecting a
 * send fires the grid's SelectionChanged event, which loads its details. The buttons and
 * double-clicks read request, response or payload bodies through ReadCompressedJsonAsync. Export
 * reloads the grid, reads every listed send's details on one connection and renders them with
 * QuestPDF. Each query opens its own short-lived connection to the path fixed in the constructor.
 */
using System.Data;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelteLor.Classes;

using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace BelteLor;

public sealed class FrmAuditDb : Form
{
    /// <summary>
    /// Supplies the root documents folder from which the database path is built.
    /// </summary>
    private readonly VarGlobalsService _varGlobals;
    /// <summary>
    /// Fixed once in the constructor; every query and the existence checks use this one path, so
    /// changing the root folder later has no effect on an open form.
    /// </summary>
    private readonly string _databasePath;

    private readonly DataGridView _dgvAudits = new();
    private readonly DataGridView _dgvDetails = new();
    /// <summary>
    /// Single viewer shared by the request, response and payload actions; it is cleared whenever a
    /// new detail set loads or the detail grid loses its current row.
    /// </summary>
    private readonly TextBox _txbJson = new();

    private readonly DateTimePicker _dtpFrom = new();
    private readonly DateTimePicker _dtpTo = new();
    private readonly TextBox _txbSearch = new();
    private readonly CheckBox _chkOnlyFailures = new();
    private readonly Label _lblSummary = new();

    private readonly Button _btnRefresh = new();
    private readonly Button _btnRequest = new();
    private readonly Button _btnResponse = new();
    private readonly Button _btnPayload = new();
    private readonly Button _btnExportPdf = new();
    private readonly Button _btnClose = new();

    private readonly SplitContainer _mainSplit = new();
    private readonly SplitContainer _bottomSplit = new();
    private readonly Panel _topPanel = new();

    public FrmAuditDb(VarGlobalsService varGlobals)
    {
        // Must be assigned before GetDataDirectory runs on the next line, because that method
        // reads the root folder from it.
        _varGlobals = varGlobals;
        _databasePath = Path.Combine(GetDataDirectory(), "orders_audit.db");

        _dgvAudits.Name = "dgvAuditSends";
        _dgvDetails.Name = "dgvAuditDetails";

        InitializeUi();
    }

    protected override async void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        // The audit grid is filled once when the form is first shown; later reloads come from the
        // refresh button, Enter in the search box or an export.
        await LoadAuditsAsync();
    }

    private void InitializeUi()
    {
        Text = "Auditoría de envíos PDV";
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        StartPosition = FormStartPosition.CenterParent;
        // S returns its argument unchanged here, so these sizes are in 96-DPI design pixels.
        MinimumSize = new System.Drawing.Size(S(1100), S(720));
        Size = new System.Drawing.Size(S(1200), S(780));
        Font = new System.Drawing.Font("Segoe UI", 9F);

        _topPanel.Dock = DockStyle.Top;
        _topPanel.Height = S(92);
        _topPanel.Padding = new Padding(S(10), S(8), S(10), S(8));

        _mainSplit.Dock = DockStyle.Fill;
        _mainSplit.Orientation = Orientation.Horizontal;
        // This initial distance may be replaced by ApplyDpiLayout, which clamps it to the
        // container height.
        _mainSplit.SplitterDistance = S(320);
        _mainSplit.SplitterWidth = S(4);

        _bottomSplit.Dock = DockStyle.Fill;
        _bottomSplit.Orientation = Orientation.Vertical;
        _bottomSplit.SplitterDistance = S(520);
        _bottomSplit.SplitterWidth = S(4);

        _dtpFrom.Format = DateTimePickerFormat.Short;
        _dtpFrom.Value = DateTime.Today.AddDays(-7);
        _dtpFrom.Width = S(110);

        _dtpTo.Format = DateTimePickerFormat.Short;
        _dtpTo.Value = DateTime.Today;
        _dtpTo.Width = S(110);

        _txbSearch.Width = S(260);

        _chkOnlyFailures.Text = "Solo fallas";
        _chkOnlyFailures.AutoSize = true;

        ConfigureButton(_btnRefresh, "Actualizar", 96);
        ConfigureButton(_btnRequest, "Ver request", 92);
        ConfigureButton(_btnResponse, "Ver response", 96);
        ConfigureButton(_btnPayload, "Ver payload", 92);
        ConfigureButton(_btnExportPdf, "Exportar PDF", 104);
        ConfigureButton(_btnClose, "Cerrar", 80);

        // The lambdas are async void event handlers; each awaits its task so the UI thread stays
        // responsive during the SQLite read.
        _btnRefresh.Click += async (_, _) => await LoadAuditsAsync();
        _btnRequest.Click += async (_, _) => await ShowAuditJsonAsync("request_body", "Request");
        _btnResponse.Click += async (_, _) => await ShowAuditJsonAsync("response_body", "Response");
        _btnPayload.Click += async (_, _) => await ShowDetailJsonAsync();
        _btnExportPdf.Click += async (_, _) => await ExportPdfAsync();
        _btnClose.Click += (_, _) => Close();

        // Pressing Enter in the search box reruns the query with the current filters.
        _txbSearch.KeyDown += async (_, e) =>
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Keeps the Enter key from being processed any further by the single-line text
                // box.
                e.SuppressKeyPress = true;
                await LoadAuditsAsync();
            }
        };

        var topFlow = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            FlowDirection = FlowDirection.LeftToRight,
            AutoScroll = true,
            WrapContents = true
        };

        topFlow.Controls.Add(CreateLabel("Desde"));
        topFlow.Controls.Add(_dtpFrom);
        topFlow.Controls.Add(CreateLabel("Hasta"));
        topFlow.Controls.Add(_dtpTo);
        topFlow.Controls.Add(CreateLabel("Buscar"));
        topFlow.Controls.Add(_txbSearch);
        topFlow.Controls.Add(_chkOnlyFailures);
        topFlow.Controls.Add(_btnRefresh);
        topFlow.Controls.Add(_btnRequest);
        topFlow.Controls.Add(_btnResponse);
        topFlow.Controls.Add(_btnPayload);
        topFlow.Controls.Add(_btnExportPdf);
        topFlow.Controls.Add(_btnClose);

        _topPanel.Controls.Add(topFlow);

        ConfigureGrid(_dgvAudits);
        ConfigureGrid(_dgvDetails);

        // Changing the current send reloads its details. Setting a new DataSource in
        // LoadAuditsAsync also moves the current row, so details follow each reload.
        _dgvAudits.SelectionChanged += async (_, _) => await LoadSelectedAuditDetailsAsync();
        // Details have no async load of their own; only the JSON viewer is cleared when no detail
        // row is current.
        _dgvDetails.SelectionChanged += (_, _) => ClearJsonIfNoDetail();

        // Double-clicking a send shows its response body, the same as the "Ver response" button.
        _dgvAudits.CellDoubleClick += async (_, _) => await ShowAuditJsonAsync("response_body", "Response");
        _dgvDetails.CellDoubleClick += async (_, _) => await ShowDetailJsonAsync();

        _txbJson.Dock = DockStyle.Fill;
        _txbJson.Multiline = true;
        _txbJson.ReadOnly = true;
        _txbJson.ScrollBars = ScrollBars.Both;
        _txbJson.WordWrap = false;
        _txbJson.Font = new System.Drawing.Font("Consolas", 9F);
        _txbJson.BackColor = System.Drawing.Color.White;

        _lblSummary.Dock = DockStyle.Bottom;
        _lblSummary.Height = S(26);
        _lblSummary.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        _lblSummary.Padding = new Padding(S(8), 0, 0, 0);
        _lblSummary.BorderStyle = BorderStyle.FixedSingle;

        _mainSplit.Panel1.Controls.Add(_dgvAudits);

        _bottomSplit.Panel1.Controls.Add(_dgvDetails);
        _bottomSplit.Panel2.Controls.Add(_txbJson);

        _mainSplit.Panel2.Controls.Add(_bottomSplit);

        // The fill control is added first and the edge-docked ones after it. WinForms lays out
        // docking from the last-added control back, so the top panel and summary label claim their
        // edges before the splitter takes the remaining space.
        Controls.Add(_mainSplit);
        Controls.Add(_lblSummary);
        Controls.Add(_topPanel);

        ApplyDpiLayout();
    }

    /// <summary>
    /// Reapplies the scaled sizes and keeps both splitters inside their containers. For example,
    /// with a main splitter height of 500, the distance becomes min(500 - 220, 320) = 280, leaving
    /// 220 pixels for the lower half.
    /// </summary>
    private void ApplyDpiLayout()
    {
        MinimumSize = new System.Drawing.Size(S(1100), S(720));

        _topPanel.Height = S(92);
        _topPanel.Padding = new Padding(S(10), S(8), S(10), S(8));
        _lblSummary.Height = S(26);
        _mainSplit.SplitterWidth = S(4);
        _bottomSplit.SplitterWidth = S(4);

        // When the container is 260 pixels high or less, the distance set earlier is left alone
        // rather than being pushed near or below zero.
        if (_mainSplit.Height > S(260))
        {
            _mainSplit.SplitterDistance = Math.Min(_mainSplit.Height - S(220), S(320));
        }

        // Same clamp for the side-by-side split: a width of 800 gives min(800 - 360, 520) = 440,
        // keeping 360 pixels for the JSON viewer.
        if (_bottomSplit.Width > S(420))
        {
            _bottomSplit.SplitterDistance = Math.Min(_bottomSplit.Width - S(360), S(520));
        }

        // Overrides the unscaled height of 20 that ConfigureGrid puts on the row templates.
        _dgvAudits.RowTemplate.Height = S(20);
        _dgvDetails.RowTemplate.Height = S(20);
    }

    /// <summary>False when the database is missing or the read fails.</summary>
    private async Task<bool> LoadAuditsAsync()
    {
        // A missing file resets all three views and the summary label, so nothing from an earlier
        // load stays on screen.
        if (!File.Exists(_databasePath))
        {
            _dgvAudits.DataSource = null;
            _dgvDetails.DataSource = null;
            _txbJson.Text = "";
            _lblSummary.Text = "No existe la base de auditoría: " + _databasePath;
            return false;
        }

        try
        {
            using var connection = CreateConnection();
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            // Returns at most the 500 newest sends, newest first, with ties on created_at broken
            // by id. The column aliases are the names the grid shows, and the rest of the form
            // looks columns up by these names.
            command.CommandText = """
            SELECT
                id AS Id,
                request_id AS RequestId,
                created_at AS CreadoUtc,
                completed_at AS CompletadoUtc,
                username AS Usuario,
                machine_name AS Equipo,
                send_mode AS Modo,
                orders_count AS Ordenes,
                success AS Exitoso,
                status_code AS StatusCode,
                succeeded AS Correctas,
                failed AS Fallidas,
                error_message AS Error
            FROM order_send_audit
            WHERE created_at >= $from
              AND created_at < $to
              AND ($onlyFailures = 0 OR IFNULL(success, 0) = 0 OR IFNULL(failed, 0) > 0)
              AND (
                  $search = ''
                  OR IFNULL(username, '') LIKE $searchLike
                  OR IFNULL(machine_name, '') LIKE $searchLike
                  OR IFNULL(error_message, '') LIKE $searchLike
                  OR EXISTS (
                      SELECT 1
                      FROM order_send_audit_detail d
                      WHERE d.audit_id = order_send_audit.id
                        AND (
                            IFNULL(d.order_number, '') LIKE $searchLike
                            OR IFNULL(d.patient_name, '') LIKE $searchLike
                            OR IFNULL(d.message, '') LIKE $searchLike
                        )
                  )
              )
            ORDER BY created_at DESC, id DESC
            LIMIT 500;
            """;

            // The range runs from local midnight of the "Desde" date up to, but not including,
            // local midnight after the "Hasta" date. Both bounds go to UTC in round-trip text
            // form, so picking the same day in both pickers covers that whole local day. The
            // comparison is on text, so it follows time order only when created_at holds UTC
            // round-trip strings.
            var from = new DateTimeOffset(_dtpFrom.Value.Date).ToUniversalTime().ToString("O");
            var to = new DateTimeOffset(_dtpTo.Value.Date.AddDays(1)).ToUniversalTime().ToString("O");
            // An empty search disables the text filter through the "$search = ''" branch.
            // Otherwise the trimmed text is wrapped in % for a substring LIKE over the send
            // columns and over any of the send's detail rows. Percent or underscore characters
            // typed by the user act as LIKE wildcards.
            var search = _txbSearch.Text.Trim();

            Add(command, "$from", from);
            Add(command, "$to", to);
            // When checked, a send counts as a failure if its success flag is 0 or NULL, or if it
            // recorded any failed orders.
            Add(command, "$onlyFailures", _chkOnlyFailures.Checked ? 1 : 0);
            Add(command, "$search", search);
            Add(command, "$searchLike", "%" + search + "%");

            var table = new DataTable();
            using (var reader = await command.ExecuteReaderAsync())
            {
                // DataTable.Load builds its columns from the reader's aliases, and the grid
                // generates matching columns when it is bound.
                table.Load(reader);
            }

            _dgvAudits.DataSource = table;
            FormatAuditGrid();
            _lblSummary.Text = $"Registros: {table.Rows.Count:N0}    Archivo: {_databasePath}";

            // Selecting the first row highlights the newest send. The details themselves arrive
            // through the SelectionChanged handler, which reads CurrentRow.
            if (_dgvAudits.Rows.Count > 0)
            {
                _dgvAudits.Rows[0].Selected = true;
            }
            else
            {
                // An empty result would otherwise leave the detail grid showing the previous
                // send's orders.
                _dgvDetails.DataSource = null;
            }
            return true;
        }
        catch (Exception ex)
        {
            MessageBox.Show("No se pudo leer la auditoría: " + ex.Message, "Auditoría", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }
    }

    private async Task LoadSelectedAuditDetailsAsync()
    {
        // No current row means nothing to show, and the detail grid and viewer are left as they
        // are.
        var auditId = GetSelectedAuditId();
        if (!auditId.HasValue || !File.Exists(_databasePath))
        {
            return;
        }

        try
        {
            using var connection = CreateConnection();
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = """
            SELECT
                id AS Id,
                order_index AS Indice,
                order_number AS Orden,
                patient_name AS Paciente,
                room AS Cuarto,
                status AS Status,
                message AS Mensaje
            FROM order_send_audit_detail
            WHERE audit_id = $auditId
            ORDER BY order_index ASC, id ASC;
            """;

            // The id comes from the hidden Id column of the audit grid, so the detail rows always
            // belong to the current send.
            Add(command, "$auditId", auditId.Value);

            var table = new DataTable();
            using (var reader = await command.ExecuteReaderAsync())
            {
                table.Load(reader);
            }

            _dgvDetails.DataSource = table;
            FormatDetailGrid();
            // Any JSON shown for the previous send or detail is cleared along with the new detail
            // set.
            _txbJson.Text = "";
        }
        catch (Exception ex)
        {
            MessageBox.Show("No se pudo leer el detalle: " + ex.Message, "Auditoría", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Shows one stored body of the current send. With title "Response" and no stored value, the
    /// viewer reads "Sin response almacenado."; a stored value is shown indented when it parses as
    /// JSON.
    /// </summary>
    private async Task ShowAuditJsonAsync(string columnName, string title)
    {
        var auditId = GetSelectedAuditId();
        if (!auditId.HasValue)
        {
            return;
        }

        var json = await ReadCompressedJsonAsync("order_send_audit", columnName, "id = $id", auditId.Value);
        _txbJson.Text = string.IsNullOrWhiteSpace(json)
            ? "Sin " + title.ToLowerInvariant() + " almacenado."
            : PrettyJson(json);
    }

    /// <summary>
    /// Shows the stored payload of the current detail row, using the same read, empty-value message
    /// and formatting path as the send bodies.
    /// </summary>
    private async Task ShowDetailJsonAsync()
    {
        var detailId = GetSelectedDetailId();
        if (!detailId.HasValue)
        {
            return;
        }

        var json = await ReadCompressedJsonAsync("order_send_audit_detail", "payload_body", "id = $id", detailId.Value);
        _txbJson.Text = string.IsNullOrWhiteSpace(json) ? "Sin payload almacenado." : PrettyJson(json);
    }

    private async Task ExportPdfAsync()
    {
        if (!File.Exists(_databasePath))
        {
            MessageBox.Show("No existe la base de auditoría para exportar.", "Auditoría", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // The grid is reloaded first so the PDF reflects the filters currently on screen, not a
        // grid loaded under earlier filters.
        // LoadAuditsAsync reports its own errors and leaves the previous DataSource in place, so
        // a failed reload exports nothing rather than rows of the earlier filters. A null or
        // empty table here means there is nothing to export.
        if (!await LoadAuditsAsync())
        {
            return;
        }

        // A null DataSource is impossible after a successful reload; the Rows.Count check covers
        // filters that match no sends.
        if (_dgvAudits.DataSource is not DataTable audits || audits.Rows.Count == 0)
        {
            MessageBox.Show("No hay registros para exportar con los filtros actuales.", "Auditoría", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        using var dialog = new SaveFileDialog
        {
            AddExtension = true,
            DefaultExt = "pdf",
            FileName = $"auditoria_pdv_{DateTime.Now:yyyyMMdd_HHmmss}.pdf",
            Filter = "Documento PDF (*.pdf)|*.pdf",
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
            OverwritePrompt = true,
            Title = "Exportar auditoría a PDF"
        };

        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        try
        {
            // Details are read only after the user confirms a file name, so a cancelled dialog
            // costs no queries.
            var details = await ReadDetailsForPdfAsync(audits);
            GenerateAuditPdf(dialog.FileName, audits, details);
            MessageBox.Show("PDF generado correctamente:\n" + dialog.FileName, "Auditoría", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show("No se pudo generar el PDF: " + ex.Message, "Auditoría", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Runs one detail query per listed send on a single open connection, so up to 500 queries per
    /// export. Every send id gets an entry, possibly an empty list, keyed by the Id column of the
    /// audit table.
    /// </summary>
    private async Task<Dictionary<long, List<AuditDetailPdfRow>>> ReadDetailsForPdfAsync(DataTable audits)
    {
        var details = new Dictionary<long, List<AuditDetailPdfRow>>();

        using var connection = CreateConnection();
        await connection.OpenAsync();

        foreach (DataRow auditRow in audits.Rows)
        {
            var auditId = Convert.ToInt64(auditRow["Id"]);
            details[auditId] = new List<AuditDetailPdfRow>();

            // Both the command and the reader are scoped to the loop body, so each is disposed
            // before the next send's query runs on the same connection.
            using var command = connection.CreateCommand();
            command.CommandText = """
            SELECT
                order_index,
                order_number,
                patient_name,
                room,
                status,
                message
            FROM order_send_audit_detail
            WHERE audit_id = $auditId
            ORDER BY order_index ASC, id ASC;
            """;
            Add(command, "$auditId", auditId);

            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                // Values are converted to display text as they are read; NULL columns become empty
                // strings, so the PDF code never deals with DBNull.
                details[auditId].Add(new AuditDetailPdfRow(
                    GetReaderText(reader, "order_index"),
                    GetReaderText(reader, "order_number"),
                    GetReaderText(reader, "patient_name"),
                    GetReaderText(reader, "room"),
                    GetReaderText(reader, "status"),
                    GetReaderText(reader, "message")));
            }
        }

        return details;
    }

    private void GenerateAuditPdf(
        string filePath,
        DataTable audits,
        IReadOnlyDictionary<long, List<AuditDetailPdfRow>> details)
    {
        // The library license setting is assigned before any document is built.
        QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Professional;

        // The filter values come from the controls at export time. ExportPdfAsync reloaded the
        // grid from these same values just before, and the modal save dialog keeps them from
        // changing, so the header describes the rows exported.
        var generatedAt = DateTime.Now;
        var from = _dtpFrom.Value.Date.ToShortDateString();
        var to = _dtpTo.Value.Date.ToShortDateString();
        var search = _txbSearch.Text.Trim();
        var onlyFailures = _chkOnlyFailures.Checked ? "Sí" : "No";

        Document.Create(document =>
        {
            document.Page(page =>
            {
                // Letter landscape with a 24-point margin; the text defaults to 8-point Arial so
                // the nine-column summary table fits the width.
                page.Size(PageSizes.Letter.Landscape());
                page.Margin(24);
                page.DefaultTextStyle(text => text.FontSize(8).FontFamily("Arial"));

                page.Header().Column(header =>
                {
                    header.Item().Text("Auditoría de envíos PDV").Bold().FontSize(16);
                    header.Item().Text($"Generado: {generatedAt:yyyy-MM-dd HH:mm:ss}    Archivo: {_databasePath}").FontSize(8);
                    header.Item().Text($"Filtros: desde {from}, hasta {to}, búsqueda \"{search}\", solo fallas: {onlyFailures}").FontSize(8);
                });

                page.Content().PaddingTop(10).Column(content =>
                {
                    content.Spacing(8);
                    content.Item().Text($"Registros exportados: {audits.Rows.Count:N0}").Bold().FontSize(10);

                    content.Item().Table(table =>
                    {
                        // One constant 38-point Id column plus eight relative columns. Cells are
                        // placed in order, so the nine headers and the nine AddCell calls per row
                        // below must stay in step with this definition, or values shift into the
                        // wrong columns.
                        table.ColumnsDefinition(columns =>
                        {
                            columns.ConstantColumn(38);
                            columns.RelativeColumn(1.15f);
                            columns.RelativeColumn(1.15f);
                            columns.RelativeColumn(0.80f);
                            columns.RelativeColumn(0.70f);
                            columns.RelativeColumn(0.70f);
                            columns.RelativeColumn(0.70f);
                            columns.RelativeColumn(0.70f);
                            columns.RelativeColumn(2.20f);
                        });

                        table.Header(header =>
                        {
                            AddHeader(header, "Id");
                            AddHeader(header, "Creado UTC");
                            AddHeader(header, "Completado UTC");
                            AddHeader(header, "Usuario");
                            AddHeader(header, "Ordenes");
                            AddHeader(header, "Exitoso");
                            AddHeader(header, "Correctas");
                            AddHeader(header, "Fallidas");
                            AddHeader(header, "Error");
                        });

                        foreach (DataRow row in audits.Rows)
                        {
                            AddCell(table, GetRowText(row, "Id"));
                            AddCell(table, GetRowText(row, "CreadoUtc"));
                            AddCell(table, GetRowText(row, "CompletadoUtc"));
                            AddCell(table, GetRowText(row, "Usuario"));
                            AddCell(table, GetRowText(row, "Ordenes"));
                            // The flag is shown as "Sí" or "No" when it reads "1" or "0"; any
                            // other text, including empty for NULL, is printed as is.
                            AddCell(table, FormatBoolean(GetRowText(row, "Exitoso")));
                            AddCell(table, GetRowText(row, "Correctas"));
                            AddCell(table, GetRowText(row, "Fallidas"));
                            AddCell(table, GetRowText(row, "Error"));
                        }
                    });

                    // Detail sections follow the summary table in the same newest-first order as
                    // the grid. Sends with no detail rows get no section.
                    foreach (DataRow auditRow in audits.Rows)
                    {
                        var auditId = Convert.ToInt64(auditRow["Id"]);
                        if (!details.TryGetValue(auditId, out var auditDetails) || auditDetails.Count == 0)
                        {
                            continue;
                        }

                        content.Item().PaddingTop(8).Text($"Detalle del envío {auditId}").Bold().FontSize(10);

                        content.Item().Table(table =>
                        {
                            // Six columns matching the six headers and the six cells written per
                            // detail row.
                            table.ColumnsDefinition(columns =>
                            {
                                columns.ConstantColumn(36);
                                columns.RelativeColumn(0.90f);
                                columns.RelativeColumn(1.50f);
                                columns.RelativeColumn(0.80f);
                                columns.RelativeColumn(0.65f);
                                columns.RelativeColumn(3.00f);
                            });

                            table.Header(header =>
                            {
                                AddHeader(header, "#");
                                AddHeader(header, "Orden");
                                AddHeader(header, "Paciente");
                                AddHeader(header, "Cuarto");
                                AddHeader(header, "Status");
                                AddHeader(header, "Mensaje");
                            });

                            foreach (var detail in auditDetails)
                            {
                                AddCell(table, detail.Index);
                                AddCell(table, detail.OrderNumber);
                                AddCell(table, detail.PatientName);
                                AddCell(table, detail.Room);
                                AddCell(table, detail.Status);
                                AddCell(table, detail.Message);
                            }
                        });
                    }
                });

                // Renders "Página N de M" on every page, using the library's current-page and
                // total-page placeholders.
                page.Footer().AlignCenter().Text(text =>
                {
                    text.Span("Página ");
                    text.CurrentPageNumber();
                    text.Span(" de ");
                    text.TotalPages();
                });
            });
        }).GeneratePdf(filePath);
    }

    /// <summary>
    /// Reads one column of one row by id. The table, column and condition are put into the SQL text
    /// as given; the callers in this form pass fixed literals, and the condition must refer to the
    /// $id parameter bound here.
    /// </summary>
    private async Task<string?> ReadCompressedJsonAsync(string tableName, string columnName, string whereClause, long id)
    {
        if (!File.Exists(_databasePath))
        {
            return null;
        }

        using var connection = CreateConnection();
        await connection.OpenAsync();

        using var command = connection.CreateCommand();
        command.CommandText = $"SELECT {columnName} FROM {tableName} WHERE {whereClause} LIMIT 1;";
        Add(command, "$id", id);

        var value = await command.ExecuteScalarAsync();
        // A missing row and a NULL column both give null, which the callers show as "Sin ...
        // almacenado."
        if (value is DBNull or null)
        {
            return null;
        }

        // Binary values are handed to SqliteOrderAuditStore.DecompressJson and its result is
        // returned. Any other stored type, such as plain text, is returned through ToString.
        if (value is byte[] bytes)
        {
            return SqliteOrderAuditStore.DecompressJson(bytes);
        }

        return value.ToString();
    }

    private long? GetSelectedAuditId()
    {
        // Null when the grid has no current row or the row isn't bound to a DataRowView. The Id
        // column is hidden but still in the bound row, which is why it is only hidden and never
        // removed.
        var rowView = _dgvAudits.CurrentRow?.DataBoundItem as DataRowView;
        return rowView is null ? null : Convert.ToInt64(rowView["Id"]);
    }

    private long? GetSelectedDetailId()
    {
        var rowView = _dgvDetails.CurrentRow?.DataBoundItem as DataRowView;
        return rowView is null ? null : Convert.ToInt64(rowView["Id"]);
    }

    private void ClearJsonIfNoDetail()
    {
        // Runs on every detail selection change, but clears the viewer only when the grid has lost
        // its current row, for example after a rebind to an empty set.
        if (_dgvDetails.CurrentRow is null)
        {
            _txbJson.Text = "";
        }
    }

    private SqliteConnection CreateConnection()
    {
        // Shared cache mode lets the short-lived connections of this form share one SQLite cache.
        // Every caller here checks that the file exists before connecting, so the create mode does
        // not add a database on these paths.
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = _databasePath,
            Mode = SqliteOpenMode.ReadWriteCreate,
            Cache = SqliteCacheMode.Shared
        };

        return new SqliteConnection(builder.ToString());
    }

    private string GetDataDirectory()
    {
        // Falls back to a fixed root when the configured one is null, empty or whitespace; the
        // database always sits in a "data" subfolder of the root.
        var rootDocsPath = string.IsNullOrWhiteSpace(_varGlobals.GlobalRootDocsPath)
            ? @"C:\SybeDex\WebApi_Solvelin_Orders\"
            : _varGlobals.GlobalRootDocsPath;

        return Path.Combine(rootDocsPath, "data");
    }

    /// <summary>
    /// Reindents stored JSON for reading. Text that fails to parse is returned unchanged, so
    /// non-JSON bodies are still shown rather than raising an error.
    /// </summary>
    private static string PrettyJson(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return "";
        }

        try
        {
            return JToken.Parse(json).ToString(Formatting.Indented);
        }
        catch
        {
            return json;
        }
    }

    private static void AddHeader(TableCellDescriptor header, string text)
    {
        header.Cell()
            .Element(PdfHeaderCell)
            .Text(text)
            .Bold();
    }

    /// <summary>
    /// Each cell text is capped at 180 characters; a 200-character message prints as its first 180
    /// characters followed by "...", 183 in all.
    /// </summary>
    private static void AddCell(TableDescriptor table, string? text)
    {
        table.Cell()
            .Element(PdfCell)
            .Text(Truncate(text, 180));
    }

    private static IContainer PdfHeaderCell(IContainer container)
    {
        return container
            .Background(Colors.Grey.Lighten3)
            .Border(1)
            .BorderColor(Colors.Grey.Lighten1)
            .Padding(3);
    }

    private static IContainer PdfCell(IContainer container)
    {
        return container
            .BorderBottom(0.5f)
            .BorderColor(Colors.Grey.Lighten2)
            .Padding(3);
    }

    /// <summary>
    /// Missing columns and DBNull both yield an empty string, so the PDF never prints the text of a
    /// NULL.
    /// </summary>
    private static string GetRowText(DataRow row, string columnName)
    {
        return row.Table.Columns.Contains(columnName) && row[columnName] is not DBNull
            ? row[columnName]?.ToString() ?? ""
            : "";
    }

    /// <summary>
    /// Reads by column name so the order of the SELECT list can change without breaking the PDF
    /// rows.
    /// </summary>
    private static string GetReaderText(SqliteDataReader reader, string columnName)
    {
        var ordinal = reader.GetOrdinal(columnName);
        return reader.IsDBNull(ordinal) ? "" : reader.GetValue(ordinal)?.ToString() ?? "";
    }

    /// <summary>
    /// Maps the stored 1/0 flag to Spanish yes/no text.
    /// </summary>
    private static string FormatBoolean(string value)
    {
        return value switch
        {
            "1" => "Sí",
            "0" => "No",
            _ => value
        };
    }

    private static string? Truncate(string? value, int maxLength)
    {
        // Null, empty and short values come back unchanged; only longer text is cut.
        if (string.IsNullOrEmpty(value) || value.Length <= maxLength)
        {
            return value;
        }

        return value[..maxLength] + "...";
    }

    private static void ConfigureGrid(DataGridView grid)
    {
        // One font object is shared by the headers, rows and row headers of this grid; each grid
        // gets its own.
        var fuenteDelDataGrid = new System.Drawing.Font("Consolas", 8F, System.Drawing.FontStyle.Regular);

        grid.AllowUserToAddRows = false;
        grid.AllowUserToDeleteRows = false;
        grid.AllowUserToResizeColumns = true;
        grid.AllowUserToResizeRows = false;
        // Columns size themselves to the visible cells, except those that SetColumnWidth later
        // switches to a fixed width.
        grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
        grid.BackgroundColor = SystemColors.Window;
        grid.BorderStyle = BorderStyle.Fixed3D;
        grid.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
        grid.ColumnHeadersDefaultCellStyle.Font = fuenteDelDataGrid;
        grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
        grid.Dock = DockStyle.Fill;
        grid.EnableHeadersVisualStyles = true;
        // Single full-row selection is what GetSelectedAuditId and GetSelectedDetailId rely on
        // when they read CurrentRow.
        grid.MultiSelect = false;
        grid.ReadOnly = true;
        grid.RowTemplate.Height = 20;
        grid.RowTemplate.ReadOnly = true;
        grid.RowTemplate.Resizable = DataGridViewTriState.False;
        grid.RowsDefaultCellStyle.Font = fuenteDelDataGrid !;
        grid.RowsDefaultCellStyle.SelectionBackColor = System.Drawing.Color.DodgerBlue;
        grid.RowsDefaultCellStyle.SelectionForeColor = System.Drawing.Color.White;
        grid.RowHeadersDefaultCellStyle.Font = fuenteDelDataGrid !;
        grid.RowHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
        grid.RowHeadersVisible = false;
        grid.RowHeadersWidth = 55;
        grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        grid.AlternatingRowsDefaultCellStyle = new DataGridViewCellStyle() { BackColor = System.Drawing.Color.GreenYellow };
        grid.AdvancedCellBorderStyle.Left = DataGridViewAdvancedCellBorderStyle.Single;
        grid.AdvancedCellBorderStyle.Right = DataGridViewAdvancedCellBorderStyle.Single;
        grid.AdvancedCellBorderStyle.Bottom = DataGridViewAdvancedCellBorderStyle.None;
        grid.AdvancedCellBorderStyle.Top = DataGridViewAdvancedCellBorderStyle.None;
    }

    private void FormatAuditGrid()
    {
        // With no bound columns, after a null or empty DataSource, there is nothing to hide or
        // size.
        if (_dgvAudits.Columns.Count == 0)
        {
            return;
        }

        // Id and RequestId are hidden rather than dropped: Id is still read from the bound row to
        // find the selected send.
        HideColumn(_dgvAudits, "Id");
        HideColumn(_dgvAudits, "RequestId");
        SetColumnWidth(_dgvAudits, "Error", S(260));
        SetColumnWidth(_dgvAudits, "Usuario", S(90));
        SetColumnWidth(_dgvAudits, "Equipo", S(120));
    }

    private void FormatDetailGrid()
    {
        if (_dgvDetails.Columns.Count == 0)
        {
            return;
        }

        HideColumn(_dgvDetails, "Id");
        SetColumnWidth(_dgvDetails, "Paciente", S(180));
        SetColumnWidth(_dgvDetails, "Mensaje", S(260));
    }

    /// <summary>
    /// Column lookups by name give null when the column isn't there, so these helpers do nothing
    /// for a missing name.
    /// </summary>
    private static void HideColumn(DataGridView grid, string columnName)
    {
        if (grid.Columns[columnName] is DataGridViewColumn column)
        {
            column.Visible = false;
        }
    }

    private static void SetColumnWidth(DataGridView grid, string columnName, int width)
    {
        if (grid.Columns[columnName] is not DataGridViewColumn column)
        {
            return;
        }

        // Turns off this column's auto-size mode; otherwise the grid-wide DisplayedCells mode
        // would override the fixed width.
        column.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
        column.Width = width;
    }

    private Label CreateLabel(string text)
    {
        return new Label
        {
            Text = text,
            AutoSize = true,
            Margin = new Padding(S(8), S(7), S(2), 0)
        };
    }

    /// <summary>
    /// The width argument is in design pixels and is scaled along with the fixed 30-pixel height.
    /// </summary>
    private void ConfigureButton(Button button, string text, int width)
    {
        button.Text = text;
        button.Width = S(width);
        button.Height = S(30);
        button.Margin = new Padding(S(6), S(1), 0, 0);
        button.UseVisualStyleBackColor = true;
    }

    /// <summary>
    /// Scales a 96-DPI design size. Mono's Windows Forms has no DeviceDpi, so the design DPI is
    /// used and the value comes back unchanged.
    /// </summary>
    private int S(int value)
    {
        const int dpi = 96;
        return (int)Math.Round(value * dpi / 96.0);
    }

    /// <summary>
    /// A null value binds as DBNull so it reaches SQLite as NULL.
    /// </summary>
    private static void Add(SqliteCommand command, string name, object? value)
    {
        command.Parameters.AddWithValue(name, value ?? DBNull.Value);
    }

    /// <summary>
    /// Detail values already turned into display text for the PDF, including the order index.
    /// </summary>
    private sealed record AuditDetailPdfRow(
        string Index,
        string OrderNumber,
        string PatientName,
        string Room,
        string Status,
        string Message);
}
