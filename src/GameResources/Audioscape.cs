/*
 * Builds one audioscape from a JSON object. The key "include" names other audioscapes to merge. An
 * entry whose removeFromInclude flag is true records a name to strip from the merged content.
 * Every other key becomes an AudioscapeElement. ParseIncludes must run only after all audioscapes
 * have been constructed. It resolves includes recursively, copies each included audioscape's
 * elements and removal names, and deletes elements whose names appear in the removal set. Example:
 * if B includes A, and A has "rain" while B has "rain" flagged removeFromInclude, then B ends up
 * without rain.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Utils;

namespace GameResources
{
    class Audioscape : IAudioscape
    {
        /// <summary>
        /// A HashSet drops repeated additions of the same element instance, such as one element
        /// reached through two include paths.
        /// </summary>
        private ICollection<IAudioscapeElement> _elements = new HashSet<IAudioscapeElement>();
        private string _name;
        public string name { get { return _name; } }
        public ICollection<IAudioscapeElement> elements { get { return _elements.AsReadOnly(); } }

        private ICollection<string> _removeFromIncludeNames = new HashSet<string>();
        public ICollection<string> removeFromIncludeNames { get { return _removeFromIncludeNames.AsReadOnly(); } }

        private IList<string> _includeNames;
        private bool _parsingIncludes;

		public Audioscape(string name, JToken data)
		{
            _name = name;

            foreach (var item in (JObject)data)
            {
                var itemName = item.Key;
                var itemValue = item.Value;
                if (itemName == "include")
                {
                    // A single include name is wrapped into a one-item list. Otherwise the value
                    // is read as a list of names.
                    var singleName = itemValue.TryToObject<string>();
                    if (singleName != null)
                    {
                        _includeNames = new List<string>() { singleName };
                    }
                    else
                    {
                        _includeNames = itemValue.ToObject<IList<string>>();
                    }
                }
                else if (itemValue.ChildAsObject<bool>("removeFromInclude"))
                {
                    // A flagged entry only records its name and does not become an element.
                    AddRemoveFromIncludeElementName(itemName);
                }
                else
                {
                    _elements.Add(new AudioscapeElement(itemName, itemValue));
                }
            }
		}

        public void ParseIncludes(IDictionary<string, Audioscape> audioscapes)
        {
            if (_includeNames != null)
            {
                _parsingIncludes = true;
                var includes = new List<Audioscape>();
                foreach (var name in _includeNames)
                {
                    // An include name not present in the dictionary makes the indexer throw
                    // KeyNotFoundException.
                    var audioscape = audioscapes[name];
                    includes.Add(audioscape);
                }

                foreach (var audioscape in includes)
                {
                    // Recursing first means an included audioscape's own includes are merged
                    // before its elements are copied here.
                    audioscape.ParseIncludes(audioscapes);

                    foreach (var element in audioscape.elements)
                    {
                        _elements.Add(element);
                    }

                    foreach (string name in audioscape.removeFromIncludeNames)
                    {
                        if (!_removeFromIncludeNames.Contains(name))
                        {
                            _removeFromIncludeNames.Add(name);
                        }
                    }

                    // Matches are collected first and removed afterwards, because removing from
                    // the HashSet while enumerating it would throw. The removal is applied after
                    // each include, using the names gathered so far.
                    IList<IAudioscapeElement> removedElements = new List<IAudioscapeElement>();
                    foreach (var name in _removeFromIncludeNames)
                    {
                        foreach (var element in _elements)
                        {
                            if (element.name == name)
                            {
                                removedElements.Add(element);
                            }
                        }
                    }
                    foreach (var element in removedElements)
                    {
                        _elements.Remove(element);
                    }
                }

                // Clearing the include names turns any later call into a no-op, so each audioscape
                // is resolved at most once even when several others include it.
                _includeNames = null;
                _parsingIncludes = false;
            }
        }

        private void AddRemoveFromIncludeElementName(string elementName)
        {
            if (!_removeFromIncludeNames.Contains(elementName))
            {
                _removeFromIncludeNames.Add(elementName);
            }
        }
    }
}
