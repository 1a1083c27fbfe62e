using System.Collections.Generic;
using UnityEngine;

namespace Teltedor
{
    /// Represents a Story built using an Teltedor-generated JSON file. Attach to a Unity object to start.
    public class Story : MonoBehaviour
    {
        /// The JSON file containing the story's logic.
        public TextAsset mainJSON;
        
        /// An index containing IDs for each of the content segments (seperated by string searching).
        public TextAsset indexedContentText;

        /// The actual state of the Story. You are free to manipulate this from another script.
        [HideInInspector]
        public StoryState state;
        
        /// The root knot, containing all knots and stitches in the story.
        private Knot rootKnot;
		
		/// Initialize the Story and create the StoryState that controls progress.
        public void Awake()
        {
            // The text is parsed into plain dictionaries and lists, the form the knot and content
            // constructors test for.
            Dictionary<string, object> jsonObject = Utils.JSON.ToObject(Utils.JSON.Deserialise(mainJSON.text)) as Dictionary<string, object>;
            this.rootKnot = new Knot(jsonObject, indexedContentText, this);
            // The initial state takes its variables from the first stitch's scope, which covers
            // every knot on the path down from the root.
            this.state = new StoryState(this.rootKnot.FirstStitch.AllVariableDeclarations);

            // Free up memory - we don't need to re-parse every time we reset the story.
            this.mainJSON = null;
        }
        
		/// Binds the given delegate to the given action
		///@param inkActionName
		///@param targetDelegate
        public void RegisterForAction(string inkActionName, ActionDelegate targetDelegate)
        {
            // Each action name keeps a set, so registering the same delegate twice calls it only
            // once.
            HashSet<ActionDelegate> delegates = this.actionDelegates.GetOrDefault(inkActionName);
            if (delegates == null)
            {
                delegates = new HashSet<ActionDelegate>();
                this.actionDelegates[inkActionName] = delegates;
            }
            delegates.Add(targetDelegate);
        }

		/// Trigger an action with parameters
		///@param inkActionName
		///@param userInfo
        public void TriggerAction(string inkActionName, Dictionary<string, object> userInfo)
        {
	        HashSet<ActionDelegate> delegates = this.actionDelegates.GetOrDefault(inkActionName);
	        if (delegates != null)
            {
                // Delegates run in set order, which is not registration order.
                foreach (ActionDelegate target in delegates)
                {
                    target.Invoke(userInfo);
	            }
            }
        }
        
        public void Begin()
        {
	        ProcessNewChunkWithStitch(this.rootKnot.FirstStitch, false);
        }

        /// Continue the story from a stitch constructed from the given full path.
        public StoryChunk ContinueFrom(string stitchPath, bool silently = false)
        {
            // When starting a story halfway through already started story,
            // we mustn't take into account any inherited logic added to the chunk after it was initialized.
            string parentsLastChunkExitStitch = null;
            // Relative paths are resolved against the exit stitch of the latest chunk; with no
            // history they fall back to a lookup from the root.
            StoryChunk latestChunk = this.state.LatestChunk;
            if (latestChunk != null)
            {
                Stitch parentExitStitch = latestChunk.ExitStitch;
                if (parentExitStitch != null)
                {
                    parentsLastChunkExitStitch = parentExitStitch.fullName;
                }
            }

            BaseStitch stitch = this.FindStitch(stitchPath, parentsLastChunkExitStitch);
            if (stitch != null)
            {
                return this.ProcessNewChunkWithStitch(stitch.FirstStitch, silently);
            }
            else
            {
                Debug.LogError("Warning: Could not start story from '" + stitchPath + "' because that stitch could not be found in the current context");
                return null;
            }
        }
		
        /// Preview the contents of the provided stitch without actually proceeding with the story.
        public StoryChunk PeekAheadFrom(string stitchPath)
        {
            // A silent chunk is processed fully but never added to history, and observers are not
            // told of its variable changes.
            return this.ContinueFrom(stitchPath, true);
        }

        public void ResetAll()
        {
            Dictionary<string, object> allVariables = this.rootKnot.FirstStitch.AllVariableDeclarations;
			this.state.ResetWithLogicContextVariables(allVariables);
        }

        public bool IsFinished
        {
	        get
	        {
		        // The story is finished once at least one chunk exists and the latest chunk
		        // offered no options.
		        return this.state.NumberOfChunks > 0 && this.state.LatestChunk.Options == null;
	        }
        }

        // Process the contents of the given stitch as a new chunk (a point where the story pauses and waits for player input, or ends).
		///@param stitch
		///@param silently
		///@return 
        private StoryChunk ProcessNewChunkWithStitch(Stitch stitch, bool silently)
        {
            // The chunk copies the current logic context, so its changes stay out of earlier
            // chunks until it is added to history.
            StoryChunk newChunk = new StoryChunk(stitch.fullName, this.state.CurrentLogicContext, this);
            newChunk.silent = silently;
            // While the chunk runs it becomes the state's current context, so SetVariable calls
            // from content write into it.
            this.state.SetChunkInProgress(newChunk);
            newChunk.ProcessResult();

            // If we're generating a peek chunk we don't want it in the history.
            if (!silently)
            {
                this.state.AddChunkInProgress();
                // Observers are told only after the chunk is in history, since the diff compares
                // the last two chunks.
                this.state.CheckUpdatedVariables();
            }

            // This also clears the silent chunk, which was never added, so the context falls back
            // to the latest chunk.
            this.state.SetChunkInProgress(null);

            return newChunk;
        }
		
		/// Attempts to find the stitch at the given (possibly relative) path.
		///@param stitchPath
		///@param parentPath
        public BaseStitch FindStitch(string stitchPath, string parentPath)
        {
            // An empty path throws here because there is no first character.
            if (stitchPath[0] == ':')
            {
                // {:path} is absolute - starts from root knot.
                return this.rootKnot.StitchWithPath(stitchPath);
            }
            else if(parentPath != null)
            {
                // {path} is relative to current parent stitch (i.e., the last stitch we entered
                // through either a divert or stitch).
                BaseStitch parent = this.rootKnot.StitchWithPath(parentPath);
                // When the parent path names a stitch, the search starts from the knot that holds
                // it, so siblings are found by short name.
                if (!(parent is Knot)) { parent = parent.parent; }
                return (parent as Knot).FindStitch(stitchPath);
            }
            else
            {
                return this.rootKnot.StitchWithPath(stitchPath);
            }
        }

        private Dictionary<string, HashSet<ActionDelegate>> actionDelegates = new Dictionary<string, HashSet<ActionDelegate>>();

		public delegate void ActionDelegate(IDictionary<string, object> arguments);
    }
}
