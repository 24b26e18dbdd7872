// Stand-in for Unity's UnityEngine.Networking: the game only imports the namespace and calls nothing from it,
// so one empty type keeps the namespace in place; no request is ever made.
namespace UnityEngine.Networking
{
	public static class NetworkingStandIn { }
}
