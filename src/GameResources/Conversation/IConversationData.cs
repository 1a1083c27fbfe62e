using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace GameResources.Conversation
{
	/// <summary>
	/// The cast, loaded after the map data, and Fogg.
	/// </summary>
	public interface IConversationData
	{
		Task asyncLoadTask { get; }
		ICastMember fogg { get; }
		ReadOnlyCollection<string> tags { get; }
		Utils.ReadOnlyDictionary<string, ICastMember> castMembers { get; }
		ICastMember GetCastMember(string name);
	}
}
