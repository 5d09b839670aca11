/*
 * Carries the changed journey and the change type, Geography or Conditions; Journey builds one for
 * each RouteChanged notification.
 */
using System;

namespace Garvelix.Aviation {
	public class RouteChangeEventArgs : EventArgs {
		private Journey			journey;
		private RouteChangeType changeType;
		
		internal RouteChangeEventArgs(Journey journey, RouteChangeType changeType) {
			this.journey = journey;
			this.changeType = changeType;
		}

		public Journey Journey {
			get {
				return journey;
			}
		}

		public RouteChangeType ChangeType {
			get {
				return this.changeType;
			}
		}
	}
}
