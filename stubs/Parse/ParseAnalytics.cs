// Stand-in for the Parse SDK's ParseAnalytics: an event is written to the log instead of being sent.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Parse {
	public static class ParseAnalytics {
		public static Task TrackEventAsync(string name, IDictionary<string, string> dimensions) {
			var details = dimensions == null ? "" : " " + string.Join(", ", dimensions.Select(pair => pair.Key + "=" + pair.Value));
			UnityEngine.Debug.Log("ParseAnalytics event: " + name + details);
			return Task.CompletedTask;
		}
	}
}
