// Stand-in for the maker's cloud user records (TactileCloudUser, SynetroCloudUser) as the cloud sends them.
using System;

public class TactileCloudUser
{
	[JsonSerializable("_id")]
	public string CloudId { get; set; }

	[JsonSerializable("facebookId")]
	public string FacebookId { get; set; }

	[JsonSerializable("displayName")]
	public string DisplayName { get; set; }

	public string GetFirstName(int maxLength)
	{
		string first = string.IsNullOrEmpty(DisplayName) ? string.Empty : DisplayName.Trim().Split(' ')[0];
		return first.Length > maxLength ? first.Substring(0, maxLength) : first;
	}
}

public class SynetroCloudUser : TactileCloudUser
{
}
