// Stand-in for the com.synoza.memory namespace (imported by src/GameDirector.cs; nothing in it is called).
namespace com.synoza.memory
{
}
