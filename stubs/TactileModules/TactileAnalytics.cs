// Stand-in for the TactileModules.TactileAnalytics namespace (imported by src/MainMenuShop*.cs; nothing in it is called).
namespace TactileModules.TactileAnalytics
{
}
