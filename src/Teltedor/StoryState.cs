using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Teltedor
{
    ///  Represents the state of the story. Contains the list of past chunks and the logic context in the story's current state.
    public class StoryState
    {
        public IStoryVariableObserver storyVariableObserver;
        
        private StoryChunk chunkInProgress;

        private LogicContext initialLogicContext;

        private bool finished;
        
        /// A list of past completed chunks.
        private List<StoryChunk> chunks = new List<StoryChunk>();

        public StoryState(Dictionary<string, object> initialVariableDeclarations)
        {
            this.chunks = new List<StoryChunk>();
            this.initialLogicContext = new LogicContext(null);
            this.initialLogicContext.MergeWithVariablesFromDictionary(initialVariableDeclarations);
            this.finished = false;
        }

        public StoryState(LogicContext initialLogicContext)
        {
            this.chunks = new List<StoryChunk>();
            this.initialLogicContext = initialLogicContext.Copy();
            this.finished = false;
        }

        //Current logic context pertaining to this story's state.
        public LogicContext CurrentLogicContext
        {
            get
            {
                // A chunk in progress wins, so changes made during processing land in that chunk's
                // copy.
                if (chunkInProgress != null)
                {
                    return chunkInProgress.logicContext;
                }
                else if (this.NumberOfChunks > 0)
                {
                    return this.LatestChunk.logicContext;
                }
                else
                {
                    return initialLogicContext;
                }
            }
        }

        // Get a current logic context variable.
        ///@param variableName
        public object GetVariable(string variableName)
        {
            return CurrentLogicContext.GetVariable(variableName);
        }

        // Set a current logic context variable.
        ///@param variableName
        ///@param value
        public void SetVariable(string variableName, object value)
        {
            CurrentLogicContext.SetVariable(variableName, value);
            if(storyVariableObserver != null)
            {
                storyVariableObserver.OnVariableChanged(variableName, value);
            }
        }

        // The saved state of the story as a JSON-serialisable object.
        public JToken tokenOfData
        {
            get
            {
                JObject obj = new JObject();

                obj["InitialLogicContext"] = initialLogicContext.tokenOfData;

                // Each chunk is saved as a diff from the one before it; the first is compared with
                // the initial context.
                LogicContext previousContext = initialLogicContext;
                JArray chunkArray = new JArray();
                foreach (StoryChunk chunk in chunks)
                {
                    JToken chunkToken = chunk.TokenOfDataAsDiffFrom(previousContext);
                    previousContext = chunk.logicContext;
                    chunkArray.Add(chunkToken);
                }
                obj["Chunks"] = chunkArray;

                obj["Finished"] = finished;

                return obj;
            }
        }

        ///  Load a saved state from a JSON-serialisable object.
        ///@param token
        ///@param story
        public void LoadFromToken(JToken token, Story story)
        {
            // Chunks are rebuilt in saved order, each one applying its diff on top of the previous
            // context.
            initialLogicContext.tokenOfData = token["InitialLogicContext"];

			LogicContext previousContext = initialLogicContext;
			this.chunks.Clear();
			foreach (JToken chunkToken in ((JArray)token["Chunks"]))
			{
				StoryChunk chunk = new StoryChunk(chunkToken, previousContext, story);
				chunks.Add(chunk);
				previousContext = chunk.logicContext;
			}

			finished = token.ChildAsObject<bool>("Finished");
        }

        ///  Return the most recent chunk.
        public StoryChunk LatestChunk
        {
            get
            {
                if (chunks.Count > 0)
                {
                    return chunks[chunks.Count - 1];
                }
                else
                {
                    return null;
                }
            }
        }

        public void SetChunkInProgress(StoryChunk chunk)
        {
            chunkInProgress = chunk;
        }

        public void AddChunkInProgress()
        {
            chunks.Add(chunkInProgress);
            chunkInProgress = null;
        }

        // Reset the history.
        public void ResetHistory()
        {
            chunks.Clear();
            this.finished = false;
        }

        ///  Reset the history and set the initial logic context to a context containing the given variables.
        ///@param variables
        public void ResetWithLogicContextVariables(IDictionary<string, object> variables)
        {
            // The old context is captured before the history is cleared, so its variables can be
            // compared.
            LogicContext oldContext = this.currentLogicContext;

            this.ResetHistory();
            initialLogicContext = new LogicContext();
            initialLogicContext.MergeWithVariablesFromDictionary(variables);

            // Notify observer which variables have been reset
            var deleted = oldContext.variables.Except(variables);
            IDictionary<string, object> deletedVariableDict = deleted.ToDictionary(p => p.Key, p => variables.ContainsKey(p.Key) ? variables[p.Key] : null);
            this.NotifyObserverOfUpdatedVariables(deletedVariableDict);
        }

        // Reset the history, using the given logic context as the base for subsequent chunks in the story.
        public void ResetChunksPreservingLogic()
        {
            LogicContext current = this.CurrentLogicContext;
            this.ResetHistory();
            // The current context becomes the base for the next chunk, so variable values survive
            // the reset.
            initialLogicContext = current;
        }

        // Remove last chunk and preserve the updated logic context.
        public void RemoveLastChunkPreservingLogic()
        {
            if (chunks.Count > 0)
            {
                // The removed chunk's context is moved back onto the new last chunk, so its
                // variable changes are kept.
                LogicContext current = this.currentLogicContext;
                chunks.RemoveAt(chunks.Count - 1);

                if (chunks.Count > 0)
                {
                    chunks.Last().logicContext = current;
                }
                else
                {
                    initialLogicContext = current;
                }
            }
        }

        // Return the number of chunks in the story's history.
        public int NumberOfChunks
        {
            get
            {
                return chunks.Count;
            }
        }

        public void CheckUpdatedVariables()
        {
            this.NotifyObserverOfUpdatedVariables(this.lastUpdatedVariables);
        }

        public bool Finished
        {
            get
            {
                return finished;
            }
        }

        private void NotifyObserverOfUpdatedVariables(IDictionary<string, object> updatedVariables)
        {
            if (storyVariableObserver != null && updatedVariables != null)
            {
                foreach (KeyValuePair<string, object> pair in updatedVariables)
                {
                    storyVariableObserver.OnVariableChanged(pair.Key, pair.Value);
                }
            }
        }

        private StoryChunk latestChunk
        {
            get
            {
                if (chunks.Count > 0)
                {
                    return chunks[chunks.Count - 1];
                }
                return null;
            }
        }

        // The logic context of the latest completed chunk, or the initial logic context if there is none.
        private LogicContext currentLogicContext
        {
            get
            {
                if (chunks.Count > 0)
                {
                    return this.latestChunk.logicContext;
                }
                else
                {
                    return initialLogicContext;
                }
            }
        }

        private IDictionary<string, object> lastUpdatedVariables
        {
            get
            {
                // With no chunks the result is null, and nothing is notified.
                LogicContext previousLogicContext = null;
                int numberOfChunks = chunks.Count;
                if (numberOfChunks >= 2)
                {
                    previousLogicContext = chunks[numberOfChunks - 2].logicContext;
                }
                else if (numberOfChunks == 1)
                {
                    previousLogicContext = this.initialLogicContext;
                }
                else
                {
                    return null;
                }

                IDictionary<string, object> newContextVariables = currentLogicContext.variables;
                IDictionary<string, object> oldContextVariables = previousLogicContext.variables;

                // Only variables that were added or changed since the previous chunk are reported.
                return newContextVariables.DictionaryOfAdditionsFromBase(oldContextVariables);
            }
        }
    }
}
