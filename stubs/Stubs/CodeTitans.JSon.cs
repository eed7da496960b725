// Stand-in for CodeTitans.JSon (not served by any registry here): the JSON reader that
// DataService and BoxDataExecute use, handing on to Newtonsoft.Json.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CodeTitans.JSon
{
    public interface IJSonObject
    {
        IEnumerable<string> Names { get; }
        IJSonObject this[string name] { get; }
        string StringValue { get; }
    }

    public class JSonReader
    {
        /// <summary>
        /// Reads any JSON value, object or array; null for empty text.
        /// </summary>
        public IJSonObject ReadAsJSonObject(string data)
        {
            return string.IsNullOrWhiteSpace(data) ? null : new JSonObject(JToken.Parse(data));
        }

        private class JSonObject : IJSonObject
        {
            private readonly JToken token;

            public JSonObject(JToken token)
            {
                this.token = token;
            }

            public IEnumerable<string> Names
            {
                get { return token is JObject ? ((JObject)token).Properties().Select(p => p.Name) : Enumerable.Empty<string>(); }
            }

            public IJSonObject this[string name]
            {
                get { return new JSonObject(token[name]); }
            }

            public string StringValue
            {
                get
                {
                    JValue value = token as JValue;
                    return value != null ? System.Convert.ToString(value.Value, CultureInfo.InvariantCulture) : token.ToString(Formatting.None);
                }
            }
        }
    }
}
