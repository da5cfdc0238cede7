/*
 * Static helpers: byte and string conversion, moving data between grids, DataTables, list views,
 * CSV files, HTML tables and the clipboard, number and text formatting, unit conversion against a
 * caller-supplied table, column sizing, barcode images, exchange rates from a JSON web service,
 * and ISO 8601 week arithmetic. Shared state is limited to the decimal separator cached from the
 * culture, the indicators URL read by both rate methods, and the process-wide TLS setting those
 * methods assign. GetTamanoGranel and GetUnidadMedidaGranel match conversion rows identically, so
 * a size and its unit agree; the week helpers build on the ISO week-number and ISO-year methods.
 */
using ActiveUp.Net.Mail;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using static System.Windows.Forms.DataGridView;
using GenericParsing;
using System.Linq;
using HtmlAgilityPack;
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using ZXing;
using System.Net.Security;
using Google.Apis.Util;
using Newtonsoft.Json.Linq;

namespace Util
{
    public static class Utilidades
    {
        /// <summary>
        /// Read once, when the class is first used, from the culture active at that moment; later
        /// culture changes are not picked up. ConvertirAMoneda splits on it and
        /// getSeparadorDecimales returns it.
        /// </summary>
        private static string separador = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
        /// <summary>
        /// Public and writable; DolarObservado and EuroObservado read it on each call, so assigning
        /// it redirects both. Both expect a JSON body with a status field and the rates under
        /// data.dolar.value and data.euro.value.
        /// </summary>
        public static string UrlIndicadores = "https://api.boostr.cl/economy/indicators.json";

        public static Byte[] GetBytesDesdeString(String str)
        {
            // Code page 28591 is ISO-8859-1, which maps each char from U+0000 to U+00FF to one
            // byte of the same value, so GetStringDesdeBytes restores the exact string; chars
            // above U+00FF are replaced and lost.
            return System.Text.Encoding.GetEncoding(28591).GetBytes(str);
        }

        public static String GetStringDesdeBytes(Byte[] bytes)
        {
            // Inverse of GetBytesDesdeString: every byte value 0–255 decodes to exactly one char,
            // so any byte array survives a round trip through a string.
            return System.Text.Encoding.GetEncoding(28591).GetString(bytes);
        }

        public static void GuardarBytesEnArchivo(String path, Byte[] bytes)
        {
            File.WriteAllBytes(path, bytes);
        }

        public static Byte[] GetBytesDesdeArchivo(string ruta)
        {
            return File.ReadAllBytes(ruta);
        }

        /// <summary>
        /// Convertir la información de un DataGridView en un DataTable
        /// </summary>
        /// <param name="miDataGrid">El DataGridView que se convertira</param>
        /// <returns>Retorna un objeto DataTable</returns>
        public static System.Data.DataTable ConvertirADataTable(DataGridView miDataGrid)
        {
            System.Data.DataTable tbl = new System.Data.DataTable();

            // A bound grid returns its own DataTable, not a copy, so changes to the result change
            // the grid's data; a data source of any other type makes this cast throw
            // InvalidCastException.
            if (miDataGrid.DataSource != null)
                return (System.Data.DataTable)miDataGrid.DataSource;


            // Unbound grid: one column per grid column, with the same name. Combo columns become
            // string because their displayed text is stored, not their value; checkbox columns
            // become bool only when they have a ValueType, since a null ValueType is tested first
            // and maps to object.
            foreach (DataGridViewColumn column in miDataGrid.Columns)
            {
                Type columnType = column.ValueType;
                if (column is DataGridViewComboBoxColumn)
                    columnType = typeof(string);
                else if (columnType == null)
                    columnType = typeof(object);
                else if (column is DataGridViewCheckBoxColumn)
                    columnType = typeof(bool);

                DataColumn dataColumn = new DataColumn(column.Name, columnType);
                tbl.Columns.Add(dataColumn);
            }

            int cellCount = tbl.Columns.Count;
            foreach (DataGridViewRow row in miDataGrid.Rows)
            {
                // The empty new-row placeholder is skipped, and rows whose first cell is null are
                // dropped as well, so the first column acts as a required value for a row to be
                // exported.
                if (row.IsNewRow) continue;

                if (row.Cells[0].Value != null)
                {
                    DataRow dataRow = tbl.NewRow();

                    for (int cellIndex = 0; cellIndex <= cellCount - 1; cellIndex++)
                    {
                        var cell = row.Cells[cellIndex];
                        // For combo cells the displayed text (FormattedValue) is stored, matching
                        // the string column type chosen above; nulls become DBNull so the
                        // DataTable accepts them.
                        if (cell is DataGridViewComboBoxCell)
                        {
                            dataRow[cellIndex] = cell.FormattedValue ?? DBNull.Value;
                        }
                        else
                        {
                            dataRow[cellIndex] = cell.Value ?? DBNull.Value;
                        }
                    }
                    tbl.Rows.Add(dataRow);
                }
            }
            return tbl;
        }

        /// <summary>
        /// Formats a number string with '.' every three integer digits and ',' before the decimals,
        /// whatever the culture; the input is split on the culture's decimal separator. Example
        /// with separator ',': "-1234567,5" loses its sign, splits into "1234567" and "5", gets
        /// dots inserted at positions 4 and 1 giving "1.234.567", and comes back as "-1.234.567,5".
        /// </summary>
        public static string ConvertirAMoneda(string cadena)
        {
            int icont = 0;
            Boolean blnNegativo = false;
            string strDecimales = "";
            string strNegativo = "";
            if (cadena.StartsWith("-"))
            {
                // Replace removes every '-', not only the leading one, so the next branch only
                // runs for strings that did not start with a minus.
                cadena = cadena.Replace("-", "");
                blnNegativo = true;
            }
            if (cadena.Contains("-"))
            {
                // A '-' in the middle, as in "1500-3", keeps the text before it as the number and
                // re-appends the part after it at the end; anything after a second '-' is dropped.
                string[] valores = cadena.Split("-".ToCharArray());
                if (valores.GetLength(0) > 0) cadena = valores[0];
                if (valores.GetLength(0) > 1) strNegativo = valores[1];
            }
            
            if (cadena.Contains(separador))
            {
                string[] valores = cadena.Split(separador.ToCharArray());
                if (valores.GetLength(0) > 0) cadena = valores[0];
                if (valores.GetLength(0) > 1) strDecimales = valores[1];
            }

            // Walks from the end of the integer part toward its start; icont counts digits passed
            // and every fourth step a dot is inserted at i, so groups of three form from the
            // right. Inserting at i shifts only chars at or after i, so the positions still to
            // visit are unaffected.
            for (int i = cadena.Length; i > 0;i--)
            {
                if (icont == 3)
                {
                    cadena = cadena.Insert(i, ".");
                    icont = 0;
                }
                icont++;
            }
            if (blnNegativo == true) cadena = "-" + cadena;
            // Decimals are always joined with ',' even when the culture separator is '.', so the
            // output keeps the "1.234,5" style.
            if (!strDecimales.Equals("")) cadena = cadena + "," + strDecimales;
            if (!strNegativo.Equals("")) cadena = cadena + "-" + strNegativo;
            return cadena;            
        }

