using System.Data;
using System.Windows.Forms;

namespace Util
{
    public class VisualizadorTabla : Form
    {
        public VisualizadorTabla(DataTable datos, Form padre)
        {
            DataGridView dgvDatos = new DataGridView();
            dgvDatos.ReadOnly = true;
            dgvDatos.AllowUserToAddRows = false;
            dgvDatos.Dock = DockStyle.Fill;
            dgvDatos.DataSource = datos;
            this.Controls.Add(dgvDatos);
            this.Text = "Visualizador de tabla";
            this.Show(padre);
        }
    }
}
