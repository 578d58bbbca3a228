/*
 * Deserializes RestSharp response bodies with Newtonsoft.Json, adding a converter so enum values
 * can be read from their string names.
 */
namespace NorvoNor.UiApi
{
    using RestSharp;
    using RestSharp.Deserializers;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public class CustomJsonDeSerializer : IDeserializer
    {
        public string DateFormat { get; set; }

        public T Deserialize<T>(IRestResponse response)
        {
            var converter = new StringEnumConverter();
            return JsonConvert.DeserializeObject<T>(response.Content, converter);
        }

        public string Namespace { get; set; }
        public string RootElement { get; set; }
    }
}
