// Stand-in for the maker's JSON serializer: [JsonSerializable] members to and from Hashtable/ArrayList trees.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class JsonSerializableAttribute : Attribute
{
	public readonly string Key;
	internal readonly JsonOption Option;
	public readonly Type ElementType;

	public JsonSerializableAttribute(string key)
	{
		Key = key;
	}

	internal JsonSerializableAttribute(string key, JsonOption option, Type elementType = null)
	{
		Key = key;
		Option = option;
		ElementType = elementType;
	}
}

public static class JsonSerializer
{
	private class Member
	{
		public string Key;
		public PropertyInfo Property;
		public FieldInfo Field;

		public Type Type
		{
			get { return Property != null ? Property.PropertyType : Field.FieldType; }
		}

		public bool CanWrite
		{
			get { return Field != null || Property.GetSetMethod(true) != null; }
		}

		public object Get(object obj)
		{
			return Property != null ? Property.GetValue(obj, null) : Field.GetValue(obj);
		}

		public void Set(object obj, object value)
		{
			if (Property != null)
			{
				Property.SetValue(obj, value, null);
			}
			else
			{
				Field.SetValue(obj, value);
			}
		}
	}

	private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
	private static readonly Dictionary<Type, List<Member>> members = new Dictionary<Type, List<Member>>();

	private static List<Member> MembersOf(Type type)
	{
		List<Member> list;
		if (members.TryGetValue(type, out list))
		{
			return list;
		}
		list = new List<Member>();
		HashSet<string> keys = new HashSet<string>();
		for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
		{
			foreach (PropertyInfo p in t.GetProperties(Declared))
			{
				AddMember(list, keys, p, p, null);
			}
			foreach (FieldInfo f in t.GetFields(Declared))
			{
				AddMember(list, keys, f, null, f);
			}
		}
		members[type] = list;
		return list;
	}

	private static void AddMember(List<Member> list, HashSet<string> keys, MemberInfo info, PropertyInfo p, FieldInfo f)
	{
		JsonSerializableAttribute a = (JsonSerializableAttribute)Attribute.GetCustomAttribute(info, typeof(JsonSerializableAttribute), true);
		if (a != null && keys.Add(a.Key))
		{
			list.Add(new Member { Key = a.Key, Property = p, Field = f });
		}
	}

	public static Hashtable ObjectToHashtable(object obj)
	{
		if (obj == null)
		{
			return null;
		}
		Hashtable table = new Hashtable();
		foreach (Member m in MembersOf(obj.GetType()))
		{
			table[m.Key] = ToJson(m.Get(obj));
		}
		return table;
	}

	public static T HashtableToObject<T>(Hashtable table)
	{
		return (T)HashtableToObject(typeof(T), table);
	}

	public static object HashtableToObject(Type type, IDictionary table)
	{
		if (table == null)
		{
			return null;
		}
		object obj = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
			? Activator.CreateInstance(type, true)
			: RuntimeHelpers.GetUninitializedObject(type);
		foreach (Member m in MembersOf(type))
		{
			if (m.CanWrite && table.Contains(m.Key))
			{
				object value = FromJson(table[m.Key], m.Type);
				if (value != null || !m.Type.IsValueType)
				{
					m.Set(obj, value);
				}
			}
		}
		return obj;
	}

	public static ArrayList GenericListToArrayList<T>(this List<T> list)
	{
		return (ArrayList)ToJson(list);
	}

	public static List<T> ArrayListToGenericList<T>(this ArrayList list)
	{
		return (List<T>)FromJson(list, typeof(List<T>));
	}

	public static object Decode(Type type, string json)
	{
		return FromJson(MiniJSON.jsonDecode(json), type);
	}

	public static bool GetPropertyToTableEntry(object obj, PropertyInfo property, out object value)
	{
		value = null;
		if (!property.CanRead)
		{
			return false;
		}
		value = ToJson(property.GetValue(obj, null));
		return true;
	}

	public static void SetPropertyFromTableEntry(object obj, PropertyInfo property, string text)
	{
		Type type = property.PropertyType;
		object json = text;
		if (type != typeof(string) && !type.IsEnum && !type.IsPrimitive && type != typeof(DateTime))
		{
			json = MiniJSON.jsonDecode(text);
		}
		object value = FromJson(json, type);
		if (value != null || !type.IsValueType)
		{
			property.SetValue(obj, value, null);
		}
	}

	private static object ToJson(object value)
	{
		if (value == null || value is string || value is bool || value is Hashtable || value is ArrayList)
		{
			return value;
		}
		Type type = value.GetType();
		if (type.IsEnum)
		{
			return Convert.ToInt64(value, CultureInfo.InvariantCulture);
		}
		if (type.IsPrimitive || value is decimal)
		{
			return value;
		}
		if (value is DateTime)
		{
			return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
		}
		if (value is IDictionary)
		{
			Hashtable table = new Hashtable();
			foreach (DictionaryEntry e in (IDictionary)value)
			{
				table[Convert.ToString(e.Key, CultureInfo.InvariantCulture)] = ToJson(e.Value);
			}
			return table;
		}
		if (value is IList)
		{
			ArrayList list = new ArrayList();
			foreach (object e in (IList)value)
			{
				list.Add(ToJson(e));
			}
			return list;
		}
		return ObjectToHashtable(value);
	}

	private static object FromJson(object json, Type type)
	{
		if (json == null)
		{
			return null;
		}
		Type underlying = Nullable.GetUnderlyingType(type);
		if (underlying != null)
		{
			type = underlying;
		}
		if (type == typeof(object) || type.IsInstanceOfType(json) && (json is string || json is Hashtable || json is ArrayList))
		{
			return json;
		}
		if (type == typeof(string))
		{
			return Convert.ToString(json, CultureInfo.InvariantCulture);
		}
		if (type.IsEnum)
		{
			return json is string ? Enum.Parse(type, (string)json, true) : Enum.ToObject(type, Convert.ToInt64(json, CultureInfo.InvariantCulture));
		}
		if (type == typeof(DateTime))
		{
			return json is string
				? DateTime.Parse((string)json, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
				: new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(Convert.ToDouble(json, CultureInfo.InvariantCulture));
		}
		if (type.IsPrimitive || type == typeof(decimal))
		{
			return Convert.ChangeType(json, type, CultureInfo.InvariantCulture);
		}
		if (type.IsArray)
		{
			IList source = (IList)json;
			Array array = Array.CreateInstance(type.GetElementType(), source.Count);
			for (int i = 0; i < source.Count; i++)
			{
				array.SetValue(FromJson(source[i], type.GetElementType()), i);
			}
			return array;
		}
		if (typeof(IDictionary).IsAssignableFrom(type))
		{
			IDictionary result = (IDictionary)Activator.CreateInstance(type, true);
			Type[] args = type.IsGenericType ? type.GetGenericArguments() : new Type[] { typeof(object), typeof(object) };
			foreach (DictionaryEntry e in (IDictionary)json)
			{
				result[FromJson(e.Key, args[0])] = FromJson(e.Value, args[1]);
			}
			return result;
		}
		if (typeof(IList).IsAssignableFrom(type))
		{
			IList result = (IList)Activator.CreateInstance(type, true);
			Type element = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
			foreach (object e in (IList)json)
			{
				result.Add(FromJson(e, element));
			}
			return result;
		}
		return HashtableToObject(type, (IDictionary)json);
	}
}

namespace RestKitExtensions
{
	public static class JsonSerializerExtensions
	{
		public static Hashtable ObjectToHashtable(this object obj)
		{
			return JsonSerializer.ObjectToHashtable(obj);
		}
	}
}
