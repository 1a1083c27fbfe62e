using Opencoding.CommandHandlerSystem;

/// <summary>
/// Hands a typed line to the game's debug console and gives back what it answered.
/// </summary>
public static class ConsoleFeed
{
	public static string Run(string line)
	{
		return CommandHandlers.Execute(line);
	}
}
