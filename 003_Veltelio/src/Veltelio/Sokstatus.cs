/*
 * Holds two string fields, ok and melding, without parsing or checks.
 */
namespace Veltelio
{
    public class Sokstatus
    {
        public string ok { get; set; }

        public string melding { get; set; }
    }
}
