/*
 * Gives global static access to the current game and its subsystems. Each property reads
 * Game.instance anew on every call, so nothing is cached; the subsystem properties return null
 * while no game exists rather than throwing.
 */
using UnityEngine;
using Teltedor;
using Game.Audio;
using Game.Player;
using Opencoding.Console;


namespace Game
{
    public static class Static
    {
        public static IGame game { get { return Game.instance; } }
        /// <summary>
        /// The game null check guards the member access, and each property below repeats it; game
        /// is evaluated twice per call.
        /// </summary>
        public static IPlayer player { get { if (game == null) { return null; } return game.player; } }
        public static GameAudio  gameAudio { get { if (game == null) { return null; } return game.gameAudio; } }
        public static Story story { get { if (game == null) { return null; } return game.story; } }
        public static GlobeController globeController { get { if (game == null) { return null; } return game.globeController; } }
        public static GameController gameController { get { if (game == null) { return null; } return game.gameController; } }
        public static GlobeControls globeControls { get { if (game == null) { return null; } return game.globeControls; } }
        public static GlobeCameraControls globeCameraControls { get { if (game == null) { return null; } return game.globeCameraControls; } }
    }
}
