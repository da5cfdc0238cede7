using System.Data;
using System.Linq;
using System.Windows.Forms;
using Util;
using Xunit;

namespace Util.Tests
{
    public class VisualizadoresTests
    {
        [Fact]
        public void VisualizadorTexto_MuestraElTexto()
        {
            using (Form padre = new Form())
            {
                padre.Show();
                Utilidades.VisualizadorTexto("línea 1\r\nlínea 2", padre);

                VisualizadorTexto visor = Application.OpenForms.OfType<VisualizadorTexto>().Single();
                Assert.Same(padre, visor.Owner);
                Assert.Equal("línea 1\r\nlínea 2", visor.Controls.OfType<TextBox>().Single().Text);
                visor.Close();
            }
        }

        [Fact]
        public void VisualizadorTabla_MuestraFilasYColumnas()
        {
            DataTable datos = new DataTable();
            datos.Columns.Add("Nombre");
            datos.Columns.Add("Stock", typeof(int));
            datos.Rows.Add("Uno", 1);
            datos.Rows.Add("Dos", 2);

            using (Form padre = new Form())
            {
                padre.Show();
                Utilidades.VisualizadorTabla(datos, padre);

                VisualizadorTabla visor = Application.OpenForms.OfType<VisualizadorTabla>().Single();
                DataGridView grilla = visor.Controls.OfType<DataGridView>().Single();
                Assert.Same(padre, visor.Owner);
                Assert.Equal(new[] { "Nombre", "Stock" }, grilla.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
                Assert.Equal(2, grilla.RowCount);
                Assert.Equal(2, grilla[1, 1].Value);
                visor.Close();
            }
        }
    }
}
