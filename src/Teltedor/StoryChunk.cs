using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Teltedor
{
    ///  A StoryChunk represents a single part of the story - a chunk of text that the player sees, or a closing part of the story.
    ///   A chunk contains a reference to the stitch the chunk originates from, a LogicContext depicting the value of all variables in the story's logic,
    ///   and a list of evaluated strings representing the text of the chunk (potentially interleaved with non-string content or commands).
    public class StoryChunk
    {
        public bool silent;

        public LogicContext logicContext;

        public Dictionary<string, object> extraData;

        public Story parent;

        public string entryStitchFullName;

        public string exitStitchFullName;
        
        /// The string evaluated from all of the evaluated string parts loaded into this chunk.
        private string currentEvaluatedString;
        
        /// An ordered list containing an arbitrary number of string and non-string blocks. All strings must be
        /// evaluated upon entering a chunk.
        private List<object> evaluatedContentObjects;

        /// An ordered list of options to allow the player to proceed next.
        private List<StoryOption> options;
		
        /// Whether we should halt parsing on entering a new stitch because of a potential diversion.
        private bool shouldBreakForDivert;

        /// Are we in the process of generating this chunk.
        bool processing;
        
        public StoryChunk(string stitchFullName, LogicContext logicContext, Story parent)
        {
            if (logicContext != null)
            {
                // A copy is taken so that reads and writes made while processing never change the
                // previous chunk's context.
                this.logicContext = logicContext.Copy();
                this.logicContext.contextOwner = this;
            }
            else
            {
                // With no context, variables are taken from the entry stitch's scope.
                this.logicContext = new LogicContext(this);
                Stitch theStitch = parent.FindStitch(stitchFullName, null).FirstStitch;
                this.logicContext.MergeWithVariablesFromDictionary(theStitch.AllVariableDeclarations);
            }

            if (stitchFullName == null || parent.FindStitch(stitchFullName, null) == null)
            {
                Debug.LogError("Entry stitch doesn't exist!");
            }

            entryStitchFullName = stitchFullName;
            exitStitchFullName = stitchFullName;
            extraData = new Dictionary<string, object>();

            if (parent == null)
            {
                Debug.LogError("All story chunks need a story pointer");
            }
            this.parent = parent;
            
            this.currentEvaluatedString = null;
            this.evaluatedContentObjects = new List<object>();
            this.shouldBreakForDivert = false;
            this.processing = false;
        }
		
		/// Create a story chunk based on saved state.
		///@param token
		///@param initialContext
		///@param story
        public StoryChunk(JToken token, LogicContext initialContext, Story story)
        {
            // Saved chunks store only a diff, so the previous chunk's context must be passed in
            // and the chunks loaded in order.
            logicContext = initialContext.Copy();
            logicContext.contextOwner = this;
            this.logicContext.ApplyDiffFromToken(token["LogicContextDiff"]);

            entryStitchFullName = token.ChildAsObject<string>("EntryStitchName");
            exitStitchFullName = token.ChildAsObject<string>("ExitStitchName");
            parent = story;
            extraData = token.ChildAsObject<Dictionary<string, object>>("ExtraData");

            this.evaluatedContentObjects = new List<object>();
            foreach (JToken content in (JArray)token["ContentArray"])
            {
                // normal string
                if (content.TryToObject<string>() != null)
                {
	                this.evaluatedContentObjects.Add(content.ToObject<string>());
                }
				// custom object
                else if (content is JObject)
                {
                    JObject asDict = (JObject)content;
                    JObject customContentToken = asDict["StoryCustomContent"] as JObject;
                    if (customContentToken != null)
                    {
                        // The class name is looked up by full name; an unknown type or one that is
                        // not IStoryCustomContent is skipped without error.
                        System.Type customType = System.Type.GetType(customContentToken.ChildAsObject<string>("className"));
                        if (customType != null && typeof(IStoryCustomContent).IsAssignableFrom(customType))
                        {
                            JToken data = customContentToken["data"];
                            IStoryCustomContent custom = (IStoryCustomContent)System.Activator.CreateInstance(customType);
                            custom.tokenOfData = data;

	                        this.evaluatedContentObjects.Add(custom);
                        }
                    }
                }
            }

            JArray optionsArray = token["Options"] as JArray;
            // An empty or missing array leaves options null, which IsFinished reads as the end of
            // the story.
            if (optionsArray != null && optionsArray.Count > 0)
            {
                options = new List<StoryOption>();
                foreach (JToken t in optionsArray)
                {
                    StoryOption so = new StoryOption(t);
                    options.Add(so);
                }
            }

            this.currentEvaluatedString = null;
            this.shouldBreakForDivert = false;
        }

        public JToken TokenOfDataAsDiffFrom(LogicContext previousContext)
        {
            JObject obj = new JObject();
            // Only the changes from the previous context are written, which keeps saves small;
            // restoring needs the same order.
            obj["LogicContextDiff"] = this.logicContext.TokenOfDataAsDiffFrom(previousContext);
            obj["EntryStitchName"] = (JToken)entryStitchFullName;
            obj["ExitStitchName"] = (JToken)exitStitchFullName;

            if (extraData != null)
            {
                obj["ExtraData"] = JToken.FromObject(extraData);
            }

            JArray contentArray = new JArray();
            foreach (object con in this.evaluatedContentObjects)
            {
                if (con is string)
                {
                    contentArray.Add(con);
                }
                else if (con is IStoryCustomContent)
                {
                    IStoryCustomContent custom = (IStoryCustomContent)con;
                    JObject storyCustomContentWrapper = new JObject();
                    JObject storyCustomContentInner = new JObject();
                    storyCustomContentWrapper["StoryCustomContent"] = storyCustomContentInner;
                    storyCustomContentInner["className"] = custom.GetType().FullName;
                    storyCustomContentInner["data"] = custom.tokenOfData;
                    contentArray.Add(storyCustomContentWrapper);
                }
            }
            obj["ContentArray"] = JToken.FromObject(contentArray);

            if (options != null)
            {
                JArray optionsArray = new JArray();
                foreach (StoryOption o in this.options)
                {
                    optionsArray.Add(o.tokenOfData);
                }
                obj["Options"] = optionsArray;
            }
			
            return obj;
        }

        // Return the list of options available to the player at the end of this chunk.
        public List<StoryOption> Options
        {
            get
            {
                return this.options;
            }
        }

        //Return the list of evaluated string objects.
        public List<object> Content
        {
            get
            {
                return evaluatedContentObjects;
            }
        }

        public void ProcessResult()
        {
            this.processing = true;

            currentEvaluatedString = "";
            options = null;
            // Each pass runs the current exit stitch; content that diverts changes the exit stitch
            // and sets the break flag, so the loop runs the new stitch within the same chunk.
            do
            {
                Stitch exitStitch = this.ExitStitch;
                shouldBreakForDivert = false;
                if (exitStitch.content != null)
                {
                    // Visit node:
                    this.IncrementStitchReadCount(exitStitch);

                    exitStitch.content.EvaluateInChunk(this);
                }
            }
            while (this.shouldBreakForDivert);

            this.BankCurrentString();
            this.TrimWhitespace();

            this.processing = false;
        }

        public void SetStitch(Stitch stitch)
        {
            exitStitchFullName = stitch.fullName;
        }

        //Return the ExitStitch.
        public Stitch ExitStitch
        {
            get
            {
                return parent.FindStitch(this.exitStitchFullName, null).FirstStitch;
            }
        }

        //Return the EntryStitch.
        public Stitch EntryStitch
        {
            get
            {
                return parent.FindStitch(this.entryStitchFullName, null).FirstStitch;
            }
        }

        // Append the given string to the list of string objects in progress for this chunk.
        public void AppendString(string str)
        {
            this.AppendString(str, false);
        }

        // Append the given string to the list of string objects in progress for this chunk.
		///@param str
		///@param newContentObj
        public void AppendString(string str, bool newContentObj)
        {
            // A new content object starts a separate entry instead of joining the running string.
            if (newContentObj)
            {
                if (this.processing)
                {
                    // Bank the current string because we're about to start a new string
                    this.BankCurrentString();
                }

                this.evaluatedContentObjects.Add(str);
                return;
            }

            if (this.processing)
            {
                // While processing, text builds up in one string and is stored when custom content
                // arrives or processing ends.
                this.currentEvaluatedString += str;
            }
            else
            {
                // Edit most recently added object which is a string anyway.
                if (evaluatedContentObjects.Count == 0)
                {
                    evaluatedContentObjects.Add(str);
                }
                else
                {
                    // After processing, text is appended to the latest string entry; with no
                    // string entries present, the text is dropped.
                    for (int i = evaluatedContentObjects.Count - 1; i >= 0; i--)
                    {
                        object lastObj = evaluatedContentObjects[i];
                        if (lastObj is string)
                        {
                            string newStr = (lastObj as string) + str;
                            evaluatedContentObjects[i] = newStr;
                            return;
                        }
                    }
                }
            }
        }

        // Add the given option to the list of options currently being built for this chunk.
        public void AppendOption(StoryOption option)
        {
            if (options == null)
            {
                options = new List<StoryOption>();
            }

            options.Add(option);
        }

        public void AppendCustomContent(IStoryCustomContent customContent)
        {
            this.BankCurrentString();
            this.evaluatedContentObjects.Add(customContent);
        }

        public BaseStitch FindStitch(string stitchPath)
        {
            // Paths are resolved relative to the current exit stitch, so results shift as diverts
            // move it.
            return parent.FindStitch(stitchPath, ExitStitch.fullName);
        }
		
		/// Whether we should halt parsing on entering a new stitch because of a potential divert.
        public bool ShouldBreakForDivert
        {
            get
            {
                return this.shouldBreakForDivert;
            }
            set
            {
                shouldBreakForDivert = value;
            }
        }
		
        // Increments the read count of the given stitch.
        private void IncrementStitchReadCount(Stitch stitch)
        {
            int count = 0;
            logicContext.ReadCounts.TryGetValue(stitch.fullName, out count);
            count++;
            logicContext.ReadCounts[stitch.fullName] = count;
        }

        // Returns whether the stitch at the given path has been visited before.
        public bool HasReadStitchNamed(string stitchPath)
        {
            BaseStitch aStitch = FindStitch(stitchPath);
            if (aStitch is Knot)
            {
                return HasReadKnot(aStitch as Knot);
            }
            else
            {
                return HasReadStitch(aStitch as Stitch);
            }
        }

        // Returns whether the stitch at the given knot has been visited before.
        public bool HasReadKnot(Knot knot)
        {
            // A knot counts as read if any stitch below it, at any depth, has a read count above
            // zero.
            foreach (string stitchPath in knot.AllStitchNames)
            {
                BaseStitch childStitch = knot.StitchWithPath(stitchPath);
                if (childStitch is Knot)
                {
                    if (!HasReadKnot(childStitch as Knot))
                    {
                        continue;
                    }
                    return true;
                }
                else
                {
                    if (this.HasReadStitch(childStitch as Stitch))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
		
        // Returns whether the given stitch has been visited before.
        public bool HasReadStitch(Stitch stitch)
        {
            if (ReadCountForStitch(stitch.fullName) > 0)
            {
                return true;
            }

            return false;
        }

        //Return the read count of the stitch at the given path. The governing stitch is determined by the chunk's parent stitch so use with caution.
        public int ReadCountForStitch(string stitchPath)
        {
            BaseStitch stitch = this.FindStitch(stitchPath);
            if (stitch != null)
            {
                stitch = stitch.FirstStitch;

                int readCount = 0;
                if(logicContext.ReadCounts.TryGetValue(stitch.fullName, out readCount))
                {
                    return readCount;
                }
                return 0;
            }
            else
            {
                Debug.LogError("ReadCountForStitch error: stitch not found: " + stitchPath);
                return 0;
            }
        }
		
		// Bank the contents of the current string into the evaluated content objects (during ProcessResult).
		private void BankCurrentString()
        {
            // Empty strings are never stored, so content holds no blank entries.
            if (currentEvaluatedString != null && currentEvaluatedString.Length > 0)
            {
                this.evaluatedContentObjects.Add(currentEvaluatedString);
            }

            currentEvaluatedString = "";
        }

        private void TrimWhitespace()
        {

        }

        // Find and evaluate a building block, inserting its value into the current string.
		///@param buildingBlockName
        public void EvaluateBuildingBlock(string buildingBlockName)
        {
            ContentElement buildingBlock = this.FindBuildingBlock(buildingBlockName);
            
            if (buildingBlock != null)
            {
                buildingBlock.EvaluateInChunk(this);
            }
            else
            {
                Debug.LogError("Could not find building block '" + buildingBlockName + "' in order to evaluate it.");
            }
        }

        public ContentElement FindBuildingBlock(string buildingBlockName)
        {
            // Lookup starts at the entry stitch's knot and goes up to the root, so the nearest
            // definition wins.
            for (Knot ancestor = this.EntryStitch.parent; ancestor != null; ancestor = ancestor.parent)
            {
                ContentElement block = ancestor.BuildingBlockWithName(buildingBlockName);
                if (block != null) { return block; }
            }

            return null;
        }

        // Return position of sequence with ID. If no index is currently assigned to the sequence, assign index 0.
		///@param uniqueId
        public int SequenceIndexForSequenceId(string uniqueId)
        {
            // A sequence never seen before starts at index 0; nothing is stored until it is set.
            if (logicContext.SequenceElementIndices.ContainsKey(uniqueId))
            {
                return logicContext.SequenceElementIndices[uniqueId];
            }
            else
            {
                return 0;
            }
        }
        // Set the position of sequence with ID.
		///@param index
		///@param uniqueId
        public void SetSequenceIndexForSequenceId(int index, string uniqueId)
        {
            logicContext.SequenceElementIndices[uniqueId] = index;
        }
    }
}
