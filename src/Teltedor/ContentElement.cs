// Story file format (JSON, read by Story.Awake as plain dictionaries, lists, strings, numbers, bools):
//   knot    {"initial": "name of first child", "variables": {name: value}, "stitches": {name: knot or stitch},
//            "buildingBlocks": {name: content}}. The root may use "indexed-content": {"ranges": {name: "byteStart byteLength"}}
//            instead of "stitches", the stitch definitions then being read from Story.indexedContentText.
//            Every knot needs a "variables" object (it may be empty); a name is declared at one level only.
//   stitch  {"content": content}; a stitch read from indexed content may also be the bare content.
//   paths   ":knot:stitch" from the root; "stitch" or "knot:stitch" searched from the current knot outward.
//   content
//     "text"                                            text, added to the chunk (numbers and bools are written as text)
//     [content, ...]                                    in order, up to a divert
//     {"divert": path}                                  carry on at that stitch within the same chunk
//     {"option": "title", "linkPath": path, "userInfo": {...}}   a choice for the player (userInfo optional)
//     {"if": logic value, "then": content, "else": content}     "then" and "else" optional
//     {"action": name, "userInfo": {key: value}}        calls Story.TriggerAction(name, userInfo) (userInfo optional)
//     {"sequence": [content, ...]} / {"cycle": [content, ...]}  one element per visit
//     {"buildingBlockValue": param}, {"return": logic value}, {"storyCustomContentClass": "NameContent", "dictionary": {...}}
//     a logic function ({"get": name}, {"set": [name, value]}, {"func": Name, "params": [...]},
//     {"buildingBlock": name, "params": {...}}): its value is added as text; {"return": {"set": [...]}} sets silently.
//   logic value: a string, number or bool literal, {"buildingBlockValue": param} or a logic function.
using System.Collections.Generic;
using UnityEngine;

namespace Teltedor
{
    /// <summary>
    /// One piece of a stitch's content, evaluated into a chunk each time the stitch is visited.
    /// </summary>
    public abstract class ContentElement
    {
        public abstract void EvaluateInChunk(StoryChunk chunk);

        /// <summary>
        /// Builds the element for a content definition, or returns null when the definition is not
        /// content.
        /// </summary>
        public static ContentElement CreateWithDefinition(object def)
        {
            if (def is string || LogicValue.ObjectIsNumber(def))
            {
                return new TextContentElement(def);
            }

            List<object> list = def as List<object>;
            if (list != null)
            {
                return new ListContentElement(list);
            }

            Dictionary<string, object> dictionary = def as Dictionary<string, object>;
            if (dictionary == null)
            {
                return null;
            }
            if (dictionary.ContainsKey("storyCustomContentClass"))
            {
                return new CustomContentElement(dictionary);
            }
            if (dictionary.ContainsKey("buildingBlockValue"))
            {
                return new BuildingBlockValueContentElement(dictionary);
            }
            if (dictionary.ContainsKey("return"))
            {
                return new ReturnContentElement(dictionary);
            }
            if (dictionary.ContainsKey("divert"))
            {
                return new DivertContentElement(dictionary);
            }
            if (dictionary.ContainsKey("option"))
            {
                return new OptionContentElement(dictionary);
            }
            if (dictionary.ContainsKey("if"))
            {
                return new ConditionalContentElement(dictionary);
            }
            if (dictionary.ContainsKey("action"))
            {
                return new ActionContentElement(dictionary);
            }
            if (dictionary.ContainsKey("sequence"))
            {
                return new SequenceContentElement(dictionary["sequence"] as List<object>, SequenceContentElement.Type.Sequence);
            }
            if (dictionary.ContainsKey("cycle"))
            {
                return new SequenceContentElement(dictionary["cycle"] as List<object>, SequenceContentElement.Type.Cycle);
            }
            if (LogicFunction.DictionaryContainsFunction(dictionary))
            {
                return new FunctionContentElement(dictionary);
            }
            return null;
        }
    }

    /// <summary>
    /// Text added to the chunk's running string.
    /// </summary>
    public class TextContentElement : ContentElement
    {
        private string _text;

        public TextContentElement(object value)
        {
            _text = value.ToString();
        }

