/*
 * Gives IUnifiedContainer<IPlayer> a concrete, non-generic class marked Serializable.
 */
namespace Game.Player
{
    [System.Serializable]
    public class IPlayerContainer : IUnifiedContainer<IPlayer>
    {
    }
}
