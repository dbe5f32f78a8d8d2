using System;

namespace Stool {
	/// <summary>
	/// The state a pool object has just entered.
	/// </summary>
	public class PoolObjectStateChangeEventArgs : EventArgs {
		public PoolObject.SpawnState state;

		public PoolObjectStateChangeEventArgs(PoolObject.SpawnState state) {
			this.state = state;
		}
	}
}
