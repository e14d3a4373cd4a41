using System.Net;

namespace BelteLor.Models;

/// <summary>
/// Resultado de una llamada a la API PDV: datos en éxito, mensaje de error en fallo.
/// </summary>
public class ApiResult<T>
{
    public bool Success { get; set; }
    public T? Data { get; set; }
    public HttpStatusCode StatusCode { get; set; }
    public string? ErrorMessage { get; set; }

    public static ApiResult<T> FromSuccess(T data, HttpStatusCode statusCode)
        => new() { Success = true, Data = data, StatusCode = statusCode };

    public static ApiResult<T> FromError(string? errorMessage, HttpStatusCode statusCode)
        => new() { Success = false, ErrorMessage = errorMessage, StatusCode = statusCode };
}