        public static string ConvertirACapital(string cadena)
        {
            // Lowercasing first matters: ToTitleCase leaves words written entirely in capitals
            // unchanged, so "HOLA MUNDO" would stay as is; after ToLower it becomes "Hola Mundo".
            // Casing follows the current culture.
            cadena = cadena.ToLower();
            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(cadena);
        }

        public static decimal ConvertirADecimal(String valor)
        {
            decimal number=0;
            // Parses with the current culture; null, empty or malformed text yields 0 instead of
            // an exception, so a real zero and bad input look the same to the caller.
            if (Decimal.TryParse(valor, out number))
                return number;
            return Decimal.Zero;
        }

        public static ListViewItem[] ConvertirAListviewItem(DataTable dt)
        {
            // The array is sized to the row count and filled in row order. The first column
            // becomes the item text and every further column a subitem; values whose text is
            // exactly "True" or "False", as bool prints, are shown as "Si" and "No".
            ListViewItem[] miArray = new ListViewItem[dt.Rows.Count];
            int i = 0;

            foreach (DataRow dr in dt.Rows)
            {
                System.Windows.Forms.ListViewItem item1 = new ListViewItem(dr[0].ToString());
                
                for(int j=1;j<dt.Columns.Count;j++)
                {
                    if (dr[j].ToString().Equals("True"))
                        item1.SubItems.Add("Si");
                    else if (dr[j].ToString().Equals("False"))
                        item1.SubItems.Add("No");
                    else
                        item1.SubItems.Add(dr[j].ToString());
                }
                miArray[i] = item1;
                i++;
            }
            return miArray;
        }

        /// <summary>
        /// Converts a size to kilograms or litres using the conversion table, whose rows need
        /// Desde, Hasta, Operando and Factor columns. A row matches when Desde equals the unit and
        /// Hasta is KG or LT, ignoring case; &amp; binds tighter than |, so the test reads (Desde
        /// and KG) or (Desde and LT). Each match recomputes from the original tamano, so the last
        /// matching row wins. Example: "500" with a row GR to KG, "/", "1000" gives 0.5.
        /// </summary>
        public static decimal GetTamanoGranel(DataTable conversiones,string tamano, string unidadMedida)
        {
            // decimal.Parse uses the current culture and throws FormatException on unreadable
            // text; Factor is parsed the same way, and a zero factor with "/" throws
            // DivideByZeroException. With no matching row this parsed size is returned unchanged.
            decimal totalCantidad = decimal.Parse(tamano);
            if (!unidadMedida.ToUpper().Equals("KG") | !unidadMedida.ToUpper().Equals("LT"))
            {
                foreach (DataRow dr in conversiones.Rows)
                {
                    if (dr["Desde"].ToString().ToUpper().Equals(unidadMedida.ToUpper()) & dr["Hasta"].ToString().ToUpper().Equals("KG") | dr["Desde"].ToString().ToUpper().Equals(unidadMedida.ToUpper()) & dr["Hasta"].ToString().ToUpper().Equals("LT"))
                    {                        
                        String operando = dr["Operando"].ToString();
                        String factor = dr["Factor"].ToString();
                        if (operando.Equals("*"))
                            totalCantidad = decimal.Parse(tamano) * decimal.Parse(factor);
                        else if (operando.Equals("/"))
                            totalCantidad = decimal.Parse(tamano) / decimal.Parse(factor);
                    }
                }
            }

            return totalCantidad;
        }

        /// <summary>
        /// Uses the same row test as GetTamanoGranel so the unit it returns belongs to the size
        /// that method computes; it returns the Hasta text of the last matching row as stored in
        /// the table, or the input unit when no row matches.
        /// </summary>
        public static string GetUnidadMedidaGranel(DataTable conversiones, string unidadMedida)
        {
            string u = unidadMedida;

            if (!unidadMedida.ToUpper().Equals("KG") | !unidadMedida.ToUpper().Equals("LT"))
            {
                foreach (DataRow dr in conversiones.Rows)
                {
                    if (dr["Desde"].ToString().ToUpper().Equals(unidadMedida.ToUpper()) & dr["Hasta"].ToString().ToUpper().Equals("KG") | dr["Desde"].ToString().ToUpper().Equals(unidadMedida.ToUpper()) & dr["Hasta"].ToString().ToUpper().Equals("LT"))
                    {
                        u = dr["Hasta"].ToString();
                    }
                }
            }

            return u;
        }

        /// <summary>
        /// General conversion between two units: when they differ, ignoring case, the row with
        /// exactly that Desde and Hasta pair supplies the operator and factor. No matching row, or
        /// an operator other than "*" or "/", leaves the parsed amount unchanged; with several
        /// matches the last wins because each recomputes from cantidadOTamano. Example: "2" from KG
        /// to GR with a row "*", "1000" gives 2000.
        /// </summary>
        public static decimal ConvertirUnidadMedida(DataTable conversiones, string cantidadOTamano, String desde, String hasta)
        {
            decimal totalCantidad = decimal.Parse(cantidadOTamano);

            if (!desde.ToUpper().Equals(hasta.ToUpper()))
            {
                foreach(DataRow dr in conversiones.Rows)
                {
                    if (dr["Desde"].ToString().ToUpper().Equals(desde.ToUpper()) && dr["Hasta"].ToString().ToUpper().Equals(hasta.ToUpper()))
                    {
                        String operando = dr["Operando"].ToString();
                        String factor = dr["Factor"].ToString();
                        if (operando.Equals("*"))
                            totalCantidad = decimal.Parse(cantidadOTamano) * decimal.Parse(factor);
                        else if(operando.Equals("/"))
                            totalCantidad = decimal.Parse(cantidadOTamano) / decimal.Parse(factor);
                    }
                }
            }

            return totalCantidad;
        }

