namespace BelteLor.Classes;

/// <summary>
/// Mensajes al usuario con el título y el icono de cada tipo.
/// </summary>
public static class UiMessageService
{
    public static void ShowInfo(string message)
        => MessageBox.Show(message, "Información", MessageBoxButtons.OK, MessageBoxIcon.Information);

    public static void ShowError(string message)
        => MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
}
