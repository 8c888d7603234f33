/// <summary>
/// One tournament or league score with its video and user, bound to JSON keys.
/// </summary>
public class CloudScore
{

    [JsonSerializable("score")]
    public int Score { get; set; }

    [JsonSerializable("videoId")]
    public int VideoId { get; set; }

    [JsonSerializable("userId")]
    public string UserId { get; set; }
}
