/// <summary>
/// Contract for saving and loading through a SerializerHelper, plus Refresh.
/// </summary>
public interface IGameElementHelper
{
	void Save( SerializerHelper serializer );
	void Load( SerializerHelper serializer );
	void Refresh();
}
