/*
 * Holds one print request: paper, document type, target printer name and a list of Dato entries.
 */
using System.Collections.Generic;

namespace VectorPrint2024.Clases
{
    public class DataPrint
    {
        public string papel { get; set; }
        public string tipoDocumento { get; set; }
        public string nombreImpresora { get; set; }
        public List<Dato> dato { get; set; }
    }
}
