// Stand-in for the PDV web API: the records it stores and serves, named and ordered as the
// program's DTOs (src/Models) give them.
namespace PdvWebApi;

public class UserRecord
{
    public string UserId { get; set; } = "";
    public string Username { get; set; } = "";
    public string Password { get; set; } = "";
    public string? Role { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
    public string? PhoneNumber { get; set; }
}

public record User(string Username, string? Role, string? FirstName, string? LastName, string? Email, string? PhoneNumber);
public record LoginRequest(string? Username, string? Password);
public record RefreshTokenRequest(string? RefreshToken);
public record UpdateUserProfileRequest(string? PhoneNumber, string? FirstName, string? LastName, string? Email);
public record ChangePasswordRequest(string? CurrentPassword, string? NewPassword);
public record AuthTokenResponseDto(string AccessToken, string RefreshToken, string TokenType, int ExpiresIn, string UserName, string UserId, string? Role);

public class PluV2
{
    public string Id { get; set; } = "";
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

public record SalesType(int Id, string? Description);
public record Terminal(string Id, string? Description);
public record Employee(string Id, string? Long_Name);

public class AssistParameters
{
    public string? AssistOrderPrefix { get; set; }
    public string? AssistOrderSalesType { get; set; }
    public string? AssistOrderTerminal { get; set; }
    public string? AssistOrderServer { get; set; }
}

public class AssistDiet
{
    public int DietId { get; set; }
    public string? DietName { get; set; }
    public string? DietDescription { get; set; }
    public int DietIsEnabled { get; set; }
}

public class AssistMeal
{
    public int MealId { get; set; }
    public string? MealName { get; set; }
    public string? MealDescription { get; set; }
    public int MealUseTimeInterval { get; set; }
    public string? MealStartTime { get; set; }
    public string? MealEndTime { get; set; }
    public int MealIsEnabled { get; set; }
}

public class AssistDietMenu
{
    public int DietMenuId { get; set; }
    public string? DietMenuName { get; set; }
    public string? DietMenuDescription { get; set; }
    public int DietMenuIsEnabled { get; set; }
}

public class AssistDietMenuSchedule
{
    public int DietMenuScheduleId { get; set; }
    public string? DietMenuScheduleName { get; set; }
    public int DietMenuId { get; set; }
    public string? DietMenuName { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public int DietMenuScheduleIsEnabled { get; set; }
}

public class AssistDietMenuDetail
{
    public int DietMenuId { get; set; }
    public string? DietMenuIdName { get; set; }
    public List<AssistDietMenuDetailDiet> Diets { get; set; } = new();
}

public class AssistDietMenuDetailDiet
{
    public int Id { get; set; }
    public int DietId { get; set; }
    public string? DietIdName { get; set; }
    public int MealId { get; set; }
    public string? MealIdName { get; set; }
    public Dictionary<string, List<AssistDietMenuDetailDietPlus>> PlusByDay { get; set; } = new();
}

public class AssistDietMenuDetailDietPlus
{
    public int? Id { get; set; }
    public int LineOrder { get; set; }
    public string Plu { get; set; } = "";
    public decimal Quantity { get; set; }
    public string? PluName { get; set; }
    public bool IsMod { get; set; }
}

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

public class PluOrder : SubPlus
{
    public List<SubPlus>? SubPlus { get; set; }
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
    public List<PluOrder>? Plus { get; set; }
}

public record OrderResponse(string? Order, int Status, string? Message);
public record BulkResultItem<T>(int Index, int? Id, int Status, string Message, T? Payload);
public record BulkResponse<T>(int Succeeded, int Failed, List<BulkResultItem<T>> Results);
public record MsgResponse(string Msg);
public record Sessions(byte[] Key, Dictionary<string, string> RefreshTokens);

/// <summary>Everything the server holds; the seed file has the same shape.</summary>
public class Store
{
    public List<UserRecord> Users { get; set; } = new();
    public List<SalesType> SalesTypes { get; set; } = new();
    public List<Terminal> Terminals { get; set; } = new();
    public List<Employee> Employees { get; set; } = new();
    public List<PluV2> Plus { get; set; } = new();
    public List<AssistDiet> Diets { get; set; } = new();
    public List<AssistMeal> Meals { get; set; } = new();
    public List<AssistDietMenu> DietMenus { get; set; } = new();
    public List<AssistDietMenuDetail> DietMenuDetails { get; set; } = new();
    public List<AssistDietMenuSchedule> DietMenuSchedules { get; set; } = new();
    public List<OrderDto> Orders { get; set; } = new();
    public AssistParameters Parameters { get; set; } = new();
}
