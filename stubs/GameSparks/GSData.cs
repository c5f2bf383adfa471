// Stand-in for the GameSparks SDK (the game's server is not rebuilt): GSData, the JSON object that
// requests and responses carry, and GSRequestData, the one the code fills. Values are kept in the
// plain form that JSON gives: string, long, double, bool, null, Dictionary<string, object> and
// List<object>; the typed getters convert and answer null when the value is missing or unfit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameSparks.Core
{
    /// <summary>
    /// Values set through Put or the public constructor pass through Plain, so numbers and
    /// collections go into the dictionary as long, double, Dictionary&lt;string, object&gt; or
    /// List&lt;object&gt;. Parse and Copy go through Newtonsoft's JToken with date parsing off. A
    /// date set with AddDate stays a DateTime until the data is copied, for example on its way
    /// through GameSparksServer.Send. After that it comes back as an ISO string, which GetDate
    /// still reads with RoundtripKind.
    /// </summary>
    public class GSData
    {
        protected readonly Dictionary<string, object> data;

        public GSData()
        {
            data = new Dictionary<string, object>();
        }

        /// <summary>Copies the given values into plain JSON form (nested GSData, lists and dictionaries included).</summary>
        public GSData(IDictionary<string, object> values)
        {
            data = (values == null) ? new Dictionary<string, object>() : (Dictionary<string, object>)Plain(values);
        }

        // Shares the dictionary: a nested object read through GetGSData stays part of its parent.
        GSData(Dictionary<string, object> shared, bool share)
        {
            data = shared;
        }

        public IDictionary<string, object> BaseData
        {
            get { return data; }
        }

        public string JSON
        {
            get { return JsonConvert.SerializeObject(data); }
        }

        public override string ToString()
        {
            return JSON;
        }

        object Value(string name)
        {
            object value;
            return (name != null && data.TryGetValue(name, out value)) ? value : null;
        }

        public string GetString(string name)
        {
            return AsString(Value(name));
        }

        public int? GetInt(string name)
        {
            long? value = AsLong(Value(name));
            return value.HasValue ? (int?)(int)value.Value : null;
        }

        public long? GetLong(string name)
        {
            return AsLong(Value(name));
        }

        public double? GetNumber(string name)
        {
            return AsDouble(Value(name));
        }

        public float? GetFloat(string name)
        {
            double? value = AsDouble(Value(name));
            return value.HasValue ? (float?)(float)value.Value : null;
        }

        public bool? GetBoolean(string name)
        {
            object value = Value(name);
            if (value is bool b) return b;
            if (value is string s) return bool.TryParse(s, out b) ? b : (bool?)null;
            double? number = AsDouble(value);
            return number.HasValue ? number.Value != 0 : (bool?)null;
        }

        /// <summary>Reads a DateTime, an ISO date string, {"$date": milliseconds} or milliseconds since 1970 (UTC).</summary>
        public DateTime? GetDate(string name)
        {
            object value = Value(name);
            if (value is DateTime date) return date;
            if (value is string s)
            {
                return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date) ? date : (DateTime?)null;
            }
            if (value is Dictionary<string, object> map && map.ContainsKey("$date")) value = map["$date"];
            long? ms = AsLong(value);
            return ms.HasValue ? DateTimeOffset.FromUnixTimeMilliseconds(ms.Value).UtcDateTime : (DateTime?)null;
        }

        public GSData GetGSData(string name)
        {
            return Value(name) is Dictionary<string, object> map ? new GSData(map, true) : null;
        }

        public List<GSData> GetGSDataList(string name)
        {
            if (!(Value(name) is List<object> list)) return null;
            var result = new List<GSData>();
            foreach (object item in list)
            {
                result.Add(item is Dictionary<string, object> map ? new GSData(map, true) : null);
            }
            return result;
        }

        /// <summary>Strings as they are; numbers as text; objects and lists as their JSON.</summary>
        public List<string> GetStringList(string name)
        {
            if (!(Value(name) is List<object> list)) return null;
            return list.ConvertAll(AsString);
        }

        public List<int> GetIntList(string name)
        {
            if (!(Value(name) is List<object> list)) return null;
            return list.ConvertAll(item => (int)(AsLong(item) ?? 0));
        }

        public List<float> GetFloatList(string name)
        {
            if (!(Value(name) is List<object> list)) return null;
            return list.ConvertAll(item => (float)(AsDouble(item) ?? 0));
        }

        static string AsString(object value)
        {
            if (value == null || value is string) return (string)value;
            if (value is IDictionary || value is IList) return JsonConvert.SerializeObject(value);
            if (value is bool b) return b ? "true" : "false";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        static long? AsLong(object value)
        {
            if (value is long l) return l;
            if (value is string s)
            {
                if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return l;
                double? parsed = AsDouble(s);
                return parsed.HasValue ? (long?)(long)parsed.Value : null;
            }
            double? number = AsDouble(value);
            return number.HasValue ? (long?)(long)number.Value : null;
        }

        static double? AsDouble(object value)
        {
            switch (value)
            {
                case null:
                case bool _:
                case char _:
                case DateTime _:
                    return null;
                case string s:
                    return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : (double?)null;
                case IConvertible c:
                    return c.ToDouble(CultureInfo.InvariantCulture);
                default:
                    return null;
            }
        }

        /// <summary>Parses JSON text into a GSData (numbers become long or double, dates stay strings).</summary>
        internal static GSData Parse(string json)
        {
            using (var reader = new JsonTextReader(new System.IO.StringReader(json)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                object value = FromToken(JToken.Load(reader));
                if (!(value is Dictionary<string, object> map)) throw new ArgumentException("GSData JSON must be an object: " + json);
                return new GSData(map, true);
            }
        }

        /// <summary>A deep copy through the JSON text, as data crossing the wire.</summary>
        internal GSData Copy()
        {
            return Parse(JSON);
        }

        /// <summary>Brings any value into the plain JSON form (GSData, dictionaries, lists, anonymous objects...).</summary>
        internal static object Plain(object value)
        {
            switch (value)
            {
                case null:
                case string _:
                case long _:
                case double _:
                case bool _:
                case DateTime _:
                    return value;
                case int i:
                    return (long)i;
                case short sh:
                    return (long)sh;
                case float f:
                    return (double)f;
                case GSData gs:
                    return Plain(gs.data);
                case JToken token:
                    return FromToken(token);
                case IDictionary<string, object> map:
                    var copy = new Dictionary<string, object>();
                    foreach (var pair in map) copy[pair.Key] = Plain(pair.Value);
                    return copy;
                case IDictionary other:
                    var entries = new Dictionary<string, object>();
                    foreach (DictionaryEntry entry in other) entries[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = Plain(entry.Value);
                    return entries;
                case IEnumerable list:
                    var items = new List<object>();
                    foreach (object item in list) items.Add(Plain(item));
                    return items;
                default:
                    return FromToken(JToken.FromObject(value));
            }
        }

        static object FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var map = new Dictionary<string, object>();
                    foreach (JProperty property in ((JObject)token).Properties()) map[property.Name] = FromToken(property.Value);
                    return map;
                case JTokenType.Array:
                    var list = new List<object>();
                    foreach (JToken item in (JArray)token) list.Add(FromToken(item));
                    return list;
                case JTokenType.Integer:
                    object integer = ((JValue)token).Value;
                    return integer is long ? integer : (object)Convert.ToDouble(integer, CultureInfo.InvariantCulture);
                case JTokenType.Float:
                    return Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture);
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }

        /// <summary>Sets one value, already in plain form or brought into it.</summary>
        internal void Put(string name, object value)
        {
            data[name] = Plain(value);
        }
    }

    /// <summary>The GSData that the code builds itself.</summary>
    public class GSRequestData : GSData
    {
        public GSRequestData AddString(string name, string value)
        {
            Put(name, value);
            return this;
        }

        public GSRequestData AddBoolean(string name, bool value)
        {
            Put(name, value);
            return this;
        }

        public GSRequestData AddNumber(string name, long value)
        {
            Put(name, value);
            return this;
        }

        public GSRequestData AddNumber(string name, double value)
        {
            Put(name, value);
            return this;
        }

        public GSRequestData AddDate(string name, DateTime value)
        {
            Put(name, value);
            return this;
        }

        public GSRequestData AddStringList(string name, List<string> values)
        {
            Put(name, values);
            return this;
        }

        public GSRequestData AddNumberList(string name, List<int> values)
        {
            Put(name, values);
            return this;
        }

        public GSRequestData AddNumberList(string name, List<float> values)
        {
            Put(name, values);
            return this;
        }

        public GSRequestData AddObject(string name, GSData value)
        {
            Put(name, value);
            return this;
        }

        public GSRequestData AddObjectList(string name, List<GSData> values)
        {
            Put(name, values);
            return this;
        }
    }
}
