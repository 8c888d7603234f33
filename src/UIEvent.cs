/// <summary>
/// A UI event carries its sender GameObject and an untyped object payload.
/// </summary>
public struct UIEvent
{
	public UnityEngine.GameObject sender;

	public object payload;
}
