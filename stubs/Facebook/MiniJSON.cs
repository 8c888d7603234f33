// Stand-in for the Facebook SDK namespace Facebook.MiniJSON (imported by src/MainMenuShop.cs; nothing in it is called).
namespace Facebook.MiniJSON
{
}
