// Stand-in for Prime31 RestKit's JsonSerializable attribute: marks a member with its JSON key, read by the same serializer as the global [JsonSerializable].
namespace P31RestKit
{
	public class JsonSerializable : JsonSerializableAttribute
	{
		public JsonSerializable(string key)
			: base(key)
		{
		}
	}
}
