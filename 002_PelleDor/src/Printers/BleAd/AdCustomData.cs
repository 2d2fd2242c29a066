/*
 * Bundles the four status views decoded from one custom-data byte array. SetStatus rebuilds all
 * four from the same array, and each one checks the length it needs and marks itself invalid if
 * the array is too short. IsConnectable is set separately.
 */
using PelleDor.Printers.BleAd.model;

namespace PelleDor.Printers.BleAd
{
	public class AdCustomData
	{
		public ErrorStatus ErrorStatus { get; set; }

		public PowerStatus PowerStatus { get; set; }

		public ArtNoStatus ArtNoStatus { get; set; }

		public MaterialLeftStatus MaterialLeftStatus { get; set; }

		public bool IsConnectable { get; private set; }

		public AdCustomData()
		{
		}

		public void SetStatus(byte[] customData)
		{
			this.ErrorStatus = new ErrorStatus(customData);
			this.ArtNoStatus = new ArtNoStatus(customData);
			this.PowerStatus = new PowerStatus(customData);
			this.MaterialLeftStatus = new MaterialLeftStatus(customData);
		}

		public void SetIsConnectable(bool flag)
		{
			this.IsConnectable = flag;
		}
	}

}
