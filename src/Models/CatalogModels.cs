namespace BelteLor.Models;

/// <summary>
/// PLU (producto) del catálogo del PDV. El orden de las propiedades define el de las columnas.
/// </summary>
public class PluV2
{
    public string Id { get; set; } = string.Empty;
    public string? Nombre_Largo { get; set; }
    public string? Nombre_Corto { get; set; }
    public decimal Precio1 { get; set; }
    public decimal Precio2 { get; set; }
    public decimal Precio3 { get; set; }
    public decimal Precio4 { get; set; }
    public decimal Precio5 { get; set; }
    public decimal Precio6 { get; set; }
    public decimal Precio7 { get; set; }
    public decimal Precio8 { get; set; }
    public decimal Precio9 { get; set; }
    public string? Tabla_Iva { get; set; }
    public string? Tabla_Sig { get; set; }
    public string? Vec { get; set; }
    public string? Mod { get; set; }
    public string? Can { get; set; }
    public string? Txt { get; set; }
    public bool Category { get; set; }
}

public class SalesType
{
    /// <summary>
    /// Texto, como los ids de terminales y meseros: los combos seleccionan por el id en texto.
    /// </summary>
    public string Id { get; set; } = string.Empty;
    public string? Description { get; set; }
}

public class Terminal
{
    public string Id { get; set; } = string.Empty;
    public string? Description { get; set; }
}

public class Employee
{
    public string Id { get; set; } = string.Empty;
    public string? Long_Name { get; set; }
}

public class AssistParameters
{
    public string? AssistOrderPrefix { get; set; }
    public string? AssistOrderSalesType { get; set; }
    public string? AssistOrderTerminal { get; set; }
    public string? AssistOrderServer { get; set; }
}

public class MsgResponse
{
    public string? Msg { get; set; }
}
