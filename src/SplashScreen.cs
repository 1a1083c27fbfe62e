/*
 * Drives a splash overlay through a state machine that Update advances once per frame: fade in,
 * load the "GameData" scene, load the continuation scene, then fade out and destroy itself.
 * Progress is read from the animator's current state on layer 0 and from the scene load
 * operations. Game time is frozen with Time.timeScale while loading, so elapsed time is counted
 * with unscaled deltas.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SplashScreen : MonoBehaviour {
    /// <summary>
    /// The hashes are computed once and then compared with the animator's parameter and state
    /// short-name hashes.
    /// </summary>
    private static readonly int showPropertyNameHash = Animator.StringToHash("Show");
    private static readonly int shownStateNameHash = Animator.StringToHash("Shown");
    private static readonly int hiddenStateNameHash = Animator.StringToHash("Hidden");

    /// <summary>
    /// When set, this scene replaces "Game", and the fade-out no longer waits for game setup or
    /// minFullyShownTime; it is cleared when the fade-out starts.
    /// </summary>
    public static string alternativeContinuationScene = null;
    public float minFullyShownTime = 1;

    private enum State {
        FadeIn,
        WaitForLoadData,
        WaitForLoad,
        FadeOut,
        Destroyed
    }

    /// <summary>
    /// Starts as FadeIn, the first enum value.
    /// </summary>
    private State state;

    private Animator _animator;
    private AsyncOperation _levelLoadOperation;
    private float _fullyShownTime = 0f;

    public void Awake() {
        var canvas = gameObject.FindChildWithName("Canvas");
        var splashScreen = canvas.FindChildWithName("SplashScreen");
        _animator = splashScreen.GetComponent<Animator>();
    }

    public void Update() {
        switch (state) {
            case State.FadeIn: {
                UpdateFadeIn();
                break;
            }
            case State.WaitForLoadData: {
                UpdateWaitForLoadData();
                break;
            }
            case State.WaitForLoad: {
                UpdateWaitForLoad();
                break;
            }
            case State.FadeOut: {
                UpdateFadeOut();
                break;
            }
            case State.Destroyed: {
                break;
            }
        }
    }

    void UpdateFadeIn() {
        // Loading starts only once the fade-in animation reaches the Shown state; the null check
        // keeps the GameData load from being started twice.
        if (isShown) {
            Time.timeScale = 0;
            if (_levelLoadOperation == null) {
                _levelLoadOperation = SceneManager.LoadSceneAsync("GameData", LoadSceneMode.Additive);
            }
            state = State.WaitForLoadData;
        }
    }

    void UpdateWaitForLoadData() {
        _fullyShownTime += Time.unscaledDeltaTime;
        // Both the scene operation and the GameData instance must report completion before the
        // continuation load replaces _levelLoadOperation.
        if (_levelLoadOperation != null && _levelLoadOperation.isDone && GameData.GameData.instance.hasFinishedLoading) {
            string sceneToLoad = alternativeContinuationScene != null ? alternativeContinuationScene : "Game";
            _levelLoadOperation = SceneManager.LoadSceneAsync(sceneToLoad, LoadSceneMode.Additive);
            state = State.WaitForLoad;
        }
    }

    void UpdateWaitForLoad() {
        _fullyShownTime += Time.unscaledDeltaTime;

        if (_levelLoadOperation != null && _levelLoadOperation.isDone) {
            _levelLoadOperation = null;
            Time.timeScale = 1;
        }

        // Fade-out is considered only while timeScale is 1, which this method restores once the
        // continuation scene load is done.
        if (Time.timeScale == 1) {
            // With minFullyShownTime 1, a game that is ready after 0.4 s of fully shown time still
            // waits until the accumulated unscaled time reaches 1.
            if (((game != null && game.isGameSetupComplete && _fullyShownTime >= minFullyShownTime) || alternativeContinuationScene != null)) {
                alternativeContinuationScene = null;
                _animator.SetBool(showPropertyNameHash, false);
                state = State.FadeOut;
            }
        }
    }

    void UpdateFadeOut() {
        // Waits for the animator to reach Hidden after Show was cleared, then removes the whole
        // splash object.
        if (isHidden) {
            Destroy(gameObject);
            state = State.Destroyed;
        }
    }

    int currentAnimStateNameHash {
        get {
            return _animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
        }
    }

    bool isShown {
        get {
            return currentAnimStateNameHash == shownStateNameHash;
        }
    }

    bool isHidden {
        get {
            return currentAnimStateNameHash == hiddenStateNameHash;
        }
    }

    static Game.IGame game {
        get {
            return Game.Static.game;
        }
    }
}