        public static DataRow ConvertirDataGridViewRowADataRow(DataGridViewRow dgr)
        {
           // Only works for rows of a grid bound to a DataTable or DataView, where each
           // DataBoundItem is a DataRowView; an unbound row yields null and fails with
           // NullReferenceException. The returned row is the live source row, not a copy.
           return ((DataRowView)dgr.DataBoundItem).Row;
        }

        /// <summary>
        /// Reads a delimited text file into a table of untyped string columns. Only the first
        /// character of separadorColumnas and delimitadorTexto is used, and an empty separator
        /// throws IndexOutOfRangeException. primeraFila is passed as the number of leading data
        /// rows to skip.
        /// </summary>
        public static System.Data.DataTable ImportarCSVaDataTable(string ruta, string separadorColumnas, string delimitadorTexto, int primeraFila, bool primeraFilaTitulo)
        {
            System.Data.DataTable tblData = new System.Data.DataTable();

            using (GenericParser parser = new GenericParser())
            {
                parser.SetDataSource(ruta);

                parser.ColumnDelimiter = separadorColumnas.ToCharArray()[0];
                parser.FirstRowHasHeader = primeraFilaTitulo;
                parser.SkipStartingDataRows = primeraFila;
                parser.MaxBufferSize = 4096;
                // The text qualifier is only set for a non-empty delimiter, so an empty string
                // leaves it as the parser has it.
                if (delimitadorTexto != string.Empty)
                parser.TextQualifier = delimitadorTexto.ToCharArray()[0];

                bool blnFirst = true;

                while (parser.Read())
                {
                    // Columns are created once, from the first row read, using LargestColumnCount
                    // as known at that moment and the parser's column names; a later row with more
                    // fields only fills the columns already created.
                    if (blnFirst) { for (int intCounter = 0; intCounter < parser.LargestColumnCount; intCounter++) tblData.Columns.Add(parser.GetColumnName(intCounter)); blnFirst = false; }
                    var dr = tblData.NewRow();
                    foreach (DataColumn column in tblData.Columns)
                    {
                        // Values are copied by position; IndexOf gives the position of the column
                        // being visited.
                        dr[column] = parser[tblData.Columns.IndexOf(column)];
                    }
                    tblData.Rows.Add(dr);
                }
            }
            return tblData;
        }

        /// <summary>
        /// Column names come from every th cell in the document and values from every tr holding td
        /// cells, so all tables on the page are merged into one. Rows.Add throws ArgumentException
        /// when a row has more td cells than there are headers, including any td row on a page
        /// without th; shorter rows leave the trailing columns empty. Repeated header text makes
        /// Columns.Add throw DuplicateNameException.
        /// </summary>
        public static System.Data.DataTable ImportarTablaHTMLaDataTable(String HTML)
        {
            HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(HTML);

            var headers = doc.DocumentNode.SelectNodes("//tr/th");

            DataTable table = new DataTable();

            // HtmlAgilityPack's SelectNodes returns null rather than an empty collection when
            // nothing matches, hence the empty fallbacks here and in the row loop.
            foreach (HtmlNode header in headers ?? Enumerable.Empty<HtmlNode>())
                table.Columns.Add(header.InnerText); // create columns from th

            foreach (HtmlNode row in doc.DocumentNode.SelectNodes("//tr[td]") ?? Enumerable.Empty<HtmlNode>())
            {
                table.Rows.Add(row.SelectNodes("td").Select(td => td.InnerText).ToArray());
            }

            return table;
        }

