/*
 * Reads the transportTypes and continents string lists from a JSON token. Each property builds a
 * fresh read-only wrapper over its list.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

namespace GameResources.MapData
{
	class Tags : ITags
	{
		public ReadOnlyCollection< string > transportTypes { get { return _transportTypes.AsReadOnly(); } }
		public ReadOnlyCollection< string > continents { get { return _continents.AsReadOnly(); } }

		public Tags( JToken tags )
		{
			// Both keys must be present for construction to succeed.
			_transportTypes = tags["transportTypes"].ToObject< List< string > >();
			_continents = tags["continents"].ToObject< List< string > >();
		}

		private List< string > _transportTypes;
		private List< string > _continents;
	}
}
