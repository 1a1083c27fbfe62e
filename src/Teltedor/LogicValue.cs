using System;
using System.Collections.Generic;

namespace Teltedor
{
    // There are 2 types of values that are used inside the game logic,
    // literal values, things like strings and numbers that you type at in the Toolset,
    // and building block values, things like building block names like {{currentRoom.name}}
    // entered in the Toolset.
    // When a value is evaluated, building block values are looked up in the logic context,
    // while literal values are returned as they are.
    public abstract class LogicValue
    {
        public abstract object EvaluateInContext(LogicContext context);

        public bool EvaluateAsBoolInContext(LogicContext context)
        {
            // Convert.ToBoolean accepts bools and numbers, where any non-zero number is true; a
            // string that is not "True" or "False" throws a FormatException.
            return Convert.ToBoolean(this.EvaluateInContext(context));
        }

        public string EvaluateAsStringInContext(LogicContext context)
        {
            object o = this.EvaluateInContext(context);
            if (o == null)
            {
                // A missing variable prints as nothing, so text built from it just leaves a gap.
                return "";
            }
            return o.ToString();
        }

        public static LogicValue CreateWithDefinition(object def)
        {
            // Only dictionaries, strings and numbers map to a value; any other definition, or a
            // dictionary with neither a function nor a building block key, gives null, which
            // callers must handle.
            if(def is Dictionary<string, object>)
            {
                Dictionary<string, object> dictionary = def as Dictionary<string, object>;
                // Function definitions are checked first, so a dictionary that is both a function
                // and has a "buildingBlockValue" key is built as a function.
                if(LogicFunction.DictionaryContainsFunction(dictionary))
                {
                    return LogicFunction.CreateFunctionWithDefinition(dictionary);
                }
                else if(dictionary.ContainsKey("buildingBlockValue"))
                {
                    return new LogicBuildingBlockValue(dictionary["buildingBlockValue"] as string);
                }
            }
            else if(def is string || ObjectIsNumber(def))
            {
                return new LogicLiteralValue(def);
            }
            return null;
        }

        public static bool ObjectIsNumber(object obj)
        {
            // Bool counts here so that true and false in the JSON become literal values.
            return obj is long || obj is double || obj is int || obj is float || obj is bool;
        }
    }

    public class LogicLiteralValue : LogicValue
    {
        private object value;

        public LogicLiteralValue(object val)
        {
            this.value = val;
        }

        public override object EvaluateInContext(LogicContext context)
        {
            return this.value;
        }
    }

    public class LogicBuildingBlockValue : LogicValue
    {
        private string valueName;

        public LogicBuildingBlockValue(string val)
        {
            this.valueName = val;
        }

        public override object EvaluateInContext(LogicContext context)
        {
            return context.BuildingBlockValueForParamName(this.valueName);
        }
    }
}
