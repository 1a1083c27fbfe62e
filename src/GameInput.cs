/*
 * Reads globe panning and zoom input through an InControl action set and exposes it through
 * IGameInput. Awake records the component in a static field and builds the actions with default
 * keyboard and gamepad bindings; globeMove and globeZoom then read the combined action values, and
 * OnDestroy clears the field and destroys the set. Before Awake or after OnDestroy the properties
 * return zero values instead of touching the actions.
 */
using UnityEngine;

using InControl;

public class GameInput : MonoBehaviour, IGameInput
{
    /// <summary>
    /// Button actions are combined into axes; in each axis call the first action is the negative
    /// side and the second the positive one.
    /// </summary>
    private class GameActions : PlayerActionSet
    {
        public PlayerAction globeLeft;
        public PlayerAction globeRight;
        public PlayerOneAxisAction globeHorizontal;

        public PlayerAction globeDown;
        public PlayerAction globeUp;
        public PlayerOneAxisAction globeVertical;

        public PlayerTwoAxisAction globeMove;

        public PlayerAction globeZoomIn;
        public PlayerAction globeZoomOut;
        public PlayerOneAxisAction globeZoom;

        public GameActions()
        {
            globeLeft = CreatePlayerAction("Globe Left");
            globeRight = CreatePlayerAction("Globe Right");
            globeHorizontal = CreateOneAxisPlayerAction(globeLeft, globeRight);

            globeDown = CreatePlayerAction("Globe Down");
            globeUp = CreatePlayerAction("Globe Up");
            globeVertical = CreateOneAxisPlayerAction(globeDown, globeUp);

            // The two-axis action reuses the same four buttons, so globeMove reports both
            // directions in one Vector2, e.g. holding D and W gives positive x and y.
            globeMove = CreateTwoAxisPlayerAction(globeLeft, globeRight, globeDown, globeUp);

            globeZoomIn = CreatePlayerAction("Globe Zoom In");
            globeZoomOut = CreatePlayerAction("Globe Zoom Out");
            // Zoom out is the negative side, so zooming in yields positive globeZoom values.
            globeZoom = CreateOneAxisPlayerAction(globeZoomOut, globeZoomIn);
        }
    }

    //-------------------------------------------------------

    private GameActions _gameActions;

    /// <summary>
    /// Only one instance is kept: a later Awake overwrites it, and OnDestroy of any instance sets
    /// it to null.
    /// </summary>
    private static GameInput _instance;
    public static IGameInput instance { get { return _instance; } }

    //-------------------------------------------------------

    public Vector2 globeMove
    {
        get
        {
            if (_gameActions != null)
            {
                return _gameActions.globeMove.Value;
            }
            else
            {
                return Vector2.zero;
            }
        }
    }

    public float globeZoom
    {
        get
        {
            if (_gameActions != null)
            {
                return _gameActions.globeZoom.Value;
            }
            else
            {
                return 0.0f;
            }
        }
    }

    //-------------------------------------------------------

    private void Awake()
    {
        _instance = this;
        SetupGameActions();
    }

    private void OnDestroy()
    {
        _instance = null;
        // The set is destroyed before the field is cleared; the null field then makes both
        // properties fall back to zero.
        _gameActions.Destroy();
        _gameActions = null;
    }

    static GameInput() { }

    private void SetupGameActions()
    {
        _gameActions = new GameActions();

        // Setup default bindings, give the player a couple options in case they don't have a controller. 

        _gameActions.globeLeft.AddDefaultBinding(Key.A);
        // Each direction gets a letter key, an arrow or symbol key and a stick direction, and any
        // of them drives the same action.
        _gameActions.globeLeft.AddDefaultBinding(Key.LeftArrow);
        _gameActions.globeLeft.AddDefaultBinding(InputControlType.LeftStickLeft);

        _gameActions.globeRight.AddDefaultBinding(Key.D);
        _gameActions.globeRight.AddDefaultBinding(Key.RightArrow);
        _gameActions.globeRight.AddDefaultBinding(InputControlType.LeftStickRight);

        _gameActions.globeDown.AddDefaultBinding(Key.S);
        _gameActions.globeDown.AddDefaultBinding(Key.DownArrow);
        _gameActions.globeDown.AddDefaultBinding(InputControlType.LeftStickDown);

        _gameActions.globeUp.AddDefaultBinding(Key.W);
        _gameActions.globeUp.AddDefaultBinding(Key.UpArrow);
        _gameActions.globeUp.AddDefaultBinding(InputControlType.LeftStickUp);

        _gameActions.globeZoomIn.AddDefaultBinding(Key.E);
        _gameActions.globeZoomIn.AddDefaultBinding(Key.Equals);
        _gameActions.globeZoomIn.AddDefaultBinding(InputControlType.RightStickUp);

        _gameActions.globeZoomOut.AddDefaultBinding(Key.Q);
        _gameActions.globeZoomOut.AddDefaultBinding(Key.Minus);
        _gameActions.globeZoomOut.AddDefaultBinding(InputControlType.RightStickDown);
    }
}
