/*
 * Defines the patient orders read from the PDV API and the ticket shape of an order. OrderDto
 * keeps every date, time and age as text, with only Ocupado, Pad and IdOrdenInPad as ints. An
 * OrderTicket lists PluOrder lines, and each line inherits the price and tax fields of SubPlus and
 * may nest further SubPlus entries. OrderResponse pairs an order with a status and a message.
 */
namespace BelteLor.Models;

/// <summary>
/// Orden de un paciente para una comida, tal como la entrega la API PDV.
/// </summary>
public class OrderDto
{
    public string? Cuarto { get; set; }
    public string? Fecha { get; set; }
    public string? Hora { get; set; }
    public string? FechaIndicacion { get; set; }
    public string? Nombre { get; set; }
    public string? FechaNacimiento { get; set; }
    public string? Edad { get; set; }
    public string? Sexo { get; set; }
    public string? Expediente { get; set; }
    public string? TipoAlimento { get; set; }
    public string? Descripcion { get; set; }
    public string? Condiciones { get; set; }
    public string? Alergias { get; set; }
    public string? EnfResponsable { get; set; }
    public int Ocupado { get; set; }
    public string? FechaAplicacion { get; set; }
    public int Pad { get; set; }
    public int IdOrdenInPad { get; set; }
}

public class OrderTicket
{
    public string? Order { get; set; }
    public string? OpenStatus { get; set; }
    public string? OrderType { get; set; }
    public string? SalesType { get; set; }
    public bool Production { get; set; }
    public string? Terminal { get; set; }
    public string? Server { get; set; }
    public string? OrderName { get; set; }
    /// <summary>
    /// This list is nullable, so code that walks the lines has to allow for null as well as for an
    /// empty list.
    /// </summary>
    public List<PluOrder>? Plus { get; set; }
}

public class SubPlus
{
    public string? Plu { get; set; }
    public string? Description { get; set; }
    public decimal Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal SubTotal { get; set; }
    public decimal Tax { get; set; }
    public string? TaxTable { get; set; }
}

/// <summary>
/// Línea principal de una orden: como un SubPlus, con sus modificadores y comentarios.
/// </summary>
public class PluOrder : SubPlus
{
    public List<SubPlus>? SubPlus { get; set; }
}

public class OrderResponse
{
    public string? Order { get; set; }
    public int Status { get; set; }
    public string? Message { get; set; }
}
