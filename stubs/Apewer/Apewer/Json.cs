// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Apewer
{

    /// <summary>A JSON value (object, array or plain value) over Newtonsoft.Json's JToken. As dynamic, a member set sets the property.</summary>
    public class Json : DynamicObject
    {

        JToken _token;
        JProperty _property;

        /// <summary>Serialises every member, also those the defaults leave out (kept for the callers that set it).</summary>
        public static bool ForceAll { get; set; }

        /// <summary>A new empty object.</summary>
        public Json() { _token = new JObject(); }

        internal Json(JToken token, JProperty property = null)
        {
            _token = token ?? JValue.CreateNull();
            _property = property;
        }

        internal JToken Token { get { return _token; } }

        #region static

        public static Json NewObject() => new Json(new JObject());

        public static Json NewArray() => new Json(new JArray());

        /// <summary>Json of a value: JSON text is parsed (a Json that is not available when it holds none), anything else is serialised; null gives null. With lower, property names are lowercased.</summary>
        public static Json From(object value, bool lower = false, int depth = -1, bool force = false)
        {
            if (value == null) return null;
            if (value is Json json) return json;
            if (value is JToken jt) return new Json(jt.DeepClone());
            JToken token;
            if (value is string text)
            {
                // Text that holds no JSON gives a Json that is not available (it tests false).
                token = Parse(text) ?? JValue.CreateNull();
            }
            else
            {
                token = ToToken(value, depth);
                if (token == null) return null;
            }
            if (lower) ChangeNames(token, n => n.ToLowerInvariant());
            return new Json(token);
        }

        /// <summary>Json of a value; the style only matters when the result is written out.</summary>
        public static Json From(object value, TextStyle style) => From(value, false, -1, false);

        public static T DeserializeObject<T>(string text)
        {
            if (string.IsNullOrEmpty(text)) return default(T);
            return JsonConvert.DeserializeObject<T>(text, Settings);
        }

        public static T DeserializeObject<T>(Json json)
        {
            if (json == null) return default(T);
            return json._token.ToObject<T>(JsonSerializer.Create(Settings));
        }

        public static T[] DeserializeArray<T>(object value, bool lower = false)
        {
            var json = value as Json ?? From(value, lower);
            if (json == null || !json.IsArray) return new T[0];
            return json.Array<T>();
        }

        public static string SerializeObject(object value, object settings = null, bool indented = false, object converters = null)
        {
            var json = From(value);
            return json == null ? "null" : json.ToString(indented);
        }

        /// <summary>An instance of the type filled from the Json.</summary>
        public static object Object(Type type, Json json, bool ignoreCase = true, string ignoreCharacters = null, bool force = false)
        {
            if (type == null || json == null) return null;
            return Convert(json._token, type, ignoreCase, ignoreCharacters);
        }

        #endregion

        #region instance

        public static implicit operator bool(Json json) => !ReferenceEquals(json, null) && json.HasValue;

        /// <summary>The text (see Text); null for null. Callers write "(string)json" and "Json.From(x) ?? \"{}\"" for text.</summary>
        public static implicit operator string(Json json) => ReferenceEquals(json, null) ? null : json.Text;

        /// <summary>True for an object or array, and for a value that is not null (callers call it as the extension Available(), which also takes null).</summary>
        internal bool HasValue => _token != null && _token.Type != JTokenType.Null && _token.Type != JTokenType.Undefined;

        public bool IsObject => _token is JObject;

        public bool IsArray => _token is JArray;

        /// <summary>The property name, for an item of GetProperties.</summary>
        public string Name => _property?.Name;

        /// <summary>The plain value (string, long, double, bool, DateTime, null), or the Json of an object or array.</summary>
        public object Value
        {
            get
            {
                if (_token is JValue v) return v.Value;
                if (_token is JContainer) return new Json(_token);
                return ToString();
            }
        }

        /// <summary>The text of a plain value, or the Json text of an object or array.</summary>
        public string Text
        {
            get
            {
                if (_token is JValue v)
                {
                    if (v.Value == null) return null;
                    if (v.Value is DateTime dt) return dt.ToString("yyyy-MM-dd HH:mm:ss");
                    if (v.Value is bool b) return b ? "true" : "false";
                    if (v.Value is IFormattable f) return f.ToString(null, System.Globalization.CultureInfo.InvariantCulture);
                    return v.Value.ToString();
                }
                return ToString();
            }
        }

        /// <summary>The text of the property; setting stores the value.</summary>
        public string this[string name]
        {
            get { return GetProperty(name)?.Text; }
            set { SetProperty(name, value); }
        }

        /// <summary>Sets the property of an object to the value (serialised); null clears it to null.</summary>
        public bool SetProperty(string name, object value = null)
        {
            if (name == null) return false;
            if (!(_token is JObject obj))
            {
                if (_token is JValue && !HasValue) { obj = new JObject(); Replace(obj); }
                else return false;
            }
            obj[name] = ToToken(value, -1) ?? JValue.CreateNull();
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value) => SetProperty(binder.Name, value);

        /// <summary>Appends the value to an array.</summary>
        public bool AddItem(object value)
        {
            if (!(_token is JArray array))
            {
                if (_token is JValue && !HasValue) { array = new JArray(); Replace(array); }
                else return false;
            }
            array.Add(ToToken(value, -1) ?? JValue.CreateNull());
            return true;
        }

        /// <summary>The Json of a property of an object (null when it has none of that name). Changes to it show in this one.</summary>
        public Json GetProperty(string name)
        {
            if (name == null || !(_token is JObject obj)) return null;
            var p = obj.Property(name, StringComparison.Ordinal) ?? obj.Property(name, StringComparison.OrdinalIgnoreCase);
            return p == null ? null : new Json(p.Value, p);
        }

        /// <summary>The text of the first property of the name, here or at any depth below; null when there is none.</summary>
        public string FindText(string name)
        {
            if (name == null) return null;
            var found = _token.SelectTokens("$.." + "['" + name.Replace("'", "\\'") + "']").FirstOrDefault();
            return found == null ? null : new Json(found).Text;
        }

        /// <summary>The items of an array, or the values of an object.</summary>
        public Json[] GetItems()
        {
            if (_token is JArray array) return array.Select(x => new Json(x)).ToArray();
            if (_token is JObject obj) return obj.Properties().Select(p => new Json(p.Value, p)).ToArray();
            return new Json[0];
        }

        /// <summary>The properties of an object, each with Name and Value.</summary>
        public Json[] GetProperties()
        {
            if (_token is JObject obj) return obj.Properties().ToArray().Select(p => new Json(p.Value, p)).ToArray();
            return new Json[0];
        }

        /// <summary>Removes this property from its object.</summary>
        public bool Remove()
        {
            if (_property == null || _property.Parent == null) return false;
            _property.Remove();
            return true;
        }

        /// <summary>Takes the content of another value.</summary>
        public Json Reset(object value)
        {
            var token = value is Json json ? json._token.DeepClone() : (value is string s ? Parse(s) : ToToken(value, -1));
            Replace(token ?? JValue.CreateNull());
            return this;
        }

        /// <summary>Turns property names to camel case (first letter lower), in this Json and all below it.</summary>
        public Json Camel()
        {
            ChangeNames(_token, TextUtility.Camel);
            return this;
        }

        public T Object<T>(bool ignoreCase = true, string ignoreCharacters = null, bool force = false)
        {
            var result = Convert(_token, typeof(T), ignoreCase, ignoreCharacters);
            return result == null ? default(T) : (T)result;
        }

        public T[] Array<T>(bool ignoreCase = true, string ignoreCharacters = null, bool force = false)
        {
            if (!(_token is JArray array)) return new T[0];
            return array.Select(x => { var o = Convert(x, typeof(T), ignoreCase, ignoreCharacters); return o == null ? default(T) : (T)o; }).ToArray();
        }

        /// <summary>A table of an array of objects: one column per property name, one row per item.</summary>
        public DataTable DataTable()
        {
            var table = new DataTable();
            var items = _token is JArray array ? array.ToArray() : (_token is JObject ? new JToken[] { _token } : new JToken[0]);
            foreach (var item in items.OfType<JObject>())
                foreach (var p in item.Properties())
                    if (!table.Columns.Contains(p.Name)) table.Columns.Add(p.Name, typeof(object));
            foreach (var item in items.OfType<JObject>())
            {
                var row = table.NewRow();
                foreach (var p in item.Properties()) row[p.Name] = p.Value is JValue v && v.Value != null ? v.Value : (p.Value is JValue ? (object)DBNull.Value : p.Value.ToString(Formatting.None));
                table.Rows.Add(row);
            }
            return table;
        }

        public override string ToString() => ToString(false);

        public string ToString(bool indented) => _token.ToString(indented ? Formatting.Indented : Formatting.None, Converters);

        #endregion

        #region private

        static readonly JsonConverter[] Converters = new JsonConverter[] { new Newtonsoft.Json.Converters.IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss.FFFFFFF" } };

        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters = new List<JsonConverter> { new ApewerConverter(), new ToJsonConverter() },
        };

        static JsonSerializer Serializer => JsonSerializer.Create(Settings);

        /// <summary>The serializer of Object&lt;T&gt;: a text member takes a JSON object or array as its JSON text.</summary>
        static JsonSerializer ObjectSerializer
        {
            get
            {
                var serializer = JsonSerializer.Create(Settings);
                serializer.Converters.Add(new TextConverter());
                return serializer;
            }
        }

        void Replace(JToken token)
        {
            if (_property != null) _property.Value = token;
            else if (_token != null && _token.Parent != null) _token.Replace(token);
            _token = token;
        }

        static JToken Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            try
            {
                using (var reader = new JsonTextReader(new System.IO.StringReader(text)) { DateParseHandling = DateParseHandling.None })
                {
                    var token = JToken.ReadFrom(reader);
                    while (reader.Read()) if (reader.TokenType != JsonToken.Comment) return null;
                    return token;
                }
            }
            catch { return null; }
        }

        internal static JToken ToToken(object value, int depth)
        {
            if (value == null) return JValue.CreateNull();
            if (value is Json json) return json._token.DeepClone();
            if (value is JToken jt) return jt.DeepClone();
            if (value is IToJson tj) return tj.ToJson()?._token.DeepClone() ?? JValue.CreateNull();
            if (value is Exception ex) return ExceptionToken(ex);
            if (value is DBNull) return JValue.CreateNull();
            if (value is DateTime dt) return new JValue(dt.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF").TrimEnd('.'));
            if (value is DataTable table) return JArray.FromObject(table, Serializer);
            try { return JToken.FromObject(value, Serializer); }
            catch { return new JValue(value.ToString()); }
        }

        static JToken ExceptionToken(Exception ex)
        {
            var obj = new JObject();
            obj["type"] = ex.GetType().FullName;
            obj["message"] = ex.Message;
            obj["stack"] = ex.StackTrace;
            if (ex.InnerException != null) obj["inner"] = ExceptionToken(ex.InnerException);
            return obj;
        }

        static void ChangeNames(JToken token, Func<string, string> change)
        {
            if (token is JObject obj)
            {
                foreach (var p in obj.Properties().ToArray())
                {
                    ChangeNames(p.Value, change);
                    var name = change(p.Name);
                    if (name != p.Name && obj.Property(name, StringComparison.Ordinal) == null) p.Replace(new JProperty(name, p.Value));
                }
            }
            else if (token is JArray array)
            {
                foreach (var item in array) ChangeNames(item, change);
            }
        }

        static string Normalize(string name, bool ignoreCase, string ignoreCharacters)
        {
            if (name == null) return null;
            if (!string.IsNullOrEmpty(ignoreCharacters)) name = new string(name.Where(c => ignoreCharacters.IndexOf(c) < 0).ToArray());
            return ignoreCase ? name.ToLowerInvariant() : name;
        }

        /// <summary>Converts the token to the type; with ignoreCharacters, property names match once those characters are left out.</summary>
        static object Convert(JToken token, Type type, bool ignoreCase, string ignoreCharacters)
        {
            if (token == null) return null;
            if (type == typeof(Json)) return new Json(token);
            if (type == typeof(object)) return token is JValue v0 ? v0.Value : new Json(token);
            if (token.Type == JTokenType.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (token is JValue value && value.Value is string s && s.Length == 0 && type.IsValueType && type != typeof(string)) return Activator.CreateInstance(type);
            if (token is JObject obj && !string.IsNullOrEmpty(ignoreCharacters) && !typeof(IDictionary).IsAssignableFrom(type))
            {
                var map = new Dictionary<string, string>();
                foreach (var m in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Select(p => p.Name)
                    .Concat(type.GetFields(BindingFlags.Public | BindingFlags.Instance).Select(f => f.Name)))
                {
                    var key = Normalize(m, true, ignoreCharacters);
                    if (!map.ContainsKey(key)) map[key] = m;
                }
                var renamed = new JObject();
                foreach (var p in obj.Properties())
                {
                    var name = map.TryGetValue(Normalize(p.Name, true, ignoreCharacters), out var member) ? member : p.Name;
                    renamed[name] = p.Value;
                }
                token = renamed;
            }
            try { return token.ToObject(type, ObjectSerializer); }
            catch
            {
                if (token is JValue jv) { try { return System.Convert.ChangeType(jv.Value, Nullable.GetUnderlyingType(type) ?? type); } catch { } }
                throw;
            }
        }

        /// <summary>A value that makes its own Json (IToJson) gives it also inside other values, as Json.From gives it alone.</summary>
        public class ToJsonConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(IToJson).IsAssignableFrom(objectType);

            public override bool CanRead => false;

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) => throw new NotSupportedException();

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => ToToken(value, -1).WriteTo(writer);
        }

        /// <summary>Writes Json, Class&lt;T&gt; and the Apewer sets as their content.</summary>
        class ApewerConverter : JsonConverter
        {

            public override bool CanConvert(Type objectType)
            {
                if (objectType == typeof(Json) || objectType == typeof(TextSet) || objectType == typeof(ObjectSet)) return true;
                if (!objectType.IsGenericType) return false;
                var d = objectType.GetGenericTypeDefinition();
                return d == typeof(Class<>) || d == typeof(ObjectSet<>);
            }

            public override bool CanRead => true;

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var token = JToken.ReadFrom(reader);
                if (objectType == typeof(Json)) return new Json(token);
                if (objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(Class<>))
                {
                    if (token.Type == JTokenType.Null) return null;
                    var inner = objectType.GetGenericArguments()[0];
                    return Activator.CreateInstance(objectType, token.ToObject(inner, serializer));
                }
                var set = Activator.CreateInstance(objectType);
                var indexer = objectType.GetProperty("Item");
                var itemType = indexer.PropertyType;
                if (token is JObject obj) foreach (var p in obj.Properties()) indexer.SetValue(set, p.Value.ToObject(itemType, serializer), new object[] { p.Name });
                return set;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (value is Json json) { json._token.WriteTo(writer); return; }
                var type = value.GetType();
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Class<>))
                {
                    serializer.Serialize(writer, type.GetProperty("Value").GetValue(value));
                    return;
                }
                serializer.Serialize(writer, type.GetMethod("Origin", 0, Type.EmptyTypes).Invoke(value, null));
            }

        }

        /// <summary>Reads a JSON object or array into a text member as its JSON text (OneMesGroup's Velvetor.ErpClient reads the ERP's Data so).</summary>
        class TextConverter : JsonConverter
        {

            public override bool CanConvert(Type objectType) => objectType == typeof(string);

            public override bool CanWrite => false;

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var token = JToken.ReadFrom(reader);
                return token is JContainer ? token.ToString(Formatting.None) : (string)token;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();

        }

        #endregion

    }

}
