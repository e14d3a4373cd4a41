using static BelteLor.Classes.HttpRequestsClient;

namespace BelteLor.Interfaces;

/// <summary>
/// Bitácora local de cada envío de órdenes al PDV: solicitud, resultado y payload.
/// </summary>
public interface IOrderAuditStore
{
    /// <summary>Registra el inicio de un envío; null si la bitácora no pudo escribirse.</summary>
    Task<long?> StartBulkSendAsync(IReadOnlyList<OrderTicket> orders, CancellationToken cancellationToken = default);

    /// <summary>Registra la respuesta de la API para el envío indicado.</summary>
    Task CompleteBulkSendAsync(long? auditId, ApiResult<BulkResponse<OrderTicket>> response, CancellationToken cancellationToken = default);

    /// <summary>Registra la excepción que interrumpió el envío indicado.</summary>
    Task FailBulkSendAsync(long? auditId, Exception exception, CancellationToken cancellationToken = default);
}
