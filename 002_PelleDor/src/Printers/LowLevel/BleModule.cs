/*
 * Connection module for a BLE printer that forwards connect, disconnect and command calls to the
 * BleManager it was given. It reports busy and state-changing as always false, and it holds the
 * scanner that BleStatus.SetNotify creates and reuses.
 */
using System.Collections.Concurrent;
using PelleDor.Commands;
using PelleDor.Discovery;
using PelleDor.LoggerUtils;
using PelleDor.Printers;

namespace PelleDor.Printers.LowLevel
{
	public class BleModule : LanrotorAbstractConnectionModule
	{
		private PelleDor.Discovery.BleManager bleManager;
		/// <summary>
		/// Volatile, so IsConnected sees a write from another thread without locking; nothing in
		/// this class sets it.
		/// </summary>
		public volatile bool ConnectedSate = false;
		public PelleDor.Discovery.BleDiscoveryResult DiscoveryResult { get; set; }
		public override bool IsConnected => ConnectedSate;

		public override bool IsConnectionStateChanging => false;

		public override bool IsBusy => false;

		public PelleDor.Printers.LowLevel.BlePrinter Printer { get; set; }

		public BleScanner AdScanner { get; set; }
		public BleModule(BleDiscoveryResult bleDiscoveryResult, BleManager bleManager)
		{
			DiscoveryResult = bleDiscoveryResult;
			this.bleManager = bleManager;
		}

		public override void StartConnect()
		{
			bleManager.StartConnect(this);
		}

		public override void DisConnect()
		{
			bleManager.DisConnect();
		}

		public override LanroTorResponse SendCommand(AbstractCommand command)
		{
			// With no manager, the command calls return null instead of throwing.
			return bleManager?.SendCommand(command);
		}

		public override LanroTorResponse SendParameterCommand(AbstractCommand command)
		{
			return bleManager?.SendParameterCommand(command);
		}

		public override LanroTorResponse SendFWPackage(AbstractCommand command)
		{
			return null;
		}

	}
}
