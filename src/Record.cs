/// <summary>
/// A serializable counter: an identifier string and an int count, stored under the JSON keys
/// "identifier" and "count".
/// </summary>
public class Record
{	
	public Record()
	{

	}

	[JsonSerializable("identifier")]
	public string identifier { get; set; }
	
	[JsonSerializable("count")]
	public int count { get; set; }
}
