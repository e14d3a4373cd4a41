using System.Data.Common;
using System.Diagnostics;
using System.IO.Compression;
using System.Net;

namespace BelteLor;

// Equivalentes para net48 de los miembros de .NET reciente que usa el programa.

/// <summary>
/// Configuración inicial de Windows Forms (estilos visuales y render de texto).
/// </summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}

internal static class NetCompatExtensions
{
    extension(HttpMethod)
    {
        public static HttpMethod Patch => new("PATCH");
    }

    extension(HttpStatusCode)
    {
        public static HttpStatusCode TooManyRequests => (HttpStatusCode)429;
    }

    extension(CompressionLevel)
    {
        /// <summary>net48 no tiene SmallestSize; Optimal es su mayor compresión.</summary>
        public static CompressionLevel SmallestSize => CompressionLevel.Optimal;
    }

    extension(DbConnection connection)
    {
        public Task CloseAsync()
        {
            connection.Close();
            return Task.CompletedTask;
        }

        public Task<DbTransaction> BeginTransactionAsync(CancellationToken cancellationToken = default)
            => Task.FromResult(connection.BeginTransaction());
    }

    extension(DbTransaction transaction)
    {
        public Task CommitAsync(CancellationToken cancellationToken = default)
        {
            transaction.Commit();
            return Task.CompletedTask;
        }
    }

    extension(Process)
    {
        /// <summary>
        /// Inicia un programa con sus argumentos, cada uno entre comillas.
        /// </summary>
        public static Process Start(string fileName, IEnumerable<string> arguments)
            => Process.Start(fileName, string.Join(" ", arguments.Select(a => "\"" + a + "\"")));
    }

    extension(Control control)
    {
        /// <summary>
        /// Ejecuta la acción en el hilo de la interfaz del control y termina cuando ésta acaba.
        /// </summary>
        public Task InvokeAsync(Action callback)
        {
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            control.BeginInvoke(new Action(() =>
            {
                try
                {
                    callback();
                    tcs.SetResult(true);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            }));
            return tcs.Task;
        }
    }

    extension(Form form)
    {
        /// <summary>
        /// Muestra el formulario como diálogo modal después de volver al llamador; la tarea termina al cerrarse.
        /// </summary>
        public Task<DialogResult> ShowDialogAsync()
        {
            var tcs = new TaskCompletionSource<DialogResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            var context = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
            context.Post(_ =>
            {
                try
                {
                    tcs.SetResult(form.ShowDialog());
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            }, null);
            return tcs.Task;
        }
    }
}
