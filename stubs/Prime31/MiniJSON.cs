// Stand-in for Prime31 MiniJSON and MiniJsonExtensions: JSON text to and from Hashtable/ArrayList (numbers as double), via Newtonsoft.Json.
using System;
using System.Collections;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class MiniJSON
{
	public static object jsonDecode(string json)
	{
		if (json == null)
		{
			return null;
		}
		try
		{
			using (var reader = new JsonTextReader(new StringReader(json)))
			{
				reader.DateParseHandling = DateParseHandling.None;
				reader.FloatParseHandling = FloatParseHandling.Double;
				var token = JToken.ReadFrom(reader);
				if (reader.Read())
				{
					return null;
				}
				return ToPlain(token);
			}
		}
		catch (JsonException)
		{
			return null;
		}
	}

	public static string jsonEncode(object json, bool prettyPrint = false, int indentLevel = 0)
	{
		var text = new StringWriter();
		using (var writer = new JsonTextWriter(text))
		{
			writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
			Write(writer, json);
		}
		return text.ToString();
	}

	static object ToPlain(JToken token)
	{
		switch (token.Type)
		{
			case JTokenType.Object:
				var table = new Hashtable();
				foreach (var property in (JObject)token)
				{
					table[property.Key] = ToPlain(property.Value);
				}
				return table;
			case JTokenType.Array:
				var list = new ArrayList();
				foreach (var item in (JArray)token)
				{
					list.Add(ToPlain(item));
				}
				return list;
			case JTokenType.Integer:
			case JTokenType.Float:
				return Convert.ToDouble(((JValue)token).Value, System.Globalization.CultureInfo.InvariantCulture);
			case JTokenType.Boolean:
				return (bool)token;
			case JTokenType.Null:
			case JTokenType.Undefined:
				return null;
			default:
				return token.ToString();
		}
	}

	static void Write(JsonTextWriter writer, object value)
	{
		if (value == null)
		{
			writer.WriteNull();
		}
		else if (value is IDictionary)
		{
			writer.WriteStartObject();
			foreach (DictionaryEntry entry in (IDictionary)value)
			{
				writer.WritePropertyName(entry.Key.ToString());
				Write(writer, entry.Value);
			}
			writer.WriteEndObject();
		}
		else if (value is Enum)
		{
			writer.WriteValue(Convert.ToInt64(value));
		}
		else if (value is IConvertible)
		{
			writer.WriteValue(value);
		}
		else if (value is IEnumerable)
		{
			writer.WriteStartArray();
			foreach (var item in (IEnumerable)value)
			{
				Write(writer, item);
			}
			writer.WriteEndArray();
		}
		else
		{
			writer.WriteValue(value.ToString());
		}
	}
}

public static class MiniJsonExtensions
{
	public static string toJson(this object obj)
	{
		return MiniJSON.jsonEncode(obj);
	}

	public static Hashtable hashtableFromJson(this string json)
	{
		return MiniJSON.jsonDecode(json) as Hashtable;
	}

	public static ArrayList arrayListFromJson(this string json)
	{
		return MiniJSON.jsonDecode(json) as ArrayList;
	}
}
