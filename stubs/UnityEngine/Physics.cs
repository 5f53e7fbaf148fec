// Stand-in for Unity's physics (UnityEngine): placeholder until the physics is written.
namespace UnityEngine
{
	public static class Physics
	{
		internal static void Step(float dt) {}
	}
}
