/*
 * Holds epsg, lat and lon as strings, without any parsing or checks.
 */
namespace Veltelio
{
    public class Representasjonspunkt
    {
        public string epsg { get; set; }

        public string lat { get; set; }

        public string lon { get; set; }
    }
}
