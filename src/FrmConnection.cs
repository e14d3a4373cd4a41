/*
 * Dialog that edits the PdvWebApiUrl key of data\settings.json under the RootDataPath setting. It
 * starts from the value in Program.Configuration and on save rewrites the file, keeping any other
 * keys already in it. It closes with OK only when the write succeeds; on failure it stays open,
 * logs a warning and shows the exception message.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

namespace BelteLor
{
    /// <summary>
    /// Edita la URL de la API PDV en data\settings.json; el programa se reinicia para tomarla.
    /// </summary>
    public partial class FrmConnection : Form
    {
        public FrmConnection()
        {
            InitializeComponent();
            txbPdvWebApi.Text = Program.Configuration["PdvWebApiUrl"] ?? string.Empty;
        }

        private static string SettingsPath()
        {
            // With no RootDataPath, Path.Combine yields the relative "data\settings.json", which
            // resolves against the current directory.
            var rootPath = Program.Configuration["RootDataPath"] ?? string.Empty;
            return Path.Combine(rootPath, "data", "settings.json");
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            var url = txbPdvWebApi.Text.Trim();
            if (string.IsNullOrWhiteSpace(url))
            {
                MessageBox.Show("Captura la URL de la API PDV.", "Conexión", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                var path = SettingsPath();
                // Only PdvWebApiUrl is set on the parsed object, so other settings survive. Text
                // that is not a JSON object makes Parse throw, and the catch leaves the file
                // unchanged.
                var json = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
                json["PdvWebApiUrl"] = url;
                // Creates the data folder when missing; GetDirectoryName is not null here because
                // the path always contains a folder part.
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                File.WriteAllText(path, json.ToString(Formatting.Indented));
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                Log.Warning("Error al guardar la conexión - {ex}", ex.Message);
                MessageBox.Show("No se pudo guardar la configuración: " + ex.Message, "Conexión", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
