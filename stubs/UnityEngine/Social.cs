// Plain stand-in for the sign-in service (Social, Game Center): the local user signs in, and
// reported achievements are kept in memory so that loading them returns them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms {
	public interface ILocalUser {
		bool authenticated { get; }
		void Authenticate (Action<bool> callback);
	}

	public interface IAchievement {
		string id { get; set; }
		double percentCompleted { get; set; }
		bool completed { get; }
		void ReportProgress (Action<bool> callback);
	}
}

namespace UnityEngine {
	public static class Social {
		class LocalUser : ILocalUser {
			public bool authenticated { get; private set; }
			/// <summary>
			/// Sign-in always succeeds and calls back at once; Unity asks the platform's service,
			/// which can fail.
			/// </summary>
			public void Authenticate (Action<bool> callback) { authenticated = true; callback (true); }
		}

		class Achievement : IAchievement {
			public string id { get; set; }
			public double percentCompleted { get; set; }
			public bool completed { get { return percentCompleted >= 100; } }

			public void ReportProgress (Action<bool> callback) {
				reported[id] = new Achievement { id = id, percentCompleted = percentCompleted };
				callback (true);
			}
		}

		static readonly Dictionary<string, Achievement> reported = new Dictionary<string, Achievement> ();
		static ILocalUser user = new LocalUser ();

		public static ILocalUser localUser { get { return user; } }

		public static IAchievement CreateAchievement () { return new Achievement (); }

		public static void LoadAchievements (Action<IAchievement[]> callback) { callback (reported.Values.ToArray<IAchievement> ()); }

		internal static void Reset () { reported.Clear (); user = new LocalUser (); }
	}
}
