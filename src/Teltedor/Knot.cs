/*
 * Models a knot: a named stitch that owns child stitches, optional building blocks and variable
 * declarations, and resolves stitch paths through its nesting. Child stitches are either built all
 * at once from a "stitches" map or loaded lazily. In the lazy case an "indexed-content" map gives
 * each stitch a byte range in a text asset, and StitchNamed decodes and parses that slice on first
 * request, caching it in the same stitches dictionary. Path lookups descend through child knots,
 * while global paths and failed relative lookups climb through parent knots, so the root knot is
 * the final authority. Building blocks are built once per knot, each under its own sequence id
 * namespace.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace Teltedor
{
    public class Knot : BaseStitch
    {
        /// <summary>
        /// Left null when the definition has no "variables" key.
        /// </summary>
        public Dictionary< string, object >                       variableDeclarations;
        Dictionary< string, BaseStitch >                          stitches;
        Dictionary< string, ContentElement >                      buildingBlocks;
        string                                                    firstStitchName;
        /// <summary>
        /// Maps stitch names to "start length" strings; non-null only for knots loaded from indexed
        /// content.
        /// </summary>
        Dictionary< string, object >                              indexedStitchRanges;
        UnityEngine.TextAsset                                     indexedContentText;

        void CommonInit (Dictionary< string, object > knotDictionary, UnityEngine.TextAsset indexedContentText) {
            this.indexedContentText = indexedContentText;
            if (knotDictionary.ContainsKey("variables")) {
                this.variableDeclarations = knotDictionary["variables"] as Dictionary< string, object >;
            }

            // Created even for indexed knots, where it serves as the cache of stitches already
            // loaded.
            this.stitches = new Dictionary< string, BaseStitch >();

            if (knotDictionary.ContainsKey("stitches")) {
                CreateAllStitchesFromDictionary(knotDictionary["stitches"] as Dictionary< string, object >);
            }
            else if (knotDictionary.ContainsKey("indexed-content")) {
                Dictionary< string, object > indexedContentDict = knotDictionary["indexed-content"] as Dictionary< string, object >;
                this.indexedStitchRanges = indexedContentDict["ranges"] as Dictionary< string, object >;
            }
            else {
                UnityEngine.Debug.LogError("Expected stitches or indexed-content in json!");
            }

            // "initial" is read with the indexer, so every knot definition has to carry that key;
            // its value may still be null, which FirstStitch reports.
            this.firstStitchName = knotDictionary["initial"] as string;

            if (knotDictionary.ContainsKey("buildingBlocks")) {
                CreateBuildingBlocksFromDictionary(knotDictionary["buildingBlocks"] as Dictionary< string, object >);
            }
        }

        /// <summary>
        /// The root knot has no name or parent and is the only knot handed the indexed content
        /// asset.
        /// </summary>
        public Knot (Dictionary<string, object> knotDictionary, UnityEngine.TextAsset indexedContentText, Story story) : base(null, null, story) {
            this.CommonInit(knotDictionary, indexedContentText);
        }

        /// <summary>
        /// Nested knots share their parent's story and get no content asset.
        /// </summary>
        public Knot (object definition, string name, Knot parent) : base(name, parent, parent.story) {
            this.CommonInit(definition as Dictionary< string, object >, null);
        }

        void CreateAllStitchesFromDictionary (Dictionary< string, object > dictionary) {
            foreach (KeyValuePair< string, object > pair in dictionary) {
                string stitchName = pair.Key;
                Dictionary< string, object > stitchDef = pair.Value as Dictionary< string, object >;
                this.stitches[stitchName] = BaseStitch.CreateStitch(stitchName, stitchDef, this);
            }
        }

        void CreateBuildingBlocksFromDictionary (Dictionary< string, object > buildingBlocksDict) {
            this.buildingBlocks = new Dictionary< string, ContentElement >();
            foreach (KeyValuePair< string, object > pair in buildingBlocksDict) {
                string buildingBlockName = pair.Key;
                object buildingBlockDef  = pair.Value;
                // Each block gets its own namespace, so a sequence inside block "greet" gets ids
                // "__BB:greet0", "__BB:greet1" and so on. These ids do not depend on the order in
                // which blocks are visited or on what other blocks contain.
                SequenceContentElement.BeginNamespace("__BB:" + buildingBlockName);
                ContentElement buildingBlockElement = ContentElement.CreateWithDefinition(buildingBlockDef);
                this.buildingBlocks[buildingBlockName] = buildingBlockElement;
                SequenceContentElement.EndNamespace();
            }
        }

        public override Stitch FirstStitch {
            get {
                if (this.firstStitchName != null) {
                    BaseStitch subStitch = StitchNamed(this.firstStitchName);
                    if (subStitch != null) {
                        // Recurses because the initial child may itself be a knot; descent
                        // continues until a plain Stitch answers.
                        return subStitch.FirstStitch;
                    }
                    UnityEngine.Debug.LogError("Error: initial stitch " + this.firstStitchName + " for knot " + this.fullName + " not found.");
                }else {
                    UnityEngine.Debug.LogError("Error: knot '" + this.fullName + "' has no initial stitch");
                }

                return null;
            }
        }
        public BaseStitch StitchNamed (string stitchName) {
            BaseStitch stitch = null;
            // Cached or eagerly built stitches are returned first, so each indexed stitch is
            // decoded at most once per knot.
            if (this.stitches.TryGetValue(stitchName, out stitch)) {
                return stitch;
            }
            string stitchContentRange = "";
            object outVal = null;
            if (this.indexedStitchRanges == null || ! this.indexedStitchRanges.TryGetValue(stitchName, out outVal)) return null;
            stitchContentRange = outVal as string;
            // A range of "120 45" decodes the 45 bytes starting at byte offset 120 of the asset as
            // UTF-8 and parses them as one stitch definition.
            string[]  rangeComponents  = stitchContentRange.Split(' ');
            int       startIndex       = Convert.ToInt32(rangeComponents[0]);
            int       numCharsToRead   = Convert.ToInt32(rangeComponents[1]);
            byte[]    contentBytes     = this.indexedContentText.bytes;
            string    contentString    = new UTF8Encoding().GetString(contentBytes, startIndex, numCharsToRead);
            object    stitchDefinition = Utils.JSON.ToObject(Utils.JSON.Deserialise(contentString));
            BaseStitch res           = BaseStitch.CreateStitch(stitchName, stitchDefinition, this);
            // Caching here means later calls find the loaded stitch without decoding again.
            this.stitches[stitchName] = res;
            return res;  
        }
        public BaseStitch StitchWithGlobalPath (string path) {
            // Climbs to the root before resolving, so the path is always read from the top of the
            // tree.
            if (this.parent != null) return this.parent.StitchWithGlobalPath(path);
            return StitchWithPath(path);
        }
        public BaseStitch StitchWithPath (string path) {
            // Global paths are passed up one level at a time until the root, which has no parent,
            // resolves them itself.
            if (this.parent != null && BaseStitch.StitchPathIsGlobal(path)) return this.parent.StitchWithPath(path);
            string     stitchName       = BaseStitch.FirstStitchPathComponent(path);
            BaseStitch subStitch     = StitchNamed(stitchName);
            if (subStitch == null) {
                return null;
            }
            string     tailStitchPath   = BaseStitch.TailStitchPath(path);
            // When path components remain, the child must be a knot to descend into; a leaf stitch
            // with a remaining tail yields null.
            if (tailStitchPath != null) {
                Knot asKnot = subStitch as Knot;
                if (asKnot != null) {
                    return asKnot.StitchWithPath(tailStitchPath);
                }
            }else {
                return subStitch;
            }
            return null;
        }

        public BaseStitch FindStitch (string partialPath) {
            // Tries the path relative to this knot first, then relative to each ancestor in turn,
            // so the nearest enclosing match wins.
            BaseStitch res = StitchWithPath(partialPath);
            if (res != null) return res;
            if (this.parent != null) {
                return this.parent.FindStitch(partialPath);
            }
            return null;
        }

        public List< string > AllStitchNames {
            get {
                // For indexed knots this lists every stitch in the index, whether loaded yet or
                // not.
                if (this.indexedStitchRanges != null) {
                    return new List< string >(this.indexedStitchRanges.Keys);
                }else {
                    return new List< string >(this.stitches.Keys);
                }
            }
        }

        public ContentElement BuildingBlockWithName (string buildingBlockName) {
            if (buildingBlocks != null) {
                // Returns null when the knot has no building blocks at all. A name missing from a
                // knot that does have blocks is not caught here, and the dictionary indexer
                // throws.
                return buildingBlocks[buildingBlockName];
            }
            return null;
        }
    }
}
