/*
 * Shows a small fixed-size message window with an icon, a text label and an optional accept
 * button, styled as error or information. The constructor either builds a visible message or, in
 * silent mode, an invisible off-screen form that closes itself once shown. ActualizarMensaje
 * replaces the text later and, like ApplyStyle, runs AjustarFuente so the text shrinks to fit the
 * label. In silent mode no text, style or button setting is applied, and updates are ignored.
 */
namespace BelteLor {
    public class FrmMsg : Form
    {
        private readonly bool _silent;
        private System.ComponentModel.IContainer components;
        private PictureBox pbIcon;
        private Label lblMsg;
        private Button btnClose;

        public FrmMsg(bool silent, string message = "Loading...", FrmMsgType type = FrmMsgType.Info, bool showCloseButton = false)
        {
            _silent = silent; 
            InitializeComponent();

            if (_silent)
            {
                this.ShowInTaskbar = false;
                this.Opacity = 0;
                this.StartPosition = FormStartPosition.Manual;
                this.Location = new Point(-32000, -32000);
                // Close is queued with BeginInvoke so it runs after the Shown event finishes
                // rather than inside it.
                this.Shown += (s, e) => {
                    this.BeginInvoke(new Action(this.Close));
                };
                return;
            }

            lblMsg.Text = message;
            ApplyStyle(type);
            ToggleCloseButton(showCloseButton);
        }

        private void FrmMsg_Load(object sender, EventArgs e) { }

        public void ActualizarMensaje(string newMessage)
        {
            if (_silent) return;

            // The font is refit to the new text and the label repainted at once, so the change
            // shows without waiting for the next paint.
            lblMsg.Text = newMessage;
            AjustarFuente(lblMsg);
            lblMsg.Refresh();
        }

        private void ApplyStyle(FrmMsgType type)
        {
            lblMsg.Font = new Font("Segoe UI", 12f, FontStyle.Bold | FontStyle.Italic);

            if (type == FrmMsgType.Error)
            {
                this.BackColor = Color.IndianRed;
                lblMsg.ForeColor = Color.White;
                pbIcon.Image = SystemIcons.Error.ToBitmap();
            }
            else
            {
                this.BackColor = SystemColors.Control;
                lblMsg.ForeColor = Color.Black;
                pbIcon.Image = SystemIcons.Information.ToBitmap();
            }

            AjustarFuente(lblMsg);
        }

        private void BtnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void ToggleCloseButton(bool visible)
        {
            this.btnClose.Visible = visible;
            // When visible, both Enter and Esc press the button and close the form; when hidden,
            // neither key is bound.
            this.AcceptButton = visible ? this.btnClose : null;
            this.CancelButton = visible ? this.btnClose : null;
        }

        /// <summary>
        /// Measures the text at 12 points and drops 0.5 points at a time until it fits the label's
        /// width and height or reaches 7 points, so at most ten steps; text that first fits at 10.5
        /// points takes three steps.
        /// </summary>
        private void AjustarFuente(Label lbl)
        {
            float tamanioMaximo = 12f;
            FontStyle estilo = FontStyle.Bold | FontStyle.Italic;

            using (Graphics g = lbl.CreateGraphics())
            {
                SizeF size;
                using (var fuente = new Font(lbl.Font.FontFamily, tamanioMaximo, estilo))
                    size = g.MeasureString(lbl.Text, fuente);

                while ((size.Width > lbl.Width || size.Height > lbl.Height) && tamanioMaximo > 7f)
                {
                    tamanioMaximo -= 0.5f;
                    using var fuente = new Font(lbl.Font.FontFamily, tamanioMaximo, estilo);
                    size = g.MeasureString(lbl.Text, fuente);
                }

                // The old font is disposed only after the label holds its replacement.
                var anterior = lbl.Font;
                lbl.Font = new Font(lbl.Font.FontFamily, tamanioMaximo, estilo);
                anterior.Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            pbIcon = new PictureBox();
            lblMsg = new Label();
            btnClose = new Button();
            SuspendLayout();
            // pbIcon
            pbIcon.Location = new Point(12, 37);
            pbIcon.Name = "pbIcon";
            pbIcon.Size = new Size(32, 32);
            pbIcon.TabIndex = 0;
            pbIcon.TabStop = false;
            // lblMsg
            lblMsg.Location = new Point(50, 37);
            lblMsg.Name = "lblMsg";
            lblMsg.Size = new Size(205, 42);
            lblMsg.TabIndex = 1;
            lblMsg.TextAlign = ContentAlignment.MiddleLeft;
            // btnClose
            btnClose.Location = new Point(97, 82);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(75, 23);
            btnClose.TabIndex = 2;
            btnClose.Text = "Aceptar";
            btnClose.UseVisualStyleBackColor = true;
            btnClose.Visible = false;
            btnClose.Click += BtnClose_Click;
            // FrmMsg
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(267, 117);
            ControlBox = false;
            Controls.Add(btnClose);
            Controls.Add(lblMsg);
            Controls.Add(pbIcon);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FrmMsg";
            StartPosition = FormStartPosition.CenterScreen;
            Load += FrmMsg_Load;
            ResumeLayout(false);
        }
    }
}
