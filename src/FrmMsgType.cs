namespace BelteLor;

/// <summary>
/// Estilo de la ventana de mensajes FrmMsg.
/// </summary>
public enum FrmMsgType
{
    Info,
    Error
}
