// Stand-in for Serenity's serializer: reads the server's error bodies, such as {"code":"FrameNotFound"}.
using System.Text.Json;
using System.Text.Json.Serialization;
using Dranetia.Serenity.Interfaces.Transport;
using Dranetia.Serenity.Resources;

namespace Dranetia.Serenity.InMemory
{
    public class SerenitySerializer : ISerenitySerializer
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() }
        };

        public SerError DeserializeError(string json) => JsonSerializer.Deserialize<SerError>(json, Options);
    }
}
