/*
 * Data holder pairing a Sokstatus with a total count kept as text and an array of Adresser
 * records.
 */
namespace Veltelio
{
    public class Adresse
    {
        public Sokstatus sokStatus { get; set; }

        public string totaltAntallTreff { get; set; }

        public Adresser[] adresser { get; set; }
    }
}
