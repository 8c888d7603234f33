// Stand-in for the Engine.Events namespace (imported by src/GameMenu.cs; nothing in it is called).
namespace Engine.Events
{
}
