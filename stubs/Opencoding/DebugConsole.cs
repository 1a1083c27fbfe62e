// Stand-in for the Opencoding debug console's window: here the console is the start's input feed,
// so no console window is ever showing.
namespace Opencoding.Console
{
	public static class DebugConsole
	{
		public static bool IsVisible
		{
			get { return false; }
		}
	}
}
