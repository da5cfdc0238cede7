using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Util;

namespace Ejemplo
{
    public static class Programa
    {
        [STAThread]
        public static void Main(string[] args)
        {
            DataTable tabla = Utilidades.ImportarCSVaDataTable(args[0], ",", "\"", 0, true);

            Console.WriteLine(String.Join(" | ", tabla.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
            foreach (DataRow fila in tabla.Rows)
                Console.WriteLine(String.Join(" | ", fila.ItemArray));

            Form principal = new Form();
            principal.Text = "Ejemplo de Util";
            principal.Shown += (s, e) =>
            {
                Utilidades.VisualizadorTabla(tabla, principal);
                principal.OwnedForms[0].FormClosed += (s2, e2) => principal.Close();
            };
            Application.Run(principal);
        }
    }
}
