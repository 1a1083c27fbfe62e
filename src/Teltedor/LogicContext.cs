/*
 * Holds the mutable state that story logic reads and writes: global variables, per-stitch read
 * counts, sequence positions keyed by sequence id, and a stack of building block scopes. Scopes
 * are pushed and popped around building block calls; parameter and return values live in them and
 * shadow global variables of the same name on read. Apart from the scope stack, the state can be
 * saved whole through tokenOfData or as a delta between two contexts through TokenOfDataAsDiffFrom
 * and ApplyDiffFromToken. Both use Newtonsoft JSON tokens with fixed key names that the reading
 * side must match. Copy snapshots the same three dictionaries.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Teltedor
{
	public class LogicContext
	{
        /// <summary>
        /// HasReadLogicFunction and BuildingBlockFunction act on this only when it is a StoryChunk.
        /// </summary>
        public object                               contextOwner;
        public IDictionary< string, object >        variables;
        IDictionary< string, int >                  _readCounts;
        IDictionary< string, int >                  _sequenceElementIndices;
        /// <summary>
        /// Each entry is one building block call's scope; the last entry is the innermost.
        /// </summary>
        IList< IDictionary< string, object > >      _buildingBlockEvaluationStack;

        public LogicContext () {
            this.variables         = new Dictionary< string, object >();
            this._readCounts       = new Dictionary< string, int    >();
            this._sequenceElementIndices = new Dictionary< string, int    >();
            this._buildingBlockEvaluationStack = new List< IDictionary< string, object > >();
        }

        public LogicContext (object owner) : this() {
            this.contextOwner = owner;
        }
        
        
        public LogicContext Copy () {
            // The copy starts with an empty scope stack, so it carries no in-progress building
            // block parameters or return value.
            LogicContext copy = new LogicContext(this.contextOwner);
            copy.MergeWithVariablesFromDictionary(this.variables);
            copy._readCounts.AddEntriesFromDictionary(this._readCounts);
            copy._sequenceElementIndices.AddEntriesFromDictionary(this._sequenceElementIndices);
            return copy;
        }
        
    	public JToken TokenOfDataAsDiffFrom (LogicContext previousContext) {
            JObject data = new JObject();
            
            // Each section holds the entries DictionaryOfAdditionsFromBase derives against
            // previousContext. The key names here must stay in step with those read back in
            // ApplyDiffFromToken.
            JToken   tokenDiffVars                    = JToken.FromObject(this.variables.DictionaryOfAdditionsFromBase(previousContext.variables));
            data["DiffVariables"]                     = tokenDiffVars;
            
            JToken   tokenDiffReadCounts              = JToken.FromObject(this._readCounts.DictionaryOfAdditionsFromBase(previousContext._readCounts));
            data["DiffReadCounts"]                    = tokenDiffReadCounts;
            
            JToken   tokenDiffSequenceElementIndices  = JToken.FromObject((this._sequenceElementIndices.DictionaryOfAdditionsFromBase(previousContext._sequenceElementIndices)));
            data["DiffSequenceElementIndices"]        = tokenDiffSequenceElementIndices;
            
            return data;
		}
        
        public void ApplyDiffFromToken (JToken diffToken) {
            // Diffs are merged into the existing dictionaries rather than replacing them, so a
            // diff is meant to be applied to the state it was taken against in order to rebuild
            // the later state.
            IDictionary< string, object > diffVariables = diffToken.ChildAsObject < IDictionary< string, object > > ("DiffVariables");
            this.MergeWithVariablesFromDictionary(diffVariables);
            
            IDictionary< string, int >    diffReadCounts = diffToken.ChildAsObject < IDictionary< string, int > > ("DiffReadCounts");
            this._readCounts.AddEntriesFromDictionary(diffReadCounts);

            IDictionary< string, int > diffSEIndices = diffToken.ChildAsObject < IDictionary< string, int > > ("DiffSequenceElementIndices");
            this._sequenceElementIndices.AddEntriesFromDictionary(diffSEIndices);
        }

        public void MergeWithVariablesFromDictionary (IDictionary< string, object > dictionary) {
            this.variables.AddEntriesFromDictionary(dictionary);
        }

        public JToken tokenOfData {
            get {
                JObject data = new JObject();
                data["Variables"] = JToken.FromObject(this.variables);
                // Empty read counts and indices are left out; the setter treats these keys as
                // empty when they are absent.
                if (this._readCounts != null && this._readCounts.Count > 0) {
                    data["ReadCounts"] = JToken.FromObject(this._readCounts);
                }
                if (this._sequenceElementIndices != null && this._sequenceElementIndices.Count > 0) {
                    data["SequenceElementIndices"] = JToken.FromObject(this._sequenceElementIndices);                    
                }
                return data;
            }
            set {
                JToken data            = value;
                // Variables are replaced by the deserialised dictionary, while read counts and
                // indices are copied into fresh Dictionary instances.
                this.variables         = data.ChildAsObject< IDictionary< string, object > >("Variables");
                if (data["ReadCounts"] != null) {
                    IDictionary< string, int > builtinCounts = data.ChildAsObject< IDictionary< string, int > >("ReadCounts");
                    this._readCounts = new Dictionary< string, int >(builtinCounts);
                } else {
                    this._readCounts = new Dictionary< string, int >();
                }
                if (data["SequenceElementIndices"] != null) {
                    IDictionary< string, int > sequenceIndices   = data.ChildAsObject< IDictionary< string, int > >("SequenceElementIndices");
                    this._sequenceElementIndices = new Dictionary< string, int >(sequenceIndices);
                } else {
                    this._sequenceElementIndices = new Dictionary< string, int >();
                }
            }
        }

        public IDictionary< string, int > SequenceElementIndices {
            get {
                return this._sequenceElementIndices;
            }
        }
        public IDictionary< string, int > ReadCounts {
            get {
                return this._readCounts;
            }
        }

        public object GetVariable (string varName) {
            // Building block parameters shadow globals: with a parameter "n" = 2 in scope and a
            // global "n" = 5, GetVariable("n") gives 2. A null stored anywhere counts as absent,
            // and lookup moves on.
            object value = BuildingBlockValueForParamName(varName);
            if (value != null) return value;
            if (this.variables.TryGetValue(varName, out value)) {
                return value;
            }else {
                return null;
            }
        }
        public void SetVariable (string varName, object value) {
            // Every scope that already holds the name is updated, not only the innermost, and the
            // global is written as well. A parameter assignment therefore also creates or
            // overwrites a global of that name, while scopes lacking the name gain nothing.
            for (int i = this._buildingBlockEvaluationStack.Count-1; i >= 0; i--) {
                IDictionary< string, object > scope = this._buildingBlockEvaluationStack[i];
                if (scope.ContainsKey(varName)) {
                    scope[varName] = value;
                }
            }
            this.variables[varName] = value;
        }
        public int GetVariableAsInt (string varName) {
            object value = this.GetVariable(varName);
            if (value != null) {
                // Missing variables read as 0; Convert.ToInt32 also turns true into 1.
                return Convert.ToInt32(value);
            }
            return 0;
        }

        public object BuildingBlockValueForParamName (string paramName) {
            // Searches from innermost to outermost, so a nested call's parameter hides an outer
            // call's parameter of the same name.
            for (int i = this._buildingBlockEvaluationStack.Count-1; i >= 0; i--) {
                object outVal = null;
                if (this._buildingBlockEvaluationStack[i].TryGetValue(paramName, out outVal)) {
                    return outVal;
                }
            }
            return null;
        }

        public void SetBuildingBlockValueForParamName (object val, string paramName) {
            IDictionary< string, object > scopedSlots = null;
            int numberOfScopes = this._buildingBlockEvaluationStack.Count;
            if (numberOfScopes > 0) {
                scopedSlots = this._buildingBlockEvaluationStack[numberOfScopes-1];
                // Writing null removes the entry, so a later read falls through to outer scopes or
                // the globals. With no scope pushed, the write is ignored.
                if (val != null) {
                    scopedSlots[paramName] = val;
                }else {
                    scopedSlots.Remove(paramName);
                }
            }
        }
        
        public void PushBuildingBlockScope () {
            this._buildingBlockEvaluationStack.Add(new Dictionary< string, object >());
        }
        public void PopBuildingBlockScope () {
            int numberOfScopes = this._buildingBlockEvaluationStack.Count;
            if (numberOfScopes > 0) {
                this._buildingBlockEvaluationStack.RemoveAt(numberOfScopes - 1);
            }
        }
        public object ReturnValue {
            get {
                // Reads fall through to outer scopes, so a block that sets no return value yields
                // an enclosing call's "__RETURN__" or null.
                return BuildingBlockValueForParamName("__RETURN__");
            }
            set {
                SetBuildingBlockValueForParamName(value, "__RETURN__");
            }
        }
	}
}
