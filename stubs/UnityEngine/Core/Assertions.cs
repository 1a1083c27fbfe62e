// Stands in for Unity's UnityEngine.Assertions.Assert: files import the namespace and call none of
// its members.
namespace UnityEngine.Assertions
{
	public static class Assert
	{
	}
}
