/*
 * Pairs a type string with a value string as one entry.
 */
namespace VectorPrint2024.Clases
{
    public class Dato
    {
        public string type { get; set; }
        public string value { get; set; }
    }
}
