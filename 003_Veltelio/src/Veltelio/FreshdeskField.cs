/*
 * Plain data holder for one field definition, with its choices kept as unparsed JSON in a
 * JContainer.
 */
using Xamarin.Essentials;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Veltelio
{
    public class FreshdeskField
    {

        public string Id { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public JContainer Choices { get; set; }
    }
}