        public override void EvaluateInChunk(StoryChunk chunk)
        {
            chunk.AppendString(_text);
        }
    }

    /// <summary>
    /// Elements evaluated in order; a divert stops the rest of the list.
    /// </summary>
    public class ListContentElement : ContentElement
    {
        private List<ContentElement> _elements = new List<ContentElement>();

        public ListContentElement(List<object> definitions)
        {
            foreach (object definition in definitions)
            {
                ContentElement element = ContentElement.CreateWithDefinition(definition);
                if (element != null)
                {
                    _elements.Add(element);
                }
                else
                {
                    Debug.LogError("Error: Unsupported content: " + definition);
                }
            }
        }

        public override void EvaluateInChunk(StoryChunk chunk)
        {
            foreach (ContentElement element in _elements)
            {
                element.EvaluateInChunk(chunk);
                if (chunk.ShouldBreakForDivert)
                {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Moves the chunk on to another stitch; the chunk then runs that stitch's content.
    /// </summary>
    public class DivertContentElement : ContentElement
    {
        private string _targetPath;

        public DivertContentElement(IDictionary<string, object> def)
        {
            _targetPath = def["divert"] as string;
        }

        public override void EvaluateInChunk(StoryChunk chunk)
        {
            BaseStitch target = chunk.FindStitch(_targetPath);
            if (target == null)
            {
                Debug.LogError("Could not divert to '" + _targetPath + "' because that stitch could not be found");
                return;
            }
            chunk.SetStitch(target.FirstStitch);
            chunk.ShouldBreakForDivert = true;
        }
    }

    /// <summary>
    /// Offers the player a choice; the option's link is the full path of the stitch it leads to.
    /// </summary>
    public class OptionContentElement : ContentElement
    {
        private string _title;
        private string _linkPath;
        private Dictionary<string, object> _userInfo;

        public OptionContentElement(IDictionary<string, object> def)
        {
            _title = def["option"] as string;
            _linkPath = def.GetOrDefault("linkPath") as string;
            _userInfo = def.GetOrDefault("userInfo") as Dictionary<string, object>;
        }

        public override void EvaluateInChunk(StoryChunk chunk)
        {
            BaseStitch target = chunk.FindStitch(_linkPath);
            if (target == null)
            {
                Debug.LogError("Option '" + _title + "' links to '" + _linkPath + "', which could not be found");
                return;
            }
            StoryOption option = new StoryOption(_title, target.fullName);
            option.userInfo = _userInfo;
            chunk.AppendOption(option);
        }
    }

    /// <summary>
    /// Evaluates "then" when the condition holds, otherwise "else".
    /// </summary>
    public class ConditionalContentElement : ContentElement
    {
        private LogicValue _condition;
        private ContentElement _then;
        private ContentElement _else;

        public ConditionalContentElement(IDictionary<string, object> def)
        {
            _condition = LogicValue.CreateWithDefinition(def["if"]);
            _then = ContentElement.CreateWithDefinition(def.GetOrDefault("then"));
            _else = ContentElement.CreateWithDefinition(def.GetOrDefault("else"));
        }

        public override void EvaluateInChunk(StoryChunk chunk)
        {
            ContentElement branch = _condition.EvaluateAsBoolInContext(chunk.logicContext) ? _then : _else;
            if (branch != null)
            {
                branch.EvaluateInChunk(chunk);
            }
        }
    }

    /// <summary>
    /// Tells the game to act: calls the story's delegates registered for the action name with the
    /// arguments. A silent (peek) chunk triggers nothing.
    /// </summary>
    public class ActionContentElement : ContentElement
    {
        private string _actionName;
        private Dictionary<string, object> _userInfo;

        public ActionContentElement(IDictionary<string, object> def)
        {
            _actionName = def["action"] as string;
            _userInfo = def.GetOrDefault("userInfo") as Dictionary<string, object>;
        }

        public override void EvaluateInChunk(StoryChunk chunk)
        {
            if (chunk.silent)
            {
                return;
            }
            Dictionary<string, object> userInfo = _userInfo != null ? new Dictionary<string, object>(_userInfo) : new Dictionary<string, object>();
            chunk.parent.TriggerAction(_actionName, userInfo);
        }
    }
}
