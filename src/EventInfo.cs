/// <summary>
/// Version number and image string, bound to the capitalized JSON keys Version and Image.
/// </summary>
public class EventInfo
{

    [JsonSerializable("Version")]
    public int Version { get; set; }

    [JsonSerializable("Image")]
    public string Image { get; set; }
}
