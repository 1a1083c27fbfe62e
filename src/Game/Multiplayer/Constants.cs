/*
 * Two string constants naming multiplayer object manager selection events.
 */
namespace Game.Multiplayer
{
    public static class Constants
    {
        public const string kEvent_MultiplayerObjectManagerChangedSelection = "MultiplayerObjectManagerChangedSelection";
        public const string kEvent_MutliplayerObjectManagedSelectedGroupChanged = "MutliplayerObjectManagedSelectedGroupChanged";
    }
}
