// Stands in for the Parse SDK and its server: an in-memory store of the objects saved in this
// process. Only the members the game's scripts call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Parse {
	public class ParseException : Exception {
		public enum ErrorCode { ObjectNotFound = 101 }

		public ParseException (ErrorCode code, string message) : base (message) {
			Code = code;
		}

		public ErrorCode Code { get; private set; }
	}

	public class ParseObject {
		// The server: saved fields per object id, by class name.
		static readonly Dictionary<string, Dictionary<string, Dictionary<string, object>>> server =
			new Dictionary<string, Dictionary<string, Dictionary<string, object>>> ();
		static int lastId;

		readonly Dictionary<string, object> fields = new Dictionary<string, object> ();
		string objectId;

		public ParseObject (string className) {
			ClassName = className;
		}

		public string ClassName { get; private set; }

		public object this[string key] {
			get { return fields[key]; }
			set { fields[key] = value; }
		}

		// Like the SDK, a missing key throws and a stored number converts to the asked type.
		public T Get<T> (string key) {
			object value = fields[key];
			if (value is T) return (T)value;
			return (T)Convert.ChangeType (value, typeof (T), CultureInfo.InvariantCulture);
		}

		// Stores a copy of the fields: changes made after the save stay local until the next one.
		public Task SaveAsync () {
			lock (server) {
				Dictionary<string, Dictionary<string, object>> table;
				if (!server.TryGetValue (ClassName, out table)) {
					table = new Dictionary<string, Dictionary<string, object>> ();
					server[ClassName] = table;
				}
				if (objectId == null) objectId = (++lastId).ToString (CultureInfo.InvariantCulture);
				table[objectId] = new Dictionary<string, object> (fields);
			}
			return Task.CompletedTask;
		}

		public static ParseQuery<ParseObject> GetQuery (string className) {
			return new ParseQuery<ParseObject> (className, new List<KeyValuePair<string, object>> ());
		}

		internal static T FindFirst<T> (string className, List<KeyValuePair<string, object>> conditions) where T : ParseObject {
			lock (server) {
				Dictionary<string, Dictionary<string, object>> table;
				if (server.TryGetValue (className, out table)) {
					foreach (var saved in table) {
						if (!Matches (saved.Value, conditions)) continue;
						var found = new ParseObject (className);
						found.objectId = saved.Key;
						foreach (var field in saved.Value) found.fields[field.Key] = field.Value;
						return (T)found;
					}
				}
			}
			return null;
		}

		static bool Matches (Dictionary<string, object> saved, List<KeyValuePair<string, object>> conditions) {
			foreach (var condition in conditions) {
				object value;
				if (!saved.TryGetValue (condition.Key, out value) || !SameValue (value, condition.Value)) return false;
			}
			return true;
		}

		// The server keeps numbers as numbers: an int and a uint of the same value are equal.
		static bool SameValue (object a, object b) {
			if (Equals (a, b)) return true;
			if (IsNumber (a) && IsNumber (b))
				return Convert.ToDecimal (a, CultureInfo.InvariantCulture) == Convert.ToDecimal (b, CultureInfo.InvariantCulture);
			return false;
		}

		static bool IsNumber (object o) {
			return o is sbyte || o is byte || o is short || o is ushort || o is int || o is uint
				|| o is long || o is ulong || o is float || o is double || o is decimal;
		}
	}

	public class ParseQuery<T> where T : ParseObject {
		readonly string className;
		readonly List<KeyValuePair<string, object>> conditions;

		internal ParseQuery (string className, List<KeyValuePair<string, object>> conditions) {
			this.className = className;
			this.conditions = conditions;
		}

		public ParseQuery<T> WhereEqualTo (string key, object value) {
			var more = new List<KeyValuePair<string, object>> (conditions);
			more.Add (new KeyValuePair<string, object> (key, value));
			return new ParseQuery<T> (className, more);
		}

		// No match faults the task, as the SDK does.
		public Task<T> FirstAsync () {
			T found = ParseObject.FindFirst<T> (className, conditions);
			if (found == null) return Task.FromException<T> (new ParseException (ParseException.ErrorCode.ObjectNotFound, "No results matched the query."));
			return Task.FromResult (found);
		}
	}
}
