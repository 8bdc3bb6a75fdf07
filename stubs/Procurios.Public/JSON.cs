// Stand-in for the Procurios JSON parser (Procurios.Public.JSON, not served by NuGet): decoding and
// encoding hand on to Newtonsoft.Json; objects come back as Hashtable, arrays as ArrayList, numbers
// as double, as the Procurios parser gives them.
#region Using
using System;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
#endregion

namespace Procurios.Public
{
    public class JSON
    {
        /// <summary>The value of the JSON text (Hashtable, ArrayList, string, double, bool or null); null when it does not parse.</summary>
        public static object JsonDecode(string json)
        {
            try
            {
                return ToValue(JToken.Parse(json));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>The JSON text of a Hashtable/ArrayList/value tree.</summary>
        public static string JsonEncode(object json)
        {
            return JsonConvert.SerializeObject(json);
        }

        private static object ToValue(JToken Token)
        {
            switch (Token.Type)
            {
                case JTokenType.Object:
                    Hashtable objTable = new Hashtable();
                    foreach (JProperty objProperty in ((JObject)Token).Properties())
                    {
                        objTable[objProperty.Name] = ToValue(objProperty.Value);
                    }
                    return objTable;
                case JTokenType.Array:
                    ArrayList objList = new ArrayList();
                    foreach (JToken objItem in (JArray)Token)
                    {
                        objList.Add(ToValue(objItem));
                    }
                    return objList;
                case JTokenType.Integer:
                case JTokenType.Float:
                    return Token.Value<double>();
                case JTokenType.Boolean:
                    return Token.Value<bool>();
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return Token.ToString();
            }
        }
    }
}
