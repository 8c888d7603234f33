/*
 * Best score the player holds locally, with its video id and whether the cloud has it yet.
 */
using UnityEngine;

public class LocalScore
{
    [JsonSerializable("s")]
    public int Score { get; set; }
    [JsonSerializable("v")]
    public int VideoId { get; set; }
    [JsonSerializable("sc")]
    public bool SubmittedToCloud { get; set; }

    public LocalScore()
    {
        SubmittedToCloud = true;
    }

}
