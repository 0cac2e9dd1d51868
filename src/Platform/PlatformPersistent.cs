using System;
using System.Collections;

namespace AgentService.Platform {
	/// <summary>
	/// Represent de persistant data of a platform.
	/// </summary>
	[Serializable]
	public class PlatformPersistent {
		/// <summary>
		/// Platform name.
		/// </summary>
		public string name;
		
		/// <summary>
		/// Agent persistant data.
		/// </summary>
		public ArrayList agents;

		/// <summary>
		/// Create a new Persistant Platform object.
		/// </summary>
		public PlatformPersistent() {
			name = null;
			// Both constructors start with an empty agent list, so agents is not null unless
			// reassigned; name may stay null.
			agents = new ArrayList();
		}

		/// <summary>
		/// Create a new Persistant Platform object.
		/// </summary>
		/// <param name="newName">Platform new name.</param>
		public PlatformPersistent(string newName) {
			name = newName;
			// The list is untyped, so its contents are not checked when added.
			agents = new ArrayList();
		}
	}
}
