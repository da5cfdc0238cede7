using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Util;
using Xunit;
using ZXing;

// Mono's Windows Forms breaks when controls are made on several threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Util.Tests
{
    public class UtilidadesTests
    {
        private static DataGridView Grilla(params string[] columnas)
        {
            DataGridView dgv = new DataGridView();
            foreach (string columna in columnas)
                dgv.Columns.Add(columna, columna);
            return dgv;
        }

        [Fact]
        public void BytesLatin1EnArchivo()
        {
            string ruta = Path.GetTempFileName();
            Utilidades.GuardarBytesEnArchivo(ruta, Utilidades.GetBytesDesdeString("Año ñandú"));
            byte[] bytes = Utilidades.GetBytesDesdeArchivo(ruta);
            File.Delete(ruta);
            Assert.Equal(9, bytes.Length);
            Assert.Equal(0xF1, bytes[1]);
            Assert.Equal("Año ñandú", Utilidades.GetStringDesdeBytes(bytes));
        }

        [Fact]
        public void ConvertirADataTable_GrillaSinEnlazarYEnlazada()
        {
            DataGridView dgv = Grilla("Nombre");
            dgv.Columns.Add(new DataGridViewCheckBoxColumn { Name = "Activo" });
            DataGridViewComboBoxColumn combo = new DataGridViewComboBoxColumn { Name = "Tipo" };
            combo.Items.AddRange("A", "B");
            dgv.Columns.Add(combo);
            dgv.Rows.Add("Uno", true, "B");

            DataTable tabla = Utilidades.ConvertirADataTable(dgv);
            Assert.Equal(typeof(string), tabla.Columns["Tipo"].DataType);
            Assert.Single(tabla.Rows);
            Assert.Equal(new object[] { "Uno", true, "B" }, tabla.Rows[0].ItemArray);

            DataGridView enlazada = new DataGridView { BindingContext = new BindingContext(), DataSource = tabla };
            Assert.Same(tabla, Utilidades.ConvertirADataTable(enlazada));
            Assert.Same(tabla.Rows[0], Utilidades.ConvertirDataGridViewRowADataRow(enlazada.Rows[0]));
        }

        [Fact]
        public void NumerosComoTexto()
        {
            string separador = Utilidades.getSeparadorDecimales();
            Assert.Equal("1.234.567", Utilidades.ConvertirAMoneda("1234567"));
            Assert.Equal("-12.345,67", Utilidades.ConvertirAMoneda("-12345" + separador + "67"));
            Assert.Equal(12.5m, Utilidades.ConvertirADecimal("12" + separador + "5"));
            Assert.Equal(0m, Utilidades.ConvertirADecimal("doce"));
        }

        [Fact]
        public void Mayusculas()
        {
            Assert.Equal("Hola Mundo", Utilidades.ConvertirACapital("hOLA mUNDO"));
            Assert.Equal("Leer Archivo XML Nuevo", Utilidades.AgregarEspaciosEnLetraCapital("LeerArchivoXMLNuevo", true));
            Assert.Equal("Leer Archivo XMLNuevo", Utilidades.AgregarEspaciosEnLetraCapital("LeerArchivoXMLNuevo", false));
            Assert.Equal("", Utilidades.AgregarEspaciosEnLetraCapital("", true));
        }

        [Fact]
        public void ConvertirAListviewItem_MuestraSiYNo()
        {
            DataTable tabla = new DataTable();
            tabla.Columns.Add("Nombre");
            tabla.Columns.Add("Activo", typeof(bool));
            tabla.Columns.Add("Stock", typeof(int));
            tabla.Rows.Add("Uno", true, 3);
            tabla.Rows.Add("Dos", false, 0);

            ListViewItem[] items = Utilidades.ConvertirAListviewItem(tabla);
            Assert.Equal(2, items.Length);
            Assert.Equal(new[] { "Uno", "Si", "3" }, items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
            Assert.Equal("No", items[1].SubItems[1].Text);
        }

        [Fact]
        public void UnidadesDeMedida()
        {
            DataTable conversiones = new DataTable();
            foreach (string columna in new[] { "Desde", "Hasta", "Operando", "Factor" })
                conversiones.Columns.Add(columna);
            conversiones.Rows.Add("GR", "KG", "/", "1000");
            conversiones.Rows.Add("KG", "GR", "*", "1000");
            conversiones.Rows.Add("ML", "LT", "/", "1000");

            Assert.Equal(0.5m, Utilidades.GetTamanoGranel(conversiones, "500", "gr"));
            Assert.Equal("LT", Utilidades.GetUnidadMedidaGranel(conversiones, "ML"));
            Assert.Equal(2000m, Utilidades.ConvertirUnidadMedida(conversiones, "2", "KG", "GR"));
            Assert.Equal(3m, Utilidades.ConvertirUnidadMedida(conversiones, "3", "KG", "kg"));
        }

        [Fact]
        public void ImportarTablaHTML()
        {
            DataTable tabla = Utilidades.ImportarTablaHTMLaDataTable(
                "<table><tr><th>Código</th><th>Nombre</th></tr><tr><td>1</td><td>Uno</td></tr><tr><td>2</td><td>Dos</td></tr></table>");
            Assert.Equal(new[] { "Código", "Nombre" }, tabla.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new object[] { "2", "Dos" }, tabla.Rows[1].ItemArray);

            Assert.Empty(Utilidades.ImportarTablaHTMLaDataTable("<table><tr><th>Código</th></tr></table>").Rows);
            Assert.Empty(Utilidades.ImportarTablaHTMLaDataTable("<p>Sin tabla</p>").Columns);
        }

        [Fact]
        public void ImportarPegando_SoloConControlV()
        {
            using (Form formulario = new Form())
            {
                DataGridView dgv = Grilla("A", "B", "C");
                formulario.Controls.Add(dgv);
                formulario.Show();
                dgv.CurrentCell = dgv[0, 0];
                Clipboard.SetText("1\t2\t3\r\n4\t5\r\n");

                Utilidades.ImportarPegando(dgv, new KeyEventArgs(Keys.Control | Keys.C));
                Assert.Equal(1, dgv.RowCount);

                Utilidades.ImportarPegando(dgv, new KeyEventArgs(Keys.Control | Keys.V));
                Assert.Equal(3, dgv.RowCount);
                Assert.Equal(new object[] { "1", "2", "3" }, dgv.Rows[0].Cells.Cast<DataGridViewCell>().Select(c => c.Value));
                Assert.Equal(new object[] { "4", "5", null }, dgv.Rows[1].Cells.Cast<DataGridViewCell>().Select(c => c.Value));
            }
        }

        [Fact]
        public void FillAllCells_TresFormas()
        {
            DataGridView forzada = Grilla("A", "B");
            forzada.Width = 400;
            Utilidades.FillAllCells(forzada, true);
            Assert.Equal(50, forzada.Columns[0].MinimumWidth);
            Assert.Equal(DataGridViewAutoSizeColumnMode.Fill, forzada.Columns[1].AutoSizeMode);

            DataGridView sinForzar = Grilla("A", "B");
            sinForzar.Width = 400;
            Utilidades.FillAllCells(sinForzar, false, 80);
            Assert.Equal(80, sinForzar.Columns[1].MinimumWidth);
            Assert.Equal(DataGridViewAutoSizeColumnsMode.Fill, sinForzar.AutoSizeColumnsMode);

            DataGridView porModo = Grilla("A", "B");
            porModo.Width = 400;
            Utilidades.FillAllCells(porModo, DataGridViewAutoSizeColumnMode.AllCells, true);
            Assert.Equal(40, porModo.Columns[0].MinimumWidth);
            Assert.Equal(DataGridViewAutoSizeColumnsMode.Fill, porModo.AutoSizeColumnsMode);
        }

        [Fact]
        public void TransponerTabla_SimpleYEnPartes()
        {
            DataTable tabla = new DataTable();
            tabla.Columns.Add("A");
            tabla.Columns.Add("B");
            tabla.Columns.Add("C");
            tabla.Rows.Add("1", "2", "3");

            DataTable simple = Utilidades.TransponerTabla(tabla, 1, false);
            Assert.Equal(3, simple.Rows.Count);
            Assert.Equal(new object[] { "B:", "2" }, simple.Rows[1].ItemArray);

            DataTable enPartes = Utilidades.TransponerTabla(tabla, 2, true);
            Assert.Equal(5, enPartes.Columns.Count);
            Assert.Equal(new object[] { "A:", "1", DBNull.Value, "C:", "3" }, enPartes.Rows[0].ItemArray);
            Assert.Equal(new object[] { "B:", "2", DBNull.Value, "", "" }, enPartes.Rows[1].ItemArray);
        }

        [Fact]
        public void SumarCeldas_TotalPromedioYDiferencia()
        {
            DataGridView dgv = Grilla("Valor");
            dgv.Rows.Add("10");
            dgv.Rows.Add("5");
            dgv.Rows.Add("7");
            dgv.Rows.Add("");
            dgv[0, 0].Selected = true;
            dgv[0, 1].Selected = true;
            dgv[0, 3].Selected = true;
            Assert.Equal(new[] { 15m, 7.5m, 5m }, Utilidades.SumarCeldasDataGridView(dgv.SelectedCells, 2));

            dgv.ClearSelection();
            Assert.Equal(new[] { 0m, 0m, 0m }, Utilidades.SumarCeldasDataGridView(dgv.SelectedCells, 2));
        }

        [Fact]
        public void CopiarGrillaYFila()
        {
            DataGridView origen = Grilla("A", "B");
            origen.AllowUserToAddRows = false;
            origen.Rows.Add("1", "2");

            DataGridView copia = Utilidades.CopiarDataGridView(origen);
            Assert.Equal(new[] { "A", "B" }, copia.Columns.Cast<DataGridViewColumn>().Select(c => c.Name));
            Assert.Equal("2", copia[1, 0].Value);
            origen.AllowUserToAddRows = true;
            Assert.Equal(2, Utilidades.CopiarDataGridView(origen).RowCount);

            DataGridViewRow fila = Utilidades.CopiarDataGridViewRow(origen.Rows[0]);
            Assert.Null(fila.DataGridView);
            Assert.Equal("1", fila.Cells[0].Value);
        }

        [Fact]
        public void SetGridViewSortMode_TodasLasColumnas()
        {
            DataGridView dgv = Grilla("A", "B");
            Utilidades.SetGridViewSortMode(dgv, DataGridViewColumnSortMode.NotSortable);
            Assert.All(dgv.Columns.Cast<DataGridViewColumn>(), c => Assert.Equal(DataGridViewColumnSortMode.NotSortable, c.SortMode));
        }

        [Fact]
        public void BuscarYColorearNoVigentes()
        {
            DataGridView dgv = Grilla("Nombre", "Vigente");
            dgv.AllowUserToAddRows = false;
            dgv.Rows.Add("Uno", true);
            dgv.Rows.Add("Dos", false);
            Utilidades.BuscarYColorearNoVigentes(dgv, "Vigente", Color.Red);
            Assert.Equal(Color.Empty, dgv.Rows[0].DefaultCellStyle.BackColor);
            Assert.Equal(Color.Red, dgv.Rows[1].DefaultCellStyle.BackColor);

            dgv.AllowUserToAddRows = true;
            Utilidades.BuscarYColorearNoVigentes(dgv, "Vigente", Color.Red);
            Assert.Equal(Color.Empty, dgv.Rows[2].DefaultCellStyle.BackColor);
        }

        [Theory]
        [InlineData(TipoCodigoBarra.EAN13, "750103131130", BarcodeFormat.EAN_13, "7501031311309")]
        [InlineData(TipoCodigoBarra.CODE128, "ABC-123", BarcodeFormat.CODE_128, "ABC-123")]
        public void GetCodigoBarra_SeLeeConSuFormato(TipoCodigoBarra tipo, string valor, BarcodeFormat formato, string texto)
        {
            Result leido = new BarcodeReader().Decode(Utilidades.GetCodigoBarra(tipo, valor, 300, 100));
            Assert.Equal(formato, leido.BarcodeFormat);
            Assert.Equal(texto, leido.Text);
        }

        [Fact]
        public void AnchosDeTextoYDespliegue()
        {
            using (Bitmap imagen = new Bitmap(10, 10))
            using (Graphics g = Graphics.FromImage(imagen))
            {
                float corto = Utilidades.Texto_getAncho("ab", Control.DefaultFont, g);
                Assert.True(Utilidades.Texto_getAncho("abcdefghij", Control.DefaultFont, g) > corto);
                Assert.Equal(corto, Utilidades.Texto_getArea("ab", Control.DefaultFont, g).Width);
            }

            string largo = "un texto bastante largo para una lista desplegable";
            ComboBox combo = new ComboBox { Width = 20 };
            combo.Items.Add(largo);
            int ancho = Utilidades.AnchoDespliegueCombobox(combo);
            Assert.True(ancho > 150);

            DataGridViewComboBoxColumn columna = new DataGridViewComboBoxColumn();
            columna.Items.Add(largo);
            Assert.Equal(ancho, Utilidades.AnchoDespliegueCombobox(columna));
            Assert.Equal(0, Utilidades.AnchoDespliegueCombobox((ComboBox)null));
        }

        [Fact]
        public void Calendario()
        {
            DateTime fecha = new DateTime(2024, 2, 14, 15, 30, 0);
            int anio = DateTime.Now.Year;
            Assert.Equal(new DateTime(2024, 2, 1), Utilidades.getPrimerDiadelMes(fecha));
            Assert.Equal(new DateTime(2024, 2, 29), Utilidades.getUltimoDiadelMes(fecha));
            Assert.Equal(new DateTime(anio, 2, 1), Utilidades.getPrimerDiadelMes(2));
            Assert.Equal(new DateTime(anio, 12, 31), Utilidades.getUltimoDiadelMes(12));
            Assert.Equal(new DateTime(2024, 2, 12), Utilidades.getPrimerDiaSemana(fecha));
            Assert.Equal(new DateTime(2024, 2, 18), Utilidades.getUltimoDiaSemana(2024, 7));
            Assert.Equal(TimeSpan.FromHours(36), Utilidades.diferenciaFechas(fecha, fecha.AddHours(36)));

            DateTime borde = new DateTime(2024, 12, 30);
            Assert.Equal(1, Utilidades.getNumeroSemanaIso8601(borde));
            Assert.Equal(2025, Utilidades.getAnioIso8601(borde));
            Assert.Equal(new DateTime(2025, 1, 5), Utilidades.getUltimoDiaSemana(borde));
            Assert.Equal(2020, Utilidades.getAnioIso8601(new DateTime(2020, 12, 29)));
            Assert.Equal(new DateTime(2020, 12, 28), Utilidades.getPrimerDiaSemana(new DateTime(2021, 1, 1)));
        }
    }
}
