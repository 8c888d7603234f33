/// <summary>
/// Three JSON options, Simple, Embedded and Container, numbered zero to two.
/// </summary>
enum JsonOption
{
	Simple,
	Embedded,
	Container,
}
