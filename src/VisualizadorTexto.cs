using System.Windows.Forms;

namespace Util
{
    public class VisualizadorTexto : Form
    {
        public VisualizadorTexto(string texto, Form padre)
        {
            TextBox txtTexto = new TextBox();
            txtTexto.Multiline = true;
            txtTexto.ReadOnly = true;
            txtTexto.ScrollBars = ScrollBars.Both;
            txtTexto.Dock = DockStyle.Fill;
            txtTexto.Text = texto;
            this.Controls.Add(txtTexto);
            this.Text = "Visualizador de texto";
            this.Show(padre);
        }
    }
}
