/*
 * Records each bulk order send in a local SQLite database in up to three steps. StartBulkSendAsync
 * writes a header row and one detail row per order before the send and returns the header id.
 * CompleteBulkSendAsync or FailBulkSendAsync later update those rows with the response or the
 * exception, matched by that id. Every public operation first runs EnsureDatabaseAsync, which
 * creates the folder, tables, indexes and any missing columns once per instance. Each operation
 * then opens its own connection and does its writes in one transaction. JSON bodies are
 * gzip-compressed into BLOBs that DecompressJson can read back, and errors are logged, never
 * thrown.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

using static BelteLor.Classes.HttpRequestsClient;

using Microsoft.Data.Sqlite;

using Newtonsoft.Json;

using Serilog;

namespace BelteLor.Classes;

/// <summary>
/// Implementación SQLite del channel where are recorded
/// cada solicitud de envío, sus resultados y su payload original.
/// </summary>
public sealed class SqliteOrderAuditStore : IOrderAuditStore
{
    /// <summary>
    /// Stored in the endpoint column of each header row; nothing is sent to it from this class.
    /// </summary>
    private const string Endpoint = "/api/v1/orders/bulk";
    /// <summary>
    /// Written next to every blob produced by CompressJson, so a reader knows to pass it through
    /// DecompressJson.
    /// </summary>
    private const string BodyEncoding = "gzip";
    private readonly VarGlobalsService _varGlobals;

    /// <summary>
    /// Settings used by Serialize for every stored body and for the request hash.
    /// </summary>
    private readonly JsonSerializerSettings _jsonSettings;

    /// <summary>
    /// Becomes true only after the whole schema step succeeds; EnsureDatabaseAsync checks it both
    /// before and after taking the semaphore.
    /// </summary>
    private bool _initialized;

    /// <summary>
    /// One-slot semaphore, so only one caller at a time runs the schema creation; it can be
    /// awaited, unlike lock.
    /// </summary>
    private readonly SemaphoreSlim _sync = new(1, 1);

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="varGlobals">
    /// Variables globales de la aplicación.
    /// </param>
    public SqliteOrderAuditStore(VarGlobalsService varGlobals)
    {
        _varGlobals = varGlobals;
        // Copies the global serializer settings and overrides only Formatting, so the JSON that is
        // hashed and compressed has no indentation.
        _jsonSettings = new JsonSerializerSettings(_varGlobals.GlobalJsonSerializerSettings)
        {
            Formatting = Formatting.None
        };
    }

    /// <inheritdoc />
    public async Task<long?> StartBulkSendAsync(
        IReadOnlyList<OrderTicket> orders,
        CancellationToken cancellationToken = default)
    {
        // Any exception, including cancellation, is caught below and turned into a null id, so
        // audit errors never reach the caller.
        try
        {
            await EnsureDatabaseAsync(cancellationToken)
                .ConfigureAwait(false);

            // A new random id per send, indexed so a header can be looked up by it.
            var requestId = Guid.NewGuid().ToString();

            var requestJson = Serialize(orders);

            // The hash covers the uncompressed JSON, so identical order lists serialized with the
            // same settings give the same 64-character hex value.
            var requestHash = ComputeSha256(requestJson);

            using var connection = CreateConnection();

            await connection.OpenAsync(cancellationToken)
                .ConfigureAwait(false);

            // The header insert and every detail insert share this transaction; an exception
            // before commit disposes it uncommitted, so no header is left without its details.
            using var transaction = await connection
                .BeginTransactionAsync(cancellationToken)
                .ConfigureAwait(false);

            using var command = connection.CreateCommand();

            // BeginTransactionAsync returns a DbTransaction, so it is cast to the
            // SqliteTransaction type the command expects.
            command.Transaction = (SqliteTransaction)transaction;

            // The INSERT yields no rows, so ExecuteScalar returns the single value from the
            // trailing SELECT, which is the new header id on this connection.
            command.CommandText =
                """
                INSERT INTO order_send_audit
                (
                    request_id,
                    created_at,
                    app_guid,
                    app_version,
                    username,
                    user_id,
                    machine_name,
                    send_mode,
                    endpoint,
                    orders_count,
                    request_hash,
                    request_body,
                    body_encoding
                )
                VALUES
                (
                    $request_id,
                    $created_at,
                    $app_guid,
                    $app_version,
                    $username,
                    $user_id,
                    $machine_name,
                    $send_mode,
                    $endpoint,
                    $orders_count,
                    $request_hash,
                    $request_body,
                    $body_encoding
                );
                SELECT last_insert_rowid();
                """;

            Add(command, "$request_id", requestId);

            // The round-trip "O" format gives ISO 8601 UTC text, which sorts in time order for the
            // created_at index.
            Add(command, "$created_at", DateTimeOffset.UtcNow.ToString("O"));

            Add(command, "$app_guid", _varGlobals.GlobalAppGuid);

            Add(command, "$app_version", _varGlobals.GlobalLocalVersion);

            Add(command, "$username", _varGlobals.GlobalUsername);

            Add(command, "$user_id", _varGlobals.GlobalUserId);

            Add(command, "$machine_name", Environment.MachineName);

            // GlobalSendOrders true is recorded as "silent" and false as "manual".
            Add(
                command,
                "$send_mode",
                _varGlobals.GlobalSendOrders ? "silent" : "manual");

            Add(command, "$endpoint", Endpoint);

            Add(command, "$orders_count", orders.Count);

            Add(command, "$request_hash", requestHash);

            // Only the compressed bytes are stored; request_hash still refers to the uncompressed
            // text.
            Add(command, "$request_body", CompressJson(requestJson));

            Add(command, "$body_encoding", BodyEncoding);

            var auditIdObject = await command.ExecuteScalarAsync(cancellationToken)
                .ConfigureAwait(false);

            // Turns the boxed scalar into the id that is returned and used as audit_id for every
            // detail row.
            var auditId = Convert.ToInt64(auditIdObject);

            // Each order's list position becomes order_index, which CompleteBulkSendAsync later
            // uses to match response results back to rows.
            for (var index = 0;
                 index < orders.Count;
                 index++)
            {
                // No result exists yet, so status and message start as NULL and the payload holds
                // the order itself.
                await InsertDetailAsync(
                        connection,
                        (SqliteTransaction)transaction,
                        auditId,
                        index,
                        orders[index],
                        null,
                        cancellationToken)
                    .ConfigureAwait(false);
            }

            // The header and its details become visible together, and only then is the id
            // returned.
            await transaction.CommitAsync(cancellationToken)
                .ConfigureAwait(false);

            return auditId;
        }
        catch (Exception exception)
        {
            Log.Error(
                exception,
                "No se pudo iniciar la bitácora SQLite de envío de órdenes.");

            return null;
        }
    }

    /// <inheritdoc />
    public async Task CompleteBulkSendAsync(
        long? auditId,
        ApiResult<BulkResponse<OrderTicket>> response,
        CancellationToken cancellationToken = default)
    {
        // A null id means the start step failed or never ran, so there is no row to update.
        if (!auditId.HasValue)
        {
            return;
        }

        try
        {
            await EnsureDatabaseAsync(cancellationToken)
                .ConfigureAwait(false);

            // Only four fields of the result are kept; StatusCode is cast to int so it serializes
            // as a number whatever the enum settings are.
            var responseJson = Serialize(new
            {
                response.Success,
                StatusCode = (int)response.StatusCode,
                response.ErrorMessage,
                response.Data
            });

            using var connection = CreateConnection();

            await connection.OpenAsync(cancellationToken)
                .ConfigureAwait(false);

            // The header update and all detail updates below commit or roll back together.
            using var transaction = (SqliteTransaction)await connection
                .BeginTransactionAsync(cancellationToken)
                .ConfigureAwait(false);

            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;

                command.CommandText = """
UPDATE order_send_audit
SET
    completed_at = $completed_at,
    success = $success,
    status_code = $status_code,
    succeeded = $succeeded,
    failed = $failed,
    error_message = $error_message,
    response_body = $response_body,
    body_encoding = $body_encoding
WHERE id = $id;
""";

                Add(
                    command,
                    "$completed_at",
                    DateTimeOffset.UtcNow.ToString("O"));

                // Stored as 1 or 0 in the nullable success column.
                Add(command, "$success", response.Success == true ? 1 : 0);
                Add(command, "$status_code", (int)response.StatusCode);
                // When Data is null, succeeded and failed are written as SQL NULL through Add.
                Add(command, "$succeeded", response.Data?.Succeeded);
                Add(command, "$failed", response.Data?.Failed);
                Add(command, "$error_message", response.ErrorMessage);
                Add(command, "$response_body", CompressJson(responseJson));
                Add(command, "$body_encoding", BodyEncoding);
                Add(command, "$id", auditId.Value);

                await command.ExecuteNonQueryAsync(cancellationToken)
                    .ConfigureAwait(false);
            }

            // When results exist, each one updates the detail row whose order_index equals
            // result.Index; an Index with no matching row changes nothing.
            var results = response.Data?.Results;

            if (results is not null && results.Count > 0)
            {
                foreach (var result in results)
                {
                    using var detailCommand = connection.CreateCommand();

                    detailCommand.Transaction = transaction;

                    detailCommand.CommandText = """
UPDATE order_send_audit_detail
SET
    status = $status,
    message = $message,
    payload_body = $payload_body,
    payload_encoding = $payload_encoding
WHERE audit_id = $audit_id
  AND order_index = $order_index;
""";

                    Add(detailCommand, "$status", result.Status);
                    Add(detailCommand, "$message", result.Message);
                    // Replaces the order JSON stored at start with the compressed JSON of the
                    // result's payload.
                    Add(detailCommand, "$payload_body", CompressJson(Serialize(result.Payload)));
                    Add(detailCommand, "$payload_encoding", BodyEncoding);
                    Add(detailCommand, "$audit_id", auditId.Value);
                    Add(detailCommand, "$order_index", result.Index);

                    await detailCommand.ExecuteNonQueryAsync(cancellationToken)
                        .ConfigureAwait(false);
                }
            }
            else if (!response.Success)
            {
                using var detailCommand = connection.CreateCommand();

                detailCommand.Transaction = transaction;

                detailCommand.CommandText = """
UPDATE order_send_audit_detail
SET
    status = $status,
    message = $message
WHERE audit_id = $audit_id
  AND status IS NULL;
""";

                // In this branch a detail's status holds the HTTP status code, whereas in the
                // results branch it holds result.Status.
                Add(detailCommand, "$status", (int)response.StatusCode);
                Add(detailCommand, "$message", response.ErrorMessage);
                Add(detailCommand, "$audit_id", auditId.Value);

                await detailCommand.ExecuteNonQueryAsync(cancellationToken)
                    .ConfigureAwait(false);
            }

            // Nothing above is kept unless this commit runs; an earlier exception leaves the
            // transaction to roll back when it is disposed.
            await transaction.CommitAsync(cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            Log.Error(
                exception,
                "No se pudo completar la bitácora SQLite de envío de órdenes. AuditId: {AuditId}",
                auditId);
        }
    }

    /// <inheritdoc />
    public async Task FailBulkSendAsync(
        long? auditId,
        Exception exception,
        CancellationToken cancellationToken = default)
    {
        // As in CompleteBulkSendAsync, a null id means there is no header row to mark.
        if (!auditId.HasValue)
        {
            return;
        }

        try
        {
            await EnsureDatabaseAsync(cancellationToken)
                .ConfigureAwait(false);

            using var connection = CreateConnection();

            await connection.OpenAsync(cancellationToken)
                .ConfigureAwait(false);

            using var transaction = (SqliteTransaction)await connection
                .BeginTransactionAsync(cancellationToken)
                .ConfigureAwait(false);

            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;

                // success is fixed to 0, while status_code, succeeded and failed keep whatever
                // values they already had.
                command.CommandText = """
UPDATE order_send_audit
SET
    completed_at = $completed_at,
    success = 0,
    error_message = $error_message,
    response_body = $response_body,
    body_encoding = $body_encoding
WHERE id = $id;
""";

                Add(
                    command,
                    "$completed_at",
                    DateTimeOffset.UtcNow.ToString("O"));

                Add(command, "$error_message", exception.Message);

                // In place of a server response, the body holds the exception's type name, message
                // and stack trace as compressed JSON.
                Add(
                    command,
                    "$response_body",
                    CompressJson(Serialize(new
                        {
                            exception.GetType().FullName,
                            exception.Message,
                            exception.StackTrace
                        })));

                Add(command, "$body_encoding", BodyEncoding);

                Add(command, "$id", auditId.Value);

                await command.ExecuteNonQueryAsync(cancellationToken)
                    .ConfigureAwait(false);
            }

            using (var detailCommand = connection.CreateCommand())
            {
                detailCommand.Transaction = transaction;

                // Only detail rows that still have no message get the exception text; their status
                // is left as it is.
                detailCommand.CommandText = """
UPDATE order_send_audit_detail
SET message = $message
WHERE audit_id = $audit_id
  AND message IS NULL;
""";

                Add(detailCommand, "$message", exception.Message);
                Add(detailCommand, "$audit_id", auditId.Value);

                await detailCommand.ExecuteNonQueryAsync(cancellationToken)
                    .ConfigureAwait(false);
            }

            await transaction.CommitAsync(cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Exception failureException)
        {
            // The catch variable has a different name, so the log reports the audit failure while
            // the original exception stays in scope.
            Log.Error(
                failureException,
                "No se pudo registrar falla en la bitácora SQLite de órdenes. AuditId: {AuditId}",
                auditId);
        }
    }

    /// <summary>
    /// Writes one detail row on the caller's connection and transaction; it neither opens nor
    /// commits. With a null result, status and message are NULL and the payload is the order.
    /// </summary>
    private async Task InsertDetailAsync(
        SqliteConnection connection,
        SqliteTransaction transaction,
        long auditId,
        int index,
        OrderTicket order,
        BulkResultItem<OrderTicket>? result,
        CancellationToken cancellationToken)
    {
        using var command = connection.CreateCommand();

        command.Transaction = transaction;

        command.CommandText = """
INSERT INTO order_send_audit_detail
(
    audit_id,
    order_index,
    order_number,
    patient_name,
    room,
    status,
    message,
    payload_body,
    payload_encoding
)
VALUES
(
    $audit_id,
    $order_index,
    $order_number,
    $patient_name,
    $room,
    $status,
    $message,
    $payload_body,
    $payload_encoding
);
""";

        Add(command, "$audit_id", auditId);
        Add(command, "$order_index", index);
        Add(command, "$order_number", order.Order);
        Add(command, "$patient_name", order.OrderName);
        Add(command, "$room", order.Order);
        Add(command, "$status", result?.Status);
        Add(command, "$message", result?.Message);
        // Falls back to the order when the result, or its payload, is null.
        Add(command, "$payload_body", CompressJson(Serialize(result?.Payload ?? order)));
        Add(command, "$payload_encoding", BodyEncoding);

        await command.ExecuteNonQueryAsync(cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Double-checked initialization: the first check skips the semaphore once setup is done, and
    /// the second catches callers that waited while another finished. A cancelled wait throws
    /// before the try, so no Release happens without a matching acquire.
    /// </summary>
    private async Task EnsureDatabaseAsync(
        CancellationToken cancellationToken)
    {
        if (_initialized)
        {
            return;
        }

        await _sync.WaitAsync(cancellationToken)
            .ConfigureAwait(false);

        try
        {
            if (_initialized)
            {
                return;
            }

            // Does nothing when the folder already exists.
            Directory.CreateDirectory(GetDataDirectory());

            using var connection = CreateConnection();

            await connection.OpenAsync(cancellationToken)
                .ConfigureAwait(false);

            using var command = connection.CreateCommand();

            // Every statement uses IF NOT EXISTS, so the script can run again on an existing file.
            // In SQLite, journal_mode=WAL is stored in the database file, while foreign_keys
            // applies only to the connection that sets it.
            command.CommandText = """
PRAGMA journal_mode = WAL;
PRAGMA foreign_keys = ON;

CREATE TABLE IF NOT EXISTS order_send_audit
(
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    request_id TEXT NOT NULL,
    created_at TEXT NOT NULL,
    completed_at TEXT NULL,
    app_guid TEXT NULL,
    app_version TEXT NULL,
    username TEXT NULL,
    user_id INTEGER NULL,
    machine_name TEXT NULL,
    send_mode TEXT NULL,
    endpoint TEXT NOT NULL,
    orders_count INTEGER NOT NULL,
    success INTEGER NULL,
    status_code INTEGER NULL,
    succeeded INTEGER NULL,
    failed INTEGER NULL,
    error_message TEXT NULL,
    request_hash TEXT NULL,
    request_body BLOB NULL,
    response_body BLOB NULL,
    body_encoding TEXT NULL
);

CREATE TABLE IF NOT EXISTS order_send_audit_detail
(
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    audit_id INTEGER NOT NULL,
    order_index INTEGER NOT NULL,
    order_number TEXT NULL,
    patient_name TEXT NULL,
    room TEXT NULL,
    status INTEGER NULL,
    message TEXT NULL,
    payload_body BLOB NULL,
    payload_encoding TEXT NULL,
    FOREIGN KEY (audit_id) REFERENCES order_send_audit(id)
);

CREATE INDEX IF NOT EXISTS ix_order_send_audit_created_at
    ON order_send_audit(created_at);

CREATE INDEX IF NOT EXISTS ix_order_send_audit_request_id
    ON order_send_audit(request_id);

CREATE INDEX IF NOT EXISTS ix_order_send_audit_success
    ON order_send_audit(success);

CREATE INDEX IF NOT EXISTS ix_order_send_audit_detail_audit_id
    ON order_send_audit_detail(audit_id);

CREATE INDEX IF NOT EXISTS ix_order_send_audit_detail_order_number
    ON order_send_audit_detail(order_number);
""";

            // The text holds several statements, and ExecuteNonQueryAsync runs them in order as
            // one batch.
            await command.ExecuteNonQueryAsync(cancellationToken)
                .ConfigureAwait(false);

            // Migraciones suaves hacia payloads comprimidos.
            await EnsureColumnAsync(
                    connection,
                    "order_send_audit",
                    "request_body",
                    "BLOB NULL",
                    cancellationToken)
                .ConfigureAwait(false);

            // Tables created by the script above already have these columns, so each call finds
            // them and returns; only a table without the column gets an ALTER TABLE.
            await EnsureColumnAsync(
                    connection,
                    "order_send_audit",
                    "response_body",
                    "BLOB NULL",
                    cancellationToken)
                .ConfigureAwait(false);

            await EnsureColumnAsync(
                    connection,
                    "order_send_audit",
                    "body_encoding",
                    "TEXT NULL",
                    cancellationToken)
                .ConfigureAwait(false);

            await EnsureColumnAsync(
                    connection,
                    "order_send_audit_detail",
                    "payload_body",
                    "BLOB NULL",
                    cancellationToken)
                .ConfigureAwait(false);

            await EnsureColumnAsync(
                    connection,
                    "order_send_audit_detail",
                    "payload_encoding",
                    "TEXT NULL",
                    cancellationToken)
                .ConfigureAwait(false);

            // Set last, so an exception in any step above leaves it false and the idempotent setup
            // runs again on the next call.
            _initialized = true;
        }
        finally
        {
            // Frees the slot on success, on an exception, and on the early return after the second
            // check.
            _sync.Release();
        }
    }

    private SqliteConnection CreateConnection()
    {
        // ReadWriteCreate creates orders_audit.db if it is missing, and the shared cache lets this
        // process's connections to the file share one page cache.
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = Path.Combine(GetDataDirectory(), "orders_audit.db"),
            Mode = SqliteOpenMode.ReadWriteCreate,
            Cache = SqliteCacheMode.Shared
        };

        return new SqliteConnection(builder.ToString());
    }

    private string GetDataDirectory()
    {
        // Uses a fixed fallback root when GlobalRootDocsPath is null, empty or whitespace, then
        // appends "data"; for example, a root of D:\Docs gives D:\Docs\data.
        return Path.Combine(
            !string.IsNullOrWhiteSpace(_varGlobals.GlobalRootDocsPath)
                ? _varGlobals.GlobalRootDocsPath
                : @"C:\SierraDocs\WebApi_Solvelin_Orders\",
            "data");
    }

    private static async Task EnsureColumnAsync(
        SqliteConnection connection,
        string tableName,
        string columnName,
        string columnDefinition,
        CancellationToken cancellationToken)
    {
        // The reader is disposed when this block ends, before the ALTER command runs on the same
        // connection.
        using (var checkCommand = connection.CreateCommand())
        {
            checkCommand.CommandText =
                $"PRAGMA table_info({tableName});";

            using var reader = await checkCommand.ExecuteReaderAsync(cancellationToken)
                .ConfigureAwait(false);

            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                var currentName = reader["name"]?.ToString();

                if (string.Equals(
                        currentName,
                        columnName,
                        StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }
        }

        using var alterCommand = connection.CreateCommand();

        alterCommand.CommandText =
            $"ALTER TABLE {tableName} ADD COLUMN {columnName} {columnDefinition};";

        await alterCommand.ExecuteNonQueryAsync(cancellationToken)
            .ConfigureAwait(false);
    }

    private string Serialize(object value)
    {
        return JsonConvert.SerializeObject(value, _jsonSettings);
    }

    /// <summary>
    /// Encodes the text as UTF-8, then gzips it at the SmallestSize level.
    /// </summary>
    private static byte[] CompressJson(string json)
    {
        var rawBytes = Encoding.UTF8.GetBytes(json);

        using var output = new MemoryStream();

        // leaveOpen keeps output usable; disposing the gzip stream at the end of this block writes
        // the gzip trailer, so ToArray then returns a complete gzip stream.
        using (var gzip = new GZipStream(
                   output,
                   CompressionLevel.SmallestSize,
                   leaveOpen: true))
        {
            gzip.Write(rawBytes, 0, rawBytes.Length);
        }

        return output.ToArray();
    }

    /// <summary>
    /// Descomprime un JSON guardado desde SQLite.
    /// </summary>
    /// <param name="compressedJson">
    /// JSON comprimido con GZip.
    /// </param>
    /// <returns>
    /// JSON original.
    /// </returns>
    public static string DecompressJson(byte[] compressedJson)
    {
        // The inverse of CompressJson, meant for blobs whose encoding column says gzip; bytes that
        // are not gzip make GZipStream throw.
        using var input = new MemoryStream(compressedJson);

        using var gzip = new GZipStream(
            input,
            CompressionMode.Decompress);

        using var output = new MemoryStream();

        gzip.CopyTo(output);

        return Encoding.UTF8.GetString(output.ToArray());
    }

    /// <summary>
    /// Hashes the UTF-8 bytes and returns the 32-byte digest as 64 uppercase hex characters.
    /// </summary>
    private static string ComputeSha256(string value)
    {
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(value));

        return Convert.ToHexString(bytes);
    }

    private static void Add(
        SqliteCommand command,
        string name,
        object? value)
    {
        // Turns a C# null into DBNull.Value so it is written as SQL NULL; the parameter's type
        // comes from the runtime value.
        command.Parameters.AddWithValue(
            name,
            value ?? DBNull.Value);
    }
}
