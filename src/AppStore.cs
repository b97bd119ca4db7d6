	/// <summary>
	/// App store.
	/// </summary>
	[System.Serializable]
	public enum AppStore {
		/// <summary>
		/// Unity serializes by integer value, so only append new members.
		/// </summary>
		bakno,
		MacAppStore,
		iOSAppStore,
		Google,
		Amazon,
		Samsung,
		TresDm
	}
