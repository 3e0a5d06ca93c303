// Replacement for the fastJSON package, which NuGet does not serve: only the members that
// WASearchBar calls, handing the work on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace fastJSON
{
    public class JSONParameters
    {
        /// <summary>Writes type names into the text.</summary>
        public bool UseExtensions { get; set; }

        /// <summary>Writes non-ASCII text as \u escapes.</summary>
        public bool UseEscapedUnicode { get; set; }
    }

    public static class JSON
    {
        public static T ToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>Indented JSON of the object.</summary>
        public static string ToNiceJSON(object obj, JSONParameters param)
        {
            return JsonConvert.SerializeObject(obj, new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                TypeNameHandling = param.UseExtensions ? TypeNameHandling.Objects : TypeNameHandling.None,
                StringEscapeHandling = param.UseEscapedUnicode ? StringEscapeHandling.EscapeNonAscii : StringEscapeHandling.Default
            });
        }
    }
}
