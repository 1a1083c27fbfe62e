using System.Collections.Generic;

namespace Teltedor
{
    /// <summary>
    /// Common base of knots and stitches: a named node of the story tree with its parent knot and
    /// its full path from the root, written ":knot:stitch" (the root knot has no name and an empty
    /// path).
    /// </summary>
    public abstract class BaseStitch
    {
        /// The character that separates the names in a path; a path starting with it is global.
        private const char kPathSeparator = ':';

        private string _fullName;
        private Knot _parent;
        private Story _story;

        /// The path from the root, e.g. ":knot:stitch"; read counts are kept under this key.
        public string fullName { get { return _fullName; } }

        /// The knot that holds this node (null for the root knot).
        public Knot parent { get { return _parent; } }

        public Story story { get { return _story; } }

        protected BaseStitch(string name, Knot parent, Story story)
        {
            _parent = parent;
            _story = story;
            if (parent == null)
            {
                _fullName = name == null ? "" : kPathSeparator + name;
            }
            else
            {
                _fullName = parent.fullName + kPathSeparator + name;
            }
        }

        /// The leaf stitch the story enters when it is sent to this node.
        public abstract Stitch FirstStitch { get; }

        /// <summary>
        /// A definition holding "stitches" or "initial" is a knot; anything else (a dictionary with
        /// "content", or the bare content itself) is a stitch.
        /// </summary>
        public static BaseStitch CreateStitch(string name, object definition, Knot parent)
        {
            Dictionary<string, object> dictionary = definition as Dictionary<string, object>;
            if (dictionary != null && (dictionary.ContainsKey("stitches") || dictionary.ContainsKey("initial")))
            {
                return new Knot(definition, name, parent);
            }
            return new Stitch(definition, name, parent);
        }

        /// <summary>
        /// ":a:b" is global (resolved from the root); "a:b" is relative.
        /// </summary>
        public static bool StitchPathIsGlobal(string path)
        {
            return path.Length > 0 && path[0] == kPathSeparator;
        }

        /// <summary>
        /// The first name of the path: "a" for ":a:b" and for "a:b".
        /// </summary>
        public static string FirstStitchPathComponent(string path)
        {
            string relativePath = StitchPathIsGlobal(path) ? path.Substring(1) : path;
            int separatorIndex = relativePath.IndexOf(kPathSeparator);
            return separatorIndex < 0 ? relativePath : relativePath.Substring(0, separatorIndex);
        }

        /// <summary>
        /// The rest of the path after its first name, relative to that node: "b:c" for ":a:b:c";
        /// null when the path has a single name.
        /// </summary>
        public static string TailStitchPath(string path)
        {
            string relativePath = StitchPathIsGlobal(path) ? path.Substring(1) : path;
            int separatorIndex = relativePath.IndexOf(kPathSeparator);
            if (separatorIndex < 0 || separatorIndex == relativePath.Length - 1)
            {
                return null;
            }
            return relativePath.Substring(separatorIndex + 1);
        }
    }
}
