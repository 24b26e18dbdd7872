// Stand-in for the Yandex Games SDK namespace YG (PluginYG): controls.TargetsAndSettings.cs imports it and calls nothing from it,
// so one empty type keeps the namespace in place. The ads the game shows go through its own Advertisment class.
namespace YG
{
	public static class YGStandIn { }
}
