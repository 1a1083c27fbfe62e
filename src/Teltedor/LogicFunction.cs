/*
 * Implements the expression functions of story logic as LogicValue subclasses that evaluate
 * against a LogicContext. CreateFunctionWithDefinition turns a definition dictionary into a
 * function, checking the shorthand "get" and "set" keys first, then a named "func" dispatched by
 * CreateFunctionNamed, and otherwise building a building block call. Each function builds its
 * LogicValue operands at construction but evaluates them only when EvaluateInContext runs, so
 * variable reads see current context state. The arithmetic operators produce long, Increment,
 * Decrement and Log10 produce int, and comparisons, Not and HasRead produce bool. Building block
 * calls push a scope on the context, let the owning StoryChunk run the block, and return whatever
 * the block stored as its return value.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Teltedor
{
    public abstract class LogicFunction : LogicValue
    {
        /// <summary>
        /// Set by CreateFunctionNamed for the FlagIsNotSet and HasNotRead variants; BoolReturnValue
        /// applies it, and GetVariableLogicFunction applies it by hand.
        /// </summary>
        protected bool negated;

        public bool BoolReturnValue (bool evaluatedBool) {
            if (this.negated) return ! evaluatedBool;
            return evaluatedBool;
        }
        
        public static LogicFunction CreateFunctionWithDefinition (IDictionary< string, object > dictionary) {
            if (dictionary.ContainsKey("get")) {
                // The shorthand form wraps its single operand in a list to match the
                // positional-parameters constructor.
                return new GetVariableLogicFunction(new List< object > { dictionary["get"] });
            }
            if (dictionary.ContainsKey("set")) {
                return new SetVariableLogicFunction(dictionary["set"] as List< object >);
            }
        
            // "params" is read with the indexer, so any definition reaching this point needs that
            // key, building block calls included.
            object parameters = dictionary["params"];
            if (dictionary.ContainsKey("func")) {
                // Named functions take positional parameters as a list, while building blocks take
                // named parameters as a dictionary.
                return LogicFunction.CreateFunctionNamed(dictionary["func"] as string, parameters as List< object >);
            }else {
                return new BuildingBlockFunction(dictionary["buildingBlock"] as string, parameters as System.Collections.Generic.Dictionary<string, object>);
            }
        }

        public static LogicFunction CreateFunctionNamed (string funcName, List< object > parameters) {
            switch (funcName) {
                case "SetVariable": {
                    return new SetVariableLogicFunction(parameters);
                }
                // FlagIsSet is a plain variable read; truthiness is left to whoever consumes the
                // value.
                case "GetVariable": case "FlagIsSet": {
                    return new GetVariableLogicFunction(parameters);
                }
                case "FlagIsNotSet": {
                    return new GetVariableLogicFunction(parameters){ negated = true };
                }
                case "SetFlag": case "UnsetFlag": {
                    // Both flag names become an assignment of a bool: SetFlag stores true and
                    // UnsetFlag stores false.
                    bool setFlagValue = funcName == "SetFlag";
                    return new SetVariableLogicFunction(new List< object >{ parameters[0], setFlagValue });
                }
                case "HasRead": {
                    return new HasReadLogicFunction(parameters);
                }
                case "HasNotRead": {
                    return new HasReadLogicFunction(parameters){ negated = true };
                }
                case "Increment": {
                    // Decrement reuses the increment function with a step of -1.
                    return new IncrementLogicFunction(parameters,1);
                }
                case "Decrement": {
                    return new IncrementLogicFunction(parameters,-1);
                }
                case "Not": {
                    return new NotLogicFunction(parameters);
                }
                case "Log10": {
                    return new Log10LogicFunction(parameters);
                }
                default: {
                    // Any remaining name is tried against the binary operator table before being
                    // reported; an unknown name yields null.
                    if (BinaryLogicFunction.IsOperatorName(funcName)) {
                        return new BinaryLogicFunction(funcName, parameters);
                    }else {
                        UnityEngine.Debug.LogError("LogicFunction not recognised: " + funcName);
                        return null;
                    }
                }
            }
        }

        public static bool DictionaryContainsFunction (Dictionary< string, object > dictionary) {
            // Lets callers tell a function definition from other dictionaries, using the same four
            // keys CreateFunctionWithDefinition checks.
            return dictionary.ContainsKey("func") || dictionary.ContainsKey("buildingBlock") || dictionary.ContainsKey("get") || dictionary.ContainsKey("set");
        }
    }

    public class GetVariableLogicFunction : LogicFunction
    {
        LogicValue variableNameValue;

        public GetVariableLogicFunction (List< object > parameters) {
            this.variableNameValue = LogicValue.CreateWithDefinition(parameters[0]);
        }

        public override object EvaluateInContext (LogicContext context) {
            // The variable name is itself evaluated, so it can be computed at run time.
            string variableName = this.variableNameValue.EvaluateAsStringInContext(context);
            object outVal = context.GetVariable(variableName);
            if (outVal != null) {
                // Negation is applied only when ObjectIsNumber accepts the value; other values
                // come back unchanged, even for FlagIsNotSet.
                if (ObjectIsNumber(outVal) && this.negated) return ! Convert.ToBoolean(outVal);
                return outVal;
            }else {
                UnityEngine.Debug.LogWarning("GetVariableLogicFunction: Non-existent variable " + variableName + ". Quietly returning zero/false.");
                // A missing variable reads as 0L, or 1L when negated, so FlagIsNotSet on an
                // unknown flag gives 1L.
                if (this.negated) return 1L;
                return 0L;
            }
        }
    }

    public class SetVariableLogicFunction : LogicFunction
    {
        public LogicValue variableNameValue;
        public LogicValue valueToAssign;

        public SetVariableLogicFunction (List< object > parameters) {
            this.variableNameValue = LogicValue.CreateWithDefinition(parameters[0]);
            this.valueToAssign = LogicValue.CreateWithDefinition(parameters[1]);
        }

        public override object EvaluateInContext (LogicContext context) {
            string varName         = this.variableNameValue.EvaluateAsStringInContext(context);
            object value           = this.valueToAssign.EvaluateInContext(context);
            // A value that fails the number check is logged but still stored and returned.
            if (!ObjectIsNumber(value)) {
                UnityEngine.Debug.LogError("Value was expected to be a number: " + value.ToString());
            }
            context.SetVariable(varName, value);
            return value;
        }
    }

    public class HasReadLogicFunction : LogicFunction
    {
        public LogicValue valStitchName;

        public HasReadLogicFunction (List< object > parameters) {
            this.valStitchName = LogicValue.CreateWithDefinition(parameters[0]);
        }

        public override object EvaluateInContext (LogicContext context) {
            string stitchName = this.valStitchName.EvaluateAsStringInContext(context);
            bool isRead = false;
            // Only a StoryChunk owner can answer; for any other owner the stitch counts as unread,
            // so HasNotRead then returns true.
            if (context.contextOwner != null) {
                StoryChunk chunk = context.contextOwner as StoryChunk;
                if (chunk != null) {
                    isRead = chunk.HasReadStitchNamed(stitchName);
                }
            }
            return this.BoolReturnValue(isRead);
        }
    }

    public class BinaryLogicFunction : LogicFunction
    {
        enum Operator {
            And,
            Or,
            Equals,
            NotEquals,
            GreaterThan,
            GreaterThanOrEqualTo,
            LessThan,
            LessThanOrEqualTo,
            Add,
            Subtract,
            Multiply,
            Divide,
            Mod,
        }
        static Dictionary< string, Operator > operatorNames;
        Operator op;
        LogicValue value1;
        LogicValue value2;

        /// <summary>
        /// The static map is filled once before the type is first used and backs both
        /// IsOperatorName and the constructor lookup.
        /// </summary>
        static BinaryLogicFunction () {
            Dictionary< string, Operator > ops = new Dictionary< string, Operator>();
            ops.Add("And" , Operator.And);
            ops.Add("Or"  , Operator.Or);
            ops.Add("Equals", Operator.Equals);
            ops.Add("NotEquals", Operator.NotEquals);
            ops.Add("GreaterThan", Operator.GreaterThan);
            ops.Add("GreaterThanOrEqualTo", Operator.GreaterThanOrEqualTo);
            ops.Add("LessThan", Operator.LessThan);
            ops.Add("LessThanOrEqualTo", Operator.LessThanOrEqualTo);
            ops.Add("Add" , Operator.Add);
            ops.Add("Subtract",  Operator.Subtract);
            ops.Add("Multiply",  Operator.Multiply);
            ops.Add("Divide" , Operator.Divide);
            ops.Add("Mod" , Operator.Mod);
            operatorNames = ops;
        }

        public BinaryLogicFunction (string funcName, List< object > parameters) {
            // The indexer requires a known name; CreateFunctionNamed checks IsOperatorName before
            // calling this.
            this.op = operatorNames[funcName];
            this.value1 = LogicValue.CreateWithDefinition(parameters[0]);
            this.value2 = LogicValue.CreateWithDefinition(parameters[1]);
        }

        public static bool IsOperatorName (string operatorName) {
            return BinaryLogicFunction.operatorNames.ContainsKey(operatorName);
        }

        public override object EvaluateInContext (LogicContext context) {
            object v1 = this.value1.EvaluateInContext(context);
            object v2 = this.value2.EvaluateInContext(context);
            // A missing operand is logged and counts as 0 rather than stopping evaluation.
            long   val1 = 0;
            long   val2 = 0;
            if (v1 == null) {
                UnityEngine.Debug.LogError("Argument to binary logic function don't exist");
            }else {
                // Every operand is converted to long, so comparison and arithmetic are
                // integer-only. Convert.ToInt64 rounds doubles to the nearest integer with halves
                // going to the even one, so 2.7 becomes 3 and 2.5 becomes 2; true becomes 1.
                val1 = Convert.ToInt64(v1);
            }
            if (v2 == null) {
                UnityEngine.Debug.LogError("Argument to binary logic function don't exist");
            }else {
                val2 = Convert.ToInt64(v2);
            }
            if (this.op == Operator.Equals || this.op == Operator.NotEquals) {
                bool equalResult = val1 == val2;
                return this.op == Operator.NotEquals ? !equalResult : equalResult;
            }else if (this.op == Operator.And || this.op == Operator.Or) {
                // Any non-zero value is true, so And(2, -1) is true and Or(0, 0) is false.
                bool bVal1 = val1 != 0 ? true : false;
                bool bVal2 = val2 != 0 ? true : false;
                if (this.op == Operator.And) {
                    return bVal1 && bVal2;
                }else {
                    return bVal1 || bVal2;
                }
            }else if (this.op == Operator.GreaterThan || this.op == Operator.GreaterThanOrEqualTo || this.op == Operator.LessThan || this.op == Operator.LessThanOrEqualTo) {
                if (this.op == Operator.GreaterThan) {
                    return val1 > val2;
                }else if (this.op == Operator.GreaterThanOrEqualTo) {
                    return val1 >= val2;
                }else if (this.op == Operator.LessThan) {
                    return val1 < val2;
                }else if (this.op == Operator.LessThanOrEqualTo) {
                    return val1 <= val2;
                }
            }else {
                if (this.op == Operator.Add) {
                    return (val1 + val2);
                }else if (this.op == Operator.Subtract) {
                    return (val1 - val2);
                }else if (this.op == Operator.Multiply) {
                    return (val1 * val2);
                }else if (this.op == Operator.Divide) {
                    // Long division truncates toward zero: 7 / 2 gives 3, -7 / 2 gives -3, and -7
                    // % 2 gives -1.
                    return (val1 / val2);
                }else if (this.op == Operator.Mod) {
                    return (val1 % val2);
                }
            }
            // Every Operator value has a branch above, so this line runs only if the enum grows
            // without a matching branch.
            UnityEngine.Debug.LogError("Operator not found?");
            return 0;
        }
    }

    public class IncrementLogicFunction : LogicFunction
    {
        LogicValue variableNameValue;
        int        incValue;

        public IncrementLogicFunction (List< object > parameters, int amount) {
            this.variableNameValue = LogicValue.CreateWithDefinition(parameters[0]);
            this.incValue = amount;
        }

        public override object EvaluateInContext (LogicContext context) {
            string varName        = this.variableNameValue.EvaluateAsStringInContext(context);
            // A missing variable counts as 0, so Increment on an unknown "coins" stores 1.
            int    valInst        = context.GetVariableAsInt(varName);
            valInst += this.incValue;
            // Stores an int, which GetVariableAsInt converts again on the next read.
            context.SetVariable(varName, valInst);
            return valInst;
        }
    }

    public class Log10LogicFunction : LogicFunction
    {
        LogicValue value;

        public Log10LogicFunction (List< object > parameters) {
            this.value = LogicValue.CreateWithDefinition(parameters[0]);
        }

        public override object EvaluateInContext (LogicContext context) {
            object evaluatedValue = this.value.EvaluateInContext(context);
            float  floatVal       = 0;
            if (evaluatedValue == null) {
                UnityEngine.Debug.LogError("Argument to binary logic function don't exist");
            }else {
                // Conversion to float goes through Utils.Convert.ChangeType rather than a cast, so
                // boxed values of other numeric types are accepted.
                floatVal = Utils.Convert.ChangeType< float >(evaluatedValue);
            }
            // Returns the floor of the base-10 logarithm: 250 gives 2, 1000 gives 3 and 9 gives 0.
            return UnityEngine.Mathf.FloorToInt(UnityEngine.Mathf.Log10(floatVal));
        }
    }

    public class NotLogicFunction : LogicFunction
    {
        LogicValue value;

        public NotLogicFunction (List< object > parameters) {
            this.value = LogicValue.CreateWithDefinition(parameters[0]);
        }

        public override object EvaluateInContext (LogicContext context) {
            // Defers truthiness to EvaluateAsBoolInContext and negates the result.
            return ! this.value.EvaluateAsBoolInContext(context);
        }
    }


    public class BuildingBlockFunction : LogicFunction
    {
        string                       buildingBlockName;
        Dictionary< string, LogicValue > parameters;

        public BuildingBlockFunction (string buildingBlockName, Dictionary<string, object> parameters) : base() {
            this.buildingBlockName = buildingBlockName;
            // Parameter definitions are built once here, and their values are evaluated afresh on
            // every call.
            this.parameters = new Dictionary<string, LogicValue>(parameters.Count);
            foreach (KeyValuePair< string, object > pair in parameters) {
                this.parameters[pair.Key] = LogicValue.CreateWithDefinition(pair.Value);
            }
        }

        public override object EvaluateInContext(LogicContext context) {
            // Arguments are evaluated before the new scope is pushed, so an argument expression
            // naming a parameter sees the caller's value, not the one being passed.
            Dictionary< string, object > evaluatedParams = new Dictionary<string, object>();
            foreach (KeyValuePair< string, LogicValue > pair in this.parameters) {
                string     paramName   = pair.Key;
                LogicValue paramLogicValue = pair.Value;
                object     paramValue  = paramLogicValue.EvaluateInContext(context);
                evaluatedParams[paramName] = paramValue;
            }
            context.PushBuildingBlockScope();
            foreach (KeyValuePair< string, object > pair in evaluatedParams) {
                // A null argument removes the slot rather than setting it, so inside the block
                // that name falls back to outer scopes or globals.
                context.SetBuildingBlockValueForParamName(pair.Value, pair.Key);
            }

            // Only the owning chunk can run the block; any ReturnContentElement it evaluates
            // writes into the scope pushed above.
            if (context.contextOwner != null) {
                (context.contextOwner as StoryChunk).EvaluateBuildingBlock(buildingBlockName);
            }
            // The return value must be read before the pop, since it lives in the popped scope. If
            // the block set none, an outer scope's value or null comes back.
            object returnValue = context.ReturnValue;
            context.PopBuildingBlockScope();

            return returnValue;
        }
    }
}
