using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Veltelio
{
    /// <summary>
    /// Reads a controller action from its JSON object: one with a ValueId is a SetControllerAction
    /// (RealActionMemory defaults to the id), any other a ControllerAction. A missing or null
    /// action stays null.
    /// </summary>
    public class ControllerActionJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(ControllerAction).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var json = JObject.Load(reader);
            var id = json.Value<long>("Id");
            var name = json.Value<string>("Name");
            var friendlyName = json.Value<string>("FriendlyName");
            var valueId = json.Value<long?>("ValueId");
            var action = valueId.HasValue
                ? new SetControllerAction(id, json.Value<long?>("RealActionMemory") ?? id, name, friendlyName, valueId.Value)
                : new ControllerAction(id, name, friendlyName);
            action.Properties = json.Value<string>("Properties");
            action.Image = json.Value<string>("Image");
            return action;
        }

        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
