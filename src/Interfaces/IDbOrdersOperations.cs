namespace BelteLor.Interfaces;

/// <summary>
/// Operaciones sobre la base de datos de órdenes.
/// </summary>
public interface IDbOrdersOperations
{
    Task<bool> CheckCreateBdOrdersAsync();
}
