/*
 * Scanner that registers itself with the BleManager before monitoring starts and keeps the set of
 * status nodes to notify. StartScan and StopScan do not change its Scanning flag; BleStatus sets
 * and clears it around those calls. CheckErrorNotification turns error flags into notification
 * removals.
 */
using System;
using System.Collections.Concurrent;
using PelleDor.Discovery;
using PelleDor.LoggerUtils;
using PelleDor.Printers.BleAd;
using PelleDor.Status;

namespace PelleDor.Printers.LowLevel
{
	public class BleScanner : BleAd.AdScanner
	{
		private BleManager bleManager = BleManager.InitBleManager();

		public volatile string Address = "-1";
		public String Name { get; set; }

		public BleStatus Status { get; private set; }

		public ConcurrentDictionary<string, StatusNodeBuilder> NotifyNodes { get; private set; }

		public BleScanner(BleStatus status, String name) : base()
		{
			this.Scanning = false;
			this.Name = name;
			this.Status = status;
			NotifyNodes = new ConcurrentDictionary<string, StatusNodeBuilder>();
		}

		public override void StartScan()
		{
			if (!this.Scanning)
			{
				bleManager.LEScanner = this;
				bleManager.StartMonitor();
			}
		}

		public override void StopScan()
		{
			if (Scanning)
			{
				bleManager.StopMonitor();
			}
		}

		public void CheckErrorNotification(PelleDor.Printers.BleAd.AdCustomData adCustomData)
		{
			var errorStatus = adCustomData.ErrorStatus;
			if (errorStatus != null && errorStatus.StatusValid)
			{
				// Each notification is marked removed when its error flag is clear, so a closed
				// cabin removes the tray-open notification.
				Status.MarkNotificationIsRemoved("notificationstray_is_open", !errorStatus.CabinOpen);
				Status.MarkNotificationIsRemoved("notificationsmaterial_invalid", !errorStatus.InvalidMaterial);
				Status.MarkNotificationIsRemoved("notificationsscissor_error", !errorStatus.ScissorsError);
			}
		}
	}
}
