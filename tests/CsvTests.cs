using System.Data;
using System.IO;
using System.Linq;
using Util;
using Xunit;

namespace Util.Tests
{
    public class CsvTests
    {
        private static DataTable Importar(string contenido, string separador, int primeraFila, bool primeraFilaTitulo)
        {
            string ruta = Path.GetTempFileName();
            File.WriteAllText(ruta, contenido);
            try
            {
                return Utilidades.ImportarCSVaDataTable(ruta, separador, "\"", primeraFila, primeraFilaTitulo);
            }
            finally
            {
                File.Delete(ruta);
            }
        }

        [Fact]
        public void ConTitulosCalificadoresYFilaOmitida()
        {
            DataTable tabla = Importar("Nombre;Precio;Stock\r\nOmitida;0;0\r\n\"Pan; \"\"integral\"\"\";1.5;10\r\n\r\n\"Caja\ngrande\";2;3\r\n", ";", 1, true);

            Assert.Equal(new[] { "Nombre", "Precio", "Stock" }, tabla.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(2, tabla.Rows.Count);
            Assert.Equal(new object[] { "Pan; \"integral\"", "1.5", "10" }, tabla.Rows[0].ItemArray);
            Assert.Equal(new object[] { "Caja\ngrande", "2", "3" }, tabla.Rows[1].ItemArray);
        }

        [Fact]
        public void SinTitulos()
        {
            DataTable tabla = Importar("1,2,3\n4,5,6\n", ",", 0, false);

            Assert.Equal(new[] { "Column1", "Column2", "Column3" }, tabla.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new object[] { "4", "5", "6" }, tabla.Rows[1].ItemArray);
        }
    }
}
