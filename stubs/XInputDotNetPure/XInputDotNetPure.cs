// Stand-in for the XInputDotNetPure namespace (imported by src/Game.cs; nothing in it is called).
namespace XInputDotNetPure
{
}
