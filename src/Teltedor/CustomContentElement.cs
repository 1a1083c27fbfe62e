/*
 * Defines the content elements a story definition is turned into, each evaluated against a
 * StoryChunk by EvaluateInChunk. They cover custom content built from a registered runtime type,
 * building block parameter values, return values, function output, and sequences or cycles.
 * Elements holding nested definitions build their children through
 * ContentElement.CreateWithDefinition at construction time; BuildingBlockValueContentElement
 * instead builds from the current parameter value on every evaluation. Sequences keep no position
 * themselves: the chunk stores it under an id drawn from a static namespace and counter, so ids
 * depend on BeginNamespace and on the order elements are constructed.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Teltedor
{
    public class CustomContentElement : ContentElement
    {
        public string                       customContentClassName { get; protected set; }
        public Dictionary< string, object > userDictionary;
        /// <summary>
        /// Shared by all instances and created on first registration, so it is null until
        /// RegisterCustomClass has run at least once.
        /// </summary>
        static Dictionary< string, Type >   registeredCustomClasses;

        public static void RegisterCustomClass (string className, Type runtimeClassType) {
            if (registeredCustomClasses == null) {
                registeredCustomClasses = new Dictionary< string, Type >();
            }
            // Keys carry a "Content" suffix: registering "Map" stores the type under "MapContent",
            // so a definition's storyCustomContentClass must name "MapContent" to find it.
            // Registering the same name again replaces the stored type.
            string compiledName = className + "Content";
            registeredCustomClasses[compiledName] = runtimeClassType;
        }

        public CustomContentElement (IDictionary< string, object > dictionary) {
            this.customContentClassName = dictionary["storyCustomContentClass"] as string;

            // The indexer requires the class to be registered under this exact key before the
            // definition is loaded.
            Type customContentType = registeredCustomClasses[this.customContentClassName]; // Do nothing with it though :-/

            Dictionary< string, object > userDictionarySrc = dictionary["dictionary"] as Dictionary< string, object >;
            this.userDictionary = new Dictionary< string, object >();
            foreach (KeyValuePair< string, object > pair in userDictionarySrc) {
                object v = pair.Value;
                // Primitive JSON values are stored as they are; anything else is offered to
                // CreateWithDefinition and kept raw when it is not a recognised content
                // definition.
                if (v is string || v is int || v is float || v is double || v is long || v is bool) {
                    this.userDictionary[pair.Key] = v;
                }else {
                    ContentElement element = ContentElement.CreateWithDefinition(v);
                    if (element != null) {
                        this.userDictionary[pair.Key] = element;
                    } else {
                        this.userDictionary[pair.Key] = v;
                    }
                }
            }
        }

        public override void EvaluateInChunk (StoryChunk chunk) {
            Type customContentType;
            // Unlike the constructor, evaluation tolerates an unregistered name and simply appends
            // nothing.
            if (!registeredCustomClasses.TryGetValue(this.customContentClassName, out customContentType)) {
                return;
            }
            object[]              activatorArgs  = { this.userDictionary };
            // A fresh instance is created on every evaluation, with the converted user dictionary
            // as the single constructor argument. The registered type therefore needs a
            // constructor accepting that dictionary and must implement IStoryCustomContent.
            IStoryCustomContent   customContent  = (IStoryCustomContent) Activator.CreateInstance(customContentType, activatorArgs);
            chunk.AppendCustomContent(customContent);
        }
    }


    public class BuildingBlockValueContentElement : ContentElement
    {
        string valueName;

        public BuildingBlockValueContentElement (IDictionary< string, object > def) {
            valueName = def["buildingBlockValue"] as string;
        }

        public override void EvaluateInChunk (StoryChunk chunk) {
            // The parameter value is looked up at evaluation time in the logic context's building
            // block scopes, innermost first, and turned into a new element each time. The same
            // element therefore renders whatever argument the current building block call was
            // given.
            ContentElement value = ContentElement.CreateWithDefinition(chunk.logicContext.BuildingBlockValueForParamName(this.valueName));
            value.EvaluateInChunk(chunk);
        }
    }


    public class ReturnContentElement : ContentElement
    {
        LogicValue valueToReturn;

        public ReturnContentElement (IDictionary< string, object > def) {
            this.valueToReturn = LogicValue.CreateWithDefinition(def["return"]);
        }

        public override void EvaluateInChunk (StoryChunk chunk) {
            // Stores the result in the "__RETURN__" slot of the innermost building block scope,
            // where BuildingBlockFunction reads it after the block finishes; with no scope pushed,
            // the value is dropped.
            chunk.logicContext.ReturnValue = valueToReturn.EvaluateInContext(chunk.logicContext);
        }
    }


    public class FunctionContentElement : ContentElement
    {
        public LogicFunction contentFunction;

        public FunctionContentElement (IDictionary< string, object > def) {
            this.contentFunction = LogicFunction.CreateFunctionWithDefinition(def);
        }

        public override void EvaluateInChunk (StoryChunk chunk) {
            string funcOutput = this.contentFunction.EvaluateAsStringInContext(chunk.logicContext);
            chunk.AppendString(funcOutput);
        }
    }


    public class SequenceContentElement : ContentElement
    {
        public enum Type
        {
            Sequence,
            Cycle,
        }

        public List< ContentElement > contentElements;
        public Type                   sequenceType;
        public string                 sequenceUniqueId;
        static int                    sequenceUniqueIdNamespaceCounter = 0;
        static string                 sequenceUniqueIdNamespace            = null;

        public SequenceContentElement (List< object > array, Type sequenceType) {
            this.contentElements = new List< ContentElement >();
            foreach (object element in array) {
                ContentElement contentElement = ContentElement.CreateWithDefinition(element);
                if (contentElement != null) {
                    this.contentElements.Add(contentElement);
                } else {
                    // Unsupported entries are logged and left out, so indices into contentElements
                    // count only the elements that were built.
                    UnityEngine.Debug.LogError("Error: Unsupported content: " + element.ToString());
                }
            }
            this.sequenceType = sequenceType;
            // The id joins the current static namespace and counter, e.g. namespace "__BB:greet"
            // with counter 0 gives "__BB:greet0". Building the same definitions in the same order
            // reproduces the same ids, which the chunk uses to find a saved position.
            this.sequenceUniqueId = SequenceContentElement.NextSequenceUniqueId();
        }

        public override void EvaluateInChunk (StoryChunk chunk) {
            // The chunk stores the index of the next element to show, so successive evaluations
            // count 0, 1, 2 and so on per sequence id.
            int i = chunk.SequenceIndexForSequenceId(this.sequenceUniqueId);
            // End of sequence behaviors. Default behavior is to pick the last element in the list
            // to exhaust the sequence.
            if (this.sequenceType == Type.Sequence) {
                // With three elements the stored counts go 0, 1, 2, 3; from then on 3 is clamped
                // to 2, the last element repeats, and 3 is stored again. The list must not be
                // empty.
                if (i >= this.contentElements.Count) {
                    i = this.contentElements.Count - 1;
                }
            }else if (this.sequenceType == Type.Cycle) {
                // With three elements a stored 3 wraps to 0. Because the wrapped index is what
                // gets incremented and stored, the stored value stays between 1 and the element
                // count.
                i %= this.contentElements.Count;
            }
            this.contentElements[i].EvaluateInChunk(chunk);
            i++;
            chunk.SetSequenceIndexForSequenceId(i, this.sequenceUniqueId);
        }

        public static void ResetSequenceUniqueIds () {
            // Only the counter is reset; the current namespace is kept.
            SequenceContentElement.sequenceUniqueIdNamespaceCounter = 0;
        }

        public static string NextSequenceUniqueId () {
            // With no namespace set, the concatenation yields the bare counter, such as "0".
            if (sequenceUniqueIdNamespace == null) UnityEngine.Debug.LogError("All sequences should have a namespace");
            int n = sequenceUniqueIdNamespaceCounter;
            sequenceUniqueIdNamespaceCounter++;
            return sequenceUniqueIdNamespace + n;
        }
        public static void BeginNamespace (string namespaceStr) {
            // Starting a namespace restarts numbering at zero, so ids are distinct only within one
            // namespace between BeginNamespace and EndNamespace.
            sequenceUniqueIdNamespace = namespaceStr;
            sequenceUniqueIdNamespaceCounter = 0;
        }
        public static void EndNamespace () {
            if (sequenceUniqueIdNamespace == null) UnityEngine.Debug.LogError("Sequence namespace expected to be non-nil");
            sequenceUniqueIdNamespace = null;
        }
    }
}
