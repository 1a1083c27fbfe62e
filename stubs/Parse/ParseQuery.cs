// Stand-in for the Parse SDK's ParseQuery: a query over one class of the local store. Each
// constraint gives a new query, as in the SDK; the Find and Get calls read the store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Parse {
	public class ParseQuery<T> where T : ParseObject {
		private readonly string _className;
		private readonly List<Func<ParseObject, bool>> _conditions;
		private readonly string _orderByDescendingKey;
		private readonly int _limit;

		/// <summary>
		/// A limit of -1 here returns every matching record, whereas the Parse server returns at
		/// most 100 when no limit is set.
		/// </summary>
		public ParseQuery(string className) : this(className, new List<Func<ParseObject, bool>>(), null, -1) { }

		private ParseQuery(string className, List<Func<ParseObject, bool>> conditions, string orderByDescendingKey, int limit) {
			_className = className;
			_conditions = conditions;
			_orderByDescendingKey = orderByDescendingKey;
			_limit = limit;
		}

		public ParseQuery<T> WhereEqualTo(string key, object value) {
			return WithCondition(parseObject => ParseStore.ValuesEqual(parseObject.ValueForQuery(key), value));
		}

		public ParseQuery<T> WhereNotEqualTo(string key, object value) {
			return WithCondition(parseObject => !ParseStore.ValuesEqual(parseObject.ValueForQuery(key), value));
		}

		public ParseQuery<T> WhereGreaterThanOrEqualTo(string key, object value) {
			return WithCondition(parseObject => {
				var stored = parseObject.ValueForQuery(key);
				return stored != null && ParseStore.CompareValues(stored, value) >= 0;
			});
		}

		public ParseQuery<T> OrderByDescending(string key) {
			return new ParseQuery<T>(_className, _conditions, key, _limit);
		}

		public ParseQuery<T> Limit(int count) {
			return new ParseQuery<T>(_className, _conditions, _orderByDescendingKey, count);
		}

		public Task<IEnumerable<T>> FindAsync() {
			try {
				return Task.FromResult<IEnumerable<T>>(Find());
			}
			catch (Exception e) {
				return Task.FromException<IEnumerable<T>>(e);
			}
		}

		/// <summary>The object with that id; the task fails when the store has none.</summary>
		public Task<T> GetAsync(string objectId) {
			try {
				var found = WhereEqualTo("objectId", objectId).Find().FirstOrDefault();
				if (found == null) {
					// The Parse SDK fails a missing id with a ParseException whose code is
					// ObjectNotFound; this stub throws a KeyNotFoundException instead, so a caller
					// catching ParseException will not see it.
					throw new KeyNotFoundException("No " + _className + " object with id " + objectId + " in the store.");
				}
				return Task.FromResult(found);
			}
			catch (Exception e) {
				return Task.FromException<T>(e);
			}
		}

		private ParseQuery<T> WithCondition(Func<ParseObject, bool> condition) {
			var conditions = new List<Func<ParseObject, bool>>(_conditions) { condition };
			return new ParseQuery<T>(_className, conditions, _orderByDescendingKey, _limit);
		}

		private List<T> Find() {
			var results = new List<T>();
			lock (ParseStore.storeLock) {
				foreach (var record in ParseStore.LoadClass(_className).Properties()) {
					var parseObject = ParseObject.CreateWithoutData(_className, record.Name);
					parseObject.LoadRecord((JObject)record.Value);
					if (_conditions.All(condition => condition(parseObject))) {
						results.Add((T)parseObject);
					}
				}
			}
			IEnumerable<T> ordered = results;
			if (_orderByDescendingKey != null) {
				ordered = results.OrderByDescending(parseObject => parseObject.ValueForQuery(_orderByDescendingKey), Comparer<object>.Create(ParseStore.CompareValues));
			}
			if (_limit >= 0) {
				ordered = ordered.Take(_limit);
			}
			return ordered.ToList();
		}
	}
}
