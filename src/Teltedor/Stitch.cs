using System.Collections.Generic;
using UnityEngine;

namespace Teltedor
{
    // Each Story consists of Knots, which contain one or more Stitches.
    // The Stitch is where the story's content is actually declared
    // (the knot is primarily a container to organise stitches).
    // The content of a Stitch is contained in its content element, created from the stitch's definition.
    public class Stitch : BaseStitch
    {
        public ContentElement content;
        
        public Stitch(object definition, string name, Knot parent) : base(name, parent, parent.story)
        {
            if(definition is Dictionary<string, object>)
            {
                // Normal content format (dictionary containing 'content' key).
                Dictionary<string, object> properties = definition as Dictionary<string, object>;
                
                // A stitch with no "content" key gets an empty list, so content is never null for
                // dictionary definitions.
                object contentDef = properties.GetOrDefault("content");
                if(contentDef == null)
                {
                    contentDef = new List<object>();
                }
                
                // Content is parsed between Begin and End so that sequence elements inside get IDs
                // scoped to this stitch's full name; the pair must stay balanced or later stitches
                // inherit the wrong namespace.
                SequenceContentElement.BeginNamespace(this.fullName);
                this.content = ContentElement.CreateWithDefinition(contentDef);
                SequenceContentElement.EndNamespace();
            }
            else
            {
                // Shorthand content format - single directly contained array specifying the content of the stitch.
                SequenceContentElement.BeginNamespace(this.fullName);
                this.content = ContentElement.CreateWithDefinition(definition);
                SequenceContentElement.EndNamespace();
            }
        }

        public override Stitch FirstStitch
        {
            get
            {
                return this;
            }
        }

        // Returns a dictionary of all variables in scope for this stitch.
        public Dictionary<string, object> AllVariableDeclarations
        {
            get
            {
                Dictionary<string, object> dict = new Dictionary<string, object>();

                // Walks from the direct parent up to the root, so a stitch sees every enclosing
                // knot's declarations. If two ancestors declare the same name, the nearer one
                // shadows the outer one.
                for (Knot ancestor = this.parent; ancestor != null; ancestor = ancestor.parent)
                {
                    foreach (KeyValuePair<string, object> pair in ancestor.variableDeclarations)
                    {
                        if (!dict.ContainsKey(pair.Key))
                        {
                            dict.Add(pair.Key, pair.Value);
                        }
                    }
                }

                return dict;
            }
        }
    }
}
