/*
 * Plain data holder whose properties are all strings except representasjonspunkt, which nests a
 * Representasjonspunkt; nothing here parses or checks the values, so numeric-looking fields such
 * as postnummer, nummer and kommunenummer stay as text exactly as supplied.
 */
namespace Veltelio
{
    public class Adresser
    {
        public string objtype { get; set; }

        public string adressekode { get; set; }

        public string adressenavn { get; set; }

        public string kortadressenavn { get; set; }

        public string nummer { get; set; }

        public string bokstav { get; set; }

        public string postnummer { get; set; }

        public string poststed { get; set; }

        public string kommunenummer { get; set; }

        public string kommunenavn { get; set; }

        public string gardsnummer { get; set; }

        public string bruksnummer { get; set; }

        public string festenummer { get; set; }

        public Representasjonspunkt representasjonspunkt { get; set; }
    }
}
