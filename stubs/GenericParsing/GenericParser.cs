// Stand-in for the GenericParsing package (GenericParsing.GenericParser), which no registry here serves.
// It holds only the members that Utilidades.ImportarCSVaDataTable calls, and reads delimited text for real.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GenericParsing
{
    public class GenericParser : IDisposable
    {
        private StreamReader lector;
        private List<string> titulos;
        private List<string> fila;
        private bool iniciado = false;

        public char ColumnDelimiter { get; set; } = ',';
        public char? TextQualifier { get; set; } = '"';
        public bool FirstRowHasHeader { get; set; }
        public int SkipStartingDataRows { get; set; }
        public int MaxBufferSize { get; set; }
        public int LargestColumnCount { get; private set; }

        public void SetDataSource(string ruta)
        {
            lector = new StreamReader(ruta);
        }

        public bool Read()
        {
            if (!iniciado)
            {
                iniciado = true;
                if (FirstRowHasHeader)
                    titulos = LeerFila();
                for (int i = 0; i < SkipStartingDataRows; i++)
                    LeerFila();
            }
            fila = LeerFila();
            return fila != null;
        }

        public string GetColumnName(int indice)
        {
            if (titulos == null || indice < 0 || indice >= titulos.Count)
                return null;
            return titulos[indice];
        }

        public string this[int indice]
        {
            get { return (fila != null && indice >= 0 && indice < fila.Count) ? fila[indice] : null; }
        }

        public void Dispose()
        {
            if (lector != null)
                lector.Dispose();
            lector = null;
        }

        // Lee la siguiente fila que no esté vacía; null al final del archivo.
        private List<string> LeerFila()
        {
            List<string> campos = new List<string>();
            StringBuilder campo = new StringBuilder();
            bool entreCalificadores = false;
            bool hayDatos = false;
            int c;
            while ((c = lector.Read()) != -1)
            {
                char caracter = (char)c;
                if (entreCalificadores)
                {
                    if (caracter != TextQualifier)
                        campo.Append(caracter);
                    else if (lector.Peek() == caracter)
                        campo.Append((char)lector.Read());
                    else
                        entreCalificadores = false;
                }
                else if (caracter == TextQualifier && campo.Length == 0)
                {
                    entreCalificadores = true;
                    hayDatos = true;
                }
                else if (caracter == ColumnDelimiter)
                {
                    campos.Add(campo.ToString());
                    campo.Clear();
                    hayDatos = true;
                }
                else if (caracter == '\r' || caracter == '\n')
                {
                    if (caracter == '\r' && lector.Peek() == '\n')
                        lector.Read();
                    if (hayDatos)
                        break;
                }
                else
                {
                    campo.Append(caracter);
                    hayDatos = true;
                }
            }
            if (!hayDatos)
                return null;
            campos.Add(campo.ToString());
            LargestColumnCount = Math.Max(LargestColumnCount, campos.Count);
            return campos;
        }
    }
}