        /// <summary>
        /// Expects to be called from a KeyDown handler: on Ctrl+V it writes tab-separated clipboard
        /// lines into the grid starting at the current cell's row and always at column 0, since
        /// celda never changes. A CurrentCell must exist. Each value goes through
        /// Convert.ChangeType to the target cell's ValueType, which throws on text that cannot be
        /// converted.
        /// </summary>
        public static void ImportarPegando(DataGridView dgv, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.V)
            {
                string EntradaCompletaClipboard = Clipboard.GetText();
                // CRLF is normalised to LF before splitting, so a clipboard ending in a newline
                // yields a trailing empty string, which stops the loop at the Length check below.
                string[] Rows = EntradaCompletaClipboard.Replace("\r\n", "\n").Split('\n');
                int linea = dgv.CurrentCell.RowIndex;
                int celda = 0;
                Boolean primera = true;

                foreach (string fila in Rows)
                {
                    // Because columnaEmpty is reset for each line and primera is cleared after the
                    // first, only the first line can be padded; a line with more fields than
                    // columns gets no padding, as the loop then starts below 1, and its extra
                    // fields are cut off by the column bound below.
                    string columnaEmpty = "";
                    //Se le agregan elementos al contenido del clipboard para alinear las columnas segun el tamaño del datagridview y del clipboard
                    if (!(fila.Split('\t').GetLength(0) == dgv.Columns.Count) & primera == true) //Esto se hace porque solo debe añadir los campos adicionales una vez.
                        for (int i = dgv.Columns.Count - fila.Split('\t').GetLength(0); i > 0; i--)
                            columnaEmpty += "\t";

                    primera = false;
                    // Pasting stops at the first empty line or once linea reaches RowCount. Each
                    // line first appends a grid row, which raises RowCount by one, and then writes
                    // into row linea, so rows from the cursor down are overwritten while the grid
                    // grows by one row per line. A data-bound grid rejects Rows.Add with
                    // InvalidOperationException.
                    if (linea < dgv.RowCount && fila.Length > 0)
                    {
                        dgv.Rows.Add();
                        string[] SplitData = (fila + columnaEmpty).Split('\t');
                        for (int a = 0; a < SplitData.GetLength(0); a++)
                        {
                            if (celda + a < dgv.ColumnCount)
                            {
                                dgv[celda + a, linea].Value = Convert.ChangeType(SplitData[a], dgv[celda + a, linea].ValueType);
                            }
                            else
                                break;
                        }
                        linea++;
                    }
                    else
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the separator cached when the class was first used, not the current culture's
        /// separator at call time.
        /// </summary>
        public static string getSeparadorDecimales()
        {
            return separador;
        }

        /// <summary>
        /// Both visualizers only construct the window with its parent form; the created object is
        /// neither kept nor returned.
        /// </summary>
        public static void VisualizadorTexto(string texto, Form padre)
        {
            new VisualizadorTexto(texto, padre);
        }

        public static void VisualizadorTabla(System.Data.DataTable datos, Form padre)
        {
            new VisualizadorTabla(datos, padre);
        }

        /// <summary>
        /// Synchronous GET that blocks the calling thread until the whole body is read; the body is
        /// decoded as UTF-8 whatever charset the server declares. GetResponse throws WebException
        /// for error status codes, so an error page's text is never returned.
        /// </summary>
        public static String GetHTMLfromURL(string url)
        {
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            request.Method = "GET";
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            StreamReader readStream = new StreamReader(response.GetResponseStream(),Encoding.UTF8);
            String retorno = readStream.ReadToEnd();
            readStream.Close();
            response.Close();
            return retorno;
        }

        /// <summary>
        /// Este método es utilizado para redimensionar las columnas de un datagridview, usando la resolución AllCells y forzando
        /// a su size original utilizado en la columna que le sucede
        /// </summary>
        /// <param name="datagrid">El datagridview que se le quiere aplicar el Fill AllCells</param>
        /// <param name="forzarFill">Refiere a si la última columna del datagridview debe ser forzada, es decir, el último elemento
        /// es reemplazado su size por el size de las demás columnas, o esta ultima columna es omitida.</param>
        public static void FillAllCells(DataGridView datagrid, Boolean forzarFill)
        {
            // Uses a minimum column width of 50 pixels.
            getFillAllCells(datagrid, forzarFill, 50);
        }
        public static void FillAllCells(DataGridView datagrid, Boolean forzarFill, int anchoMinimoColumna)
        {
            getFillAllCells(datagrid, forzarFill, anchoMinimoColumna);
        }
        /// <summary>
        /// All work runs inside a try block: any exception, including the explicit one for a grid
        /// without columns, is caught and written to the console, so callers never see a failure.
        /// With forzarFill every visible column gets the minimum width and widths are spread over
        /// the grid; without it, the slack left after AllCells autosizing goes to the last visible
        /// column.
        /// </summary>
        private static void getFillAllCells(DataGridView datagrid, Boolean forzarFill, int anchoMinimoColumna)
        {
            try
            {
                datagrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
                int idx = 0;
                decimal wpc = 0;
                if (datagrid.Columns.Count < 1) throw new Exception("No hay columna en el datagridView");
                if (forzarFill == true)
                {
                    datagrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;

                    int maxWith = 0;
                    int cols = 0;
                    // wpc sums, per visible column, the larger of the minimum and the AllCells
                    // preferred width; idx ends at the index of the last visible column and cols
                    // counts the visible columns.
                    foreach (DataGridViewColumn c in datagrid.Columns)
                        if (c.Visible == true)
                        {
                            c.MinimumWidth = anchoMinimoColumna;
                            if (c.MinimumWidth >= c.GetPreferredWidth(DataGridViewAutoSizeColumnMode.AllCells, false))
                                wpc += c.MinimumWidth;
                            else
                                wpc += c.GetPreferredWidth(DataGridViewAutoSizeColumnMode.AllCells, false);
                            idx = c.Index;
                            cols++;
                        }

                    // Caps a single column at twice the average share; the integer division
                    // happens first, so width 600 with 4 columns gives 600/4*2 = 300. With no
                    // visible column this divides by zero and the catch below logs it.
                    maxWith = (datagrid.Width / (cols) * 2);
                    int sum_dif = 0;
                    if (cols > 0)
                        if (forzarFill == true)
                        {
                            // Per-column share of the space left after the preferred widths and
                            // the row header; negative when the columns do not fit. Example: width
                            // 400, wpc 600, header 40 and 4 columns give (400-600-40)/4 = -60.
                            sum_dif = (int)((datagrid.Width - wpc - datagrid.RowHeadersWidth) / cols);

                            // Column 0 is not touched here. Other visible columns are reset to
                            // their preferred width, and only when the grid is narrower than wpc
                            // are they shrunk by sum_dif, raised to the minimum width or capped at
                            // maxWith; raising and capping move sum_dif by the difference divided
                            // by cols, which changes the share for the columns that follow.
                            foreach (DataGridViewColumn c in datagrid.Columns)
                                if ((c.Visible == true) && (c.Index > 0))
                                {
                                    c.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                                    c.Width = c.GetPreferredWidth(DataGridViewAutoSizeColumnMode.AllCells, false);
                                    if (datagrid.Width < wpc)
                                    {
                                        if ((c.Width + sum_dif) <= c.MinimumWidth)
                                        {
                                            sum_dif += (c.MinimumWidth - (c.Width - sum_dif)) / cols;
                                            c.Width = c.MinimumWidth;
                                        }
                                        else
                                            if (c.Width > maxWith)
                                        {
                                            sum_dif += (c.Width - maxWith) / (cols);
                                            c.Width = maxWith;
                                        }
                                        else
                                            c.Width = (c.Width + sum_dif);
                                    }
                                }

                            // The last visible column is switched to Fill so it takes whatever
                            // width remains after the others have been fixed.
                            datagrid.Columns[idx].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                        }
                }
                else
                {
                    decimal total = datagrid.Width;
                    decimal dif_width = 0;

                    // Widths here are those just produced by AllCells autosizing at the top;
                    // MinimumWidth is set after a column's width has been added, so it does not
                    // change wpc.
                    foreach (DataGridViewColumn c in datagrid.Columns)
                        if (c.Visible == true)
                        {
                            wpc += c.Width;
                            idx = c.Index;
                            c.MinimumWidth = anchoMinimoColumna;
                        }

                    // Free space beyond the columns and row header. Example: width 800, header 40
                    // and columns totalling 600 leave 160; if the last visible column is 100 wide
                    // the whole grid switches to Fill, if it is 200 wide it becomes 360 while the
                    // others keep their widths, and with no free space the columns are simply
                    // autosized.
                    dif_width = (datagrid.Width - datagrid.RowHeadersWidth) - wpc;

                    if (dif_width > datagrid.Columns[idx].Width)
                        datagrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                    else if ((dif_width <= datagrid.Columns[idx].Width) && (dif_width > 0))
                    {
                        datagrid.Columns[idx].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                        datagrid.Columns[idx].Width = (datagrid.Columns[idx].Width + (int)dif_width);
                    }
                    else
                        datagrid.AutoResizeColumns();
                }
            }catch(Exception ex)
            {
                StackTrace stackTrace = new StackTrace(ex,true);
                // GetFileLineNumber returns 0 when no debug symbols are available, so the logged
                // line number may be 0.
                StackFrame stackFrame = stackTrace.GetFrame(0);
                int lineNumber = stackFrame.GetFileLineNumber();
                Console.WriteLine("Error en Utilidades.FillAllCells\n" + ex.Message + "\n\nLinea número: " + lineNumber.ToString());
            }
        }

        /// <summary>
        /// Measures with the given autoSize mode and fixes the minimum width at 40; idx here counts
        /// visible columns. With forzar_fill, or when preferred widths plus row header fit, the
        /// grid goes to Fill and every column, hidden ones included, gets its preferred width plus
        /// an equal share of the spare space, never below 0. Example: width 700, preferred widths
        /// 500, header 40 and 4 visible columns give a share of 40. The forced path measures the
        /// added width with AllCells rather than autoSize.
        /// </summary>
        public static void FillAllCells(DataGridView datagrid, DataGridViewAutoSizeColumnMode autoSize, Boolean forzar_fill)
        {
            datagrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            int idx = 0;
            int wpc = 0;
            // get sum of prefered column widths 
            foreach (DataGridViewColumn c in datagrid.Columns)
                if (c.Visible == true)
                {
                    c.MinimumWidth = 40;
                    wpc += c.GetPreferredWidth(autoSize, false);
                    idx++;
                }

            int sum_dif = 0;
            if (idx > 0)
                if (forzar_fill == true)
                {
                    datagrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                    sum_dif = ((datagrid.Width - wpc - datagrid.RowHeadersWidth) / idx);
                    if (sum_dif < 0) sum_dif = 0;

                    foreach (DataGridViewColumn c in datagrid.Columns)
                        c.Width = (c.GetPreferredWidth(DataGridViewAutoSizeColumnMode.AllCells, false) + sum_dif);

                }
                else
                {
                    if ((wpc + datagrid.RowHeadersWidth) < datagrid.Width)
                    {
                        datagrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                        sum_dif = ((datagrid.Width - wpc - datagrid.RowHeadersWidth) / idx);
                        if (sum_dif < 0) sum_dif = 0;
                        foreach (DataGridViewColumn c in datagrid.Columns)
                            c.Width = (c.GetPreferredWidth(autoSize, false) + sum_dif);
                    }
                    else
                    {
                        // When the columns do not fit, the column-level mode is cast to the
                        // grid-level enum by its numeric value, and each column is set to its
                        // AllCells preferred width.
                        datagrid.AutoSizeColumnsMode = (DataGridViewAutoSizeColumnsMode)autoSize;
                        foreach (DataGridViewColumn c in datagrid.Columns)
                            c.Width = c.GetPreferredWidth(DataGridViewAutoSizeColumnMode.AllCells, false);
                    }
                }
        }
        /// <summary>
        /// Inserts a space before an uppercase letter that follows any char that is neither a space
        /// nor uppercase. With preservarAcronimos a space also goes before the last capital of a
        /// run when a non-capital follows it. Example: "XMLParserTest" gives "XMLParser Test", or
        /// "XML Parser Test" when preserving acronyms. Null or empty input returns an empty string,
        /// and the first char never gets a space before it.
        /// </summary>
        public static String AgregarEspaciosEnLetraCapital(String texto, Boolean preservarAcronimos)
        {
            if (texto == null || texto == String.Empty)
                return String.Empty;
            // Twice the length is always enough capacity, since at most one space is added per
            // char.
            StringBuilder newText = new StringBuilder(texto.Length * 2);
            newText.Append(texto[0]);
            for (int i = 1; i < texto.Length; i++)
            {
                if (char.IsUpper(texto[i]))
                    if ((texto[i - 1] != ' ' && !char.IsUpper(texto[i - 1])) ||
                        (preservarAcronimos == true && char.IsUpper(texto[i - 1]) && i < texto.Length - 1 && !char.IsUpper(texto[i + 1])))
                        newText.Append(' ');
                newText.Append(texto[i]);
            }
            return newText.ToString();
        }

        /// <summary>
        /// Swaps rows and columns: each input column becomes a row whose first cell is its name
        /// followed by ':', and each input row becomes a column, so R rows by C columns become C
        /// rows by R+1 untyped columns. With dividirResultadosEn above 1 that result is cut into
        /// that many vertical blocks placed side by side, optionally with an empty spacer column
        /// between blocks.
        /// </summary>
        public static System.Data.DataTable TransponerTabla(DataTable inputTable, int dividirResultadosEn, Boolean conEspaciador)
        {
            System.Data.DataTable ds = new System.Data.DataTable();

            //Adding Columns to Final datatable
            ds.Columns.Add();
            foreach (DataRow row in inputTable.Rows)
            {
                ds.Columns.Add();
            }

            // Adding values
            for (int x = 0; x <= inputTable.Columns.Count - 1; x++)
            {
                DataRow newRow = ds.NewRow();
                newRow[0] = inputTable.Columns[x].ColumnName + ":";
                for (int i = 0; i <= inputTable.Rows.Count - 1; i++)
                {
                    string lineData = inputTable.Rows[i][x].ToString();
                    newRow[i + 1] = lineData;
                }
                ds.Rows.Add(newRow);
            }

            if (dividirResultadosEn <= 1)
                return ds;

            //Dividiendo filas en columnas
            int cantColSpace = 0;
            int newRows = 0;
            int numColumns = ds.Columns.Count;
            // Ceiling division done by hand: 5 rows in 2 blocks gives 5/2 = 2, and since 2.5 has a
            // fractional part newRows becomes 3.
            newRows = ds.Rows.Count / dividirResultadosEn;
            if (((decimal)ds.Rows.Count / dividirResultadosEn) % 1 > 0)
                newRows++;


            System.Data.DataTable result = new System.Data.DataTable();
            //se agregan las columnas dividendo total por cantidad a dividir
            for (int i = 0; i < dividirResultadosEn * numColumns; i++)
                result.Columns.Add();
            //agregar colunmans despaciadoras
            if (conEspaciador)
            {
                for (int i = 0; i < dividirResultadosEn - 1; i++)
                {
                    result.Columns.Add();
                    cantColSpace++;
                }
            }

            // Blocks are filled column-major: block f of output row v takes transposed row v +
            // f*newRows and occupies columns from f*numColumns. With 5 rows in 2 blocks of 3,
            // output row 0 shows rows 0 and 3, and row 2 shows row 2 beside blank cells because
            // row 5 does not exist.
            for (int vertical = 0; vertical < newRows; vertical++)
            {
                DataRow newRow = result.NewRow();
                for (int horizontal = 0; horizontal < numColumns; horizontal++)
                {
                    for (int fractional = 0; fractional < dividirResultadosEn; fractional++)
                    {
                        if (vertical + (fractional * newRows) >= ds.Rows.Count)
                            newRow[horizontal + (fractional * numColumns)] = "";
                        else
                            newRow[horizontal + (fractional * numColumns)] = ds.Rows[vertical + (fractional * newRows)][horizontal].ToString();
                    }

                }
                result.Rows.Add(newRow);
            }

            // Spacers were added after all data columns and are moved only now, after filling,
            // because the fill loop addresses data columns by unshifted positions; SetOrdinal
            // carries a column's values with it. Each pass moves the current last column to
            // i*numColumns + (i-1), so with 3 columns per block and 3 blocks the spacers end at
            // positions 3 and 7.
            if (conEspaciador)
            {
                for (int i = 1; i <= cantColSpace; i++)
                    result.Columns[result.Columns.Count - 1].SetOrdinal((i * numColumns) + (i-1));
            }

            return result;
        }

        /// <summary>
        /// Returns three values in order: the sum, the average computed from the already rounded
        /// sum, and the absolute value of the first number, as the collection enumerates them,
        /// minus all the others, each rounded to redondeo decimals. A null or empty selection gives
        /// three zeros. Example with 10, 4 and 3 and redondeo 2: 17, 5.67 and |10-4-3| = 3.
        /// </summary>
        public static List<decimal> SumarCeldasDataGridView(DataGridViewSelectedCellCollection celdas, int redondeo)
        {
            decimal total = 0;
            decimal promedio = 0;
            decimal menorAmayor = 0;
            bool primero = true;
            int cantidad = 0;
            var resultado = new List<decimal>();
            HashSet<DataGridViewColumn> columnasProcesadas = new HashSet<DataGridViewColumn>();

            if (celdas == null || celdas.Count == 0)
            {
                resultado.AddRange(new decimal[3]);
                return resultado;
            }

            foreach (DataGridViewCell celda in celdas)
            {
                // Blank cells are ignored; once a cell fails to parse in the current culture, its
                // column is recorded and later cells of that column are skipped, while numbers
                // already taken from that column stay in the results.
                if (columnasProcesadas.Contains(celda.OwningColumn))
                    continue;

                if (celda.Value == null || string.IsNullOrWhiteSpace(celda.Value.ToString()))
                {
                    continue;
                }

                if (decimal.TryParse(celda.Value.ToString(), out decimal valor))
                {
                    total += valor;
                    cantidad++;
                    if (primero == true)
                    {
                        menorAmayor = valor;
                        primero = false;
                    }
                    else
                    {
                        menorAmayor -= valor;
                    }
                }
                else
                {
                    columnasProcesadas.Add(celda.OwningColumn);
                }
            }

            // Without any parsed number the rounding is skipped and all three results stay 0,
            // which also avoids dividing by a cantidad of 0.
            if(cantidad > 0)
            {
                total = Decimal.Round(total, redondeo);
                promedio = Decimal.Round(total / cantidad, redondeo);                
                menorAmayor = Decimal.Round(Math.Abs(menorAmayor), redondeo);
            }

            resultado.Add(total);
            resultado.Add(promedio);
            resultado.Add(menorAmayor);

            return resultado;
        }

        /// <summary>
        /// Builds a new grid, attached to no form, with clones of the source columns and copies
        /// each row's cell values by position, skipping the new-row placeholder. Only column
        /// definitions and values are copied; the new grid has no data source.
        /// </summary>
        public static DataGridView CopiarDataGridView(DataGridView origen)
        {
            DataGridView destino = new DataGridView();
            if (destino.ColumnCount == 0)
            {
                foreach (DataGridViewColumn dc in origen.Columns)
                {
                    destino.Columns.Add(dc.Clone() as DataGridViewColumn);
                }
            }
            for (int i = 0; i < origen.Rows.Count; i++)
            {
                if (origen.Rows[i].IsNewRow) continue;
                DataGridViewRow row = (DataGridViewRow)destino.Rows[i].Clone();
                int counter = 0;
                foreach (DataGridViewCell cell in origen.Rows[i].Cells)
                {
                    row.Cells[counter].Value = cell.Value;
                    counter++;
                }
                destino.Rows.Add(row);
            }
            return destino;
        }

        public static DataGridViewRow CopiarDataGridViewRow(DataGridViewRow origen)
        {
            // DataGridViewRow.Clone copies the row's cells and style but not their values, so the
            // loop copies each value by index; the clone belongs to no grid until it is added to
            // one.
            DataGridViewRow destino = (DataGridViewRow)origen.Clone();   

            for (int i = 0; i < origen.Cells.Count; i++)
            {
                destino.Cells[i].Value = origen.Cells[i].Value;
            }
            return destino;
        }

        /// <summary>
        /// Applies the same sort mode to every column; NotSortable turns off sorting by header
        /// click.
        /// </summary>
        public static void SetGridViewSortMode(DataGridView dgv, DataGridViewColumnSortMode sortMode)
        {
            foreach(DataGridViewColumn column in dgv.Columns)
                column.SortMode = sortMode;
        }

        /// <summary>
        /// Colours the rows whose nombreColumnaVigente cell holds false; rows with null there, such
        /// as the new-row placeholder, are left alone. Boolean.Parse accepts only "True" or "False"
        /// in any case, so other text throws FormatException. Rows are never switched back to
        /// another colour here.
        /// </summary>
        public static void BuscarYColorearNoVigentes(DataGridView data, String nombreColumnaVigente, Color color)
        {
            foreach (DataGridViewRow dr in data.Rows)
            {
                if (dr.Cells[nombreColumnaVigente].Value != null && !Boolean.Parse(dr.Cells[nombreColumnaVigente].Value.ToString()))
                    dr.DefaultCellStyle.BackColor = color;
            }
        }

        /// <summary>
        /// Builds a ZXing barcode bitmap of the given size in pixels; any TipoCodigoBarra not
        /// listed falls back to Code 128. PureBarcode draws the bars without the human-readable
        /// text under them.
        /// </summary>
        public static Bitmap GetCodigoBarra(TipoCodigoBarra tipoCodigo, string valorAcodificar, int ancho, int alto)
        {
            BarcodeWriter barcode = new BarcodeWriter();

            switch (tipoCodigo)
            {
                case TipoCodigoBarra.CODE128:
                    barcode.Format = BarcodeFormat.CODE_128;
                    break;
                case TipoCodigoBarra.EAN13:
                    barcode.Format = BarcodeFormat.EAN_13;
                    break;
                case TipoCodigoBarra.EAN8:
                    barcode.Format = BarcodeFormat.EAN_8;
                    break;
                case TipoCodigoBarra.UPCA:
                    barcode.Format = BarcodeFormat.UPC_A;
                    break;
                case TipoCodigoBarra.UPCE:
                    barcode.Format = BarcodeFormat.UPC_E;
                    break;
                default:
                    barcode.Format = BarcodeFormat.CODE_128;
                    break;
            }
            barcode.Options.Width = ancho;
            barcode.Options.Height = alto;
            barcode.Options.PureBarcode = true;

            return barcode.Write(valorAcodificar);
        }

        /// <summary>
        /// Fetches the indicators JSON from UrlIndicadores and returns data.dolar.value. The
        /// SecurityProtocol assignment is process-wide and also applies to other connections the
        /// process opens later. Any failure, including a status field other than "success", a
        /// non-2xx response, bad JSON or a missing key, is rethrown as one Exception whose message
        /// adds a prefix and whose inner exception is the original.
        /// </summary>
        public static async Task<decimal> DolarObservado()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    string url = UrlIndicadores;
                    HttpResponseMessage response = await client.GetAsync(url);
                    response.EnsureSuccessStatusCode();
                    string responseBody = await response.Content.ReadAsStringAsync();
                    JObject json = JObject.Parse(responseBody);
                    if (json["status"]?.ToString() == "success")
                    {
                        return (decimal)json["data"]["dolar"]["value"];
                    }
                    throw new Exception("La API de Boostr.cl retornó un estado de error.");
                }
                catch (Exception ex)
                {
                    throw new Exception("Error al obtener el dólar desde Boostr.cl. " + ex.Message, ex);
                }
            }
        }
        /// <summary>
        /// Same request and error handling as DolarObservado, reading data.euro.value instead; each
        /// call creates its own HttpClient and downloads the whole indicators document again.
        /// </summary>
        public static async Task<decimal> EuroObservado()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    string url = UrlIndicadores;
                    HttpResponseMessage response = await client.GetAsync(url);
                    response.EnsureSuccessStatusCode();
                    string responseBody = await response.Content.ReadAsStringAsync();
                    JObject json = JObject.Parse(responseBody);
                    if (json["status"]?.ToString() == "success")
                    {
                        return (decimal)json["data"]["euro"]["value"];
                    }
                    throw new Exception("La API de Boostr.cl retornó un estado de error.");
                }
                catch (Exception ex)
                {
                    throw new Exception("Error al obtener el euro desde Boostr.cl. " + ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// MeasureString results depend on the Graphics object's page unit and resolution, so
        /// measurements from different Graphics objects need not match.
        /// </summary>
        public static SizeF Texto_getArea(string texto, Font fuente, Graphics e)
        {
            return e.MeasureString(texto, fuente);
        }

        public static float Texto_getAncho(string texto, Font fuente, Graphics e)
        {
            return e.MeasureString(texto, fuente).Width;
        }

        /// <summary>
        /// Width a drop-down needs to show its longest item: the widest measured item text or the
        /// combo's own width, whichever is larger, plus the vertical scroll bar width. Example: a
        /// combo 120 wide, widest item 180 and a 17-pixel scroll bar give 197. A null combo gives
        /// 0.
        /// </summary>
        public static int AnchoDespliegueCombobox(ComboBox combo)
        {
            if (combo == null)
                return 0;

            int maxWidth = combo.Width;

            // CreateGraphics creates the control's handle if needed; the using block disposes the
            // Graphics.
            using (Graphics g = combo.CreateGraphics())
            {
                foreach (var item in combo.Items)
                {
                    string text = combo.GetItemText(item);
                    int itemWidth = (int)g.MeasureString(text, combo.Font).Width;

                    if (itemWidth > maxWidth)
                    {
                        maxWidth = itemWidth;
                    }
                }
            }

            // Se agrega el ancho de la barra de scroll vertical (opcional, pero buena práctica).
            return maxWidth + SystemInformation.VerticalScrollBarWidth;
        }
        /// <summary>
        /// Copies the column's binding or static Items into a temporary ComboBox so the overload
        /// above can measure them with the grid's font, or the default font for a column not yet in
        /// a grid. Static Items are only copied when there is no DataSource, because a bound
        /// ComboBox rejects Items.Add.
        /// </summary>
        public static int AnchoDespliegueCombobox(DataGridViewComboBoxColumn col)
        {
            // Creamos un ComboBox temporal
            using (var combo = new ComboBox())
            {

                combo.Font = col.DataGridView?.Font ?? Control.DefaultFont;


                // Configuramos el ComboBox temporal con los datos de la columna original
                combo.DisplayMember = col.DisplayMember;
                combo.ValueMember = col.ValueMember;
                combo.DataSource = col.DataSource;

                // Si no hay DataSource, intentamos poblar con Items (para casos de lista estática)
                if (col.DataSource == null && col.Items.Count > 0)
                {
                    foreach (var item in col.Items)
                        combo.Items.Add(item);
                }

                // Ahora usamos el método existente para calcular el ancho
                return AnchoDespliegueCombobox(combo);
            }
        }

        #region Calendario

        // Obtener primer día del mes
        public static DateTime getPrimerDiadelMes(DateTime dtDate)
        {
            // Subtracting Day-1 days gives day 1 of the same month with the time cleared; day 17
            // becomes day 1, and day 1 stays as it is.
            DateTime dtFrom = dtDate.Date;
            dtFrom = dtFrom.AddDays(-(dtFrom.Day - 1));
            return dtFrom;
        }

        // Obtener primer día del mes por número
        public static DateTime getPrimerDiadelMes(int iMonth)
        {
            // Uses the current year; a month outside 1–12 makes the DateTime constructor throw
            // ArgumentOutOfRangeException.
            DateTime dtFrom;
            DateTime dateFirst = DateTime.Now;
            dateFirst = new DateTime(dateFirst.Year, iMonth, 1);
            dtFrom = dateFirst.Date;
            dtFrom = dtFrom.AddDays(-(dtFrom.Day - 1));
            return dtFrom;
        }

        // Obtener último día del mes
        public static DateTime getUltimoDiadelMes(DateTime dtDate)
        {
            // Adding a month and subtracting the resulting day number lands on the last day of the
            // original month: day 15 moves to day 15 of the next month, and subtracting 15 steps
            // back to the original month's end. AddMonths clamps to shorter months, so day 31
            // becoming day 30 of a 30-day month still ends on day 31 after subtracting 30.
            DateTime dtTo = dtDate.Date;
            dtTo = dtTo.AddMonths(1);
            dtTo = dtTo.AddDays(-(dtTo.Day));
            return dtTo;
        }

        // Obtener último día del mes por número
        public static DateTime getUltimoDiadelMes(int iMonth)
        {
            // Same arithmetic as the DateTime overload, applied to day 1 of month iMonth in the
            // current year; an invalid month throws ArgumentOutOfRangeException.
            DateTime dtTo;
            DateTime dateFirst = DateTime.Now;
            dateFirst = new DateTime(dateFirst.Year, iMonth, 1);
            dtTo = dateFirst.Date;
            dtTo = dtTo.AddMonths(1);
            dtTo = dtTo.AddDays(-(dtTo.Day));
            return dtTo;
        }

        // Obtener el primer día de la semana actual y para una semana específica
        public static DateTime getPrimerDiaSemana(DateTime fecha)
        {
            // Goes through the ISO week number and ISO year rather than the calendar year, so an
            // early-January date that belongs to the last week of the previous year gets that
            // week's Monday.
            int numeroSemana = getNumeroSemanaIso8601(fecha);
            int anio = getAnioIso8601(fecha);
            return getPrimerDiaSemana(anio, numeroSemana);
        }

        public static DateTime getPrimerDiaSemana(int anio, int semana)
        {
            DateTime primerDiaAnio = new DateTime(anio, 1, 4); // Siempre está en la primera semana ISO8601
            DateTime primerLunesSemana = primerDiaAnio.AddDays((semana - 1) * 7);
            // Adding whole weeks keeps the weekday; diff maps Monday to 0 through Sunday to 6, so
            // subtracting it returns the Monday of that week. Example: if day 4 is a Thursday,
            // diff is (4+6)%7 = 3 and week 1 starts three days earlier.
            int diff = ((int)primerLunesSemana.DayOfWeek + 6) % 7;
            return primerLunesSemana.AddDays(-diff);
        }

        // Obtener el último día de la semana actual y para una semana específica
        public static DateTime getUltimoDiaSemana(DateTime fecha)
        {
            // Sunday of the same ISO week, with no time of day, since getPrimerDiaSemana works
            // from a date-only value.
            return getPrimerDiaSemana(fecha).AddDays(6);
        }

        public static DateTime getUltimoDiaSemana(int anio, int semana)
        {
            return getPrimerDiaSemana(anio, semana).AddDays(6);
        }

        // Obtener diferencia entre dos fechas
        public static TimeSpan diferenciaFechas(DateTime fechaDesde, DateTime fechaHasta)
        {
            // Positive when fechaHasta is later; the TimeSpan keeps differences in time of day as
            // well as whole days.
            return fechaHasta - fechaDesde;
        }

        // Obtener número de semana ISO 8601
        public static int getNumeroSemanaIso8601(DateTime time)
        {
            // GetWeekOfYear with FirstFourDayWeek numbers some late-December Mondays to Wednesdays
            // differently from ISO 8601; moving those days to the Thursday to Saturday of the same
            // week gives the number ISO assigns to the whole week.
            var day = CultureInfo.InvariantCulture.Calendar.GetDayOfWeek(time);
            // Le suma 3 días a la Fecha
            if (day >= DayOfWeek.Monday && day <= DayOfWeek.Wednesday)
            {
                time = time.AddDays(3);
            }
            return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(time, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

        }

        // Obtener el año basado en la semana ISO 8601
        public static int getAnioIso8601(DateTime time)
        {
            // ((int)day + 6) % 7 counts days since Monday, so Monday moves forward 3 and Sunday
            // back 3; the Thursday's year is the ISO year, which can differ from time.Year in the
            // first and last days of a calendar year.
            var day = CultureInfo.InvariantCulture.Calendar.GetDayOfWeek(time);
            // Lleva la Fecha al jueves de su semana, que decide el año
            time = time.AddDays(3 - ((int)day + 6) % 7);
            return time.Year;
        }

        #endregion
    }
}
