/*
 * Empty event arguments; carries no data beyond what EventArgs provides.
 */
using System;

namespace PelleDor.Printers
{
	public class LanrotorConnectedEventArgs : EventArgs
	{
		public LanrotorConnectedEventArgs() : base() {}
	}
}
