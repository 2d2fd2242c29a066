namespace PelleDor.Status
{
	/// <summary>
	/// Interface for managing status updates from the printer
	/// </summary>
	public interface IStatus
	{
		/// <summary>
		/// Root status map containing all printer status information
		/// </summary>
		IStatusMap Root { get; }

		/// <summary>
		/// Configures automatic status updates for a specific status item
		/// </summary>
		/// <param name="id">Status item identifier</param>
		/// <param name="notify">True to enable notifications, false to disable</param>
		/// <returns>True if the notification setting was successfully updated</returns>
		bool SetNotify(string id, bool notify);

		/// <summary>
		/// Requests an immediate update of a specific status item
		/// </summary>
		/// <param name="id">Status item identifier</param>
		/// <returns>True if the update request was successfully sent</returns>
		bool RequestUpdate(string id);

		/// <summary>
		/// Cancels any pending update request for a status item
		/// </summary>
		/// <param name="id">Status item identifier</param>
		/// <returns>True if the update was successfully cancelled</returns>
		bool CancelUpdate(string id);
	}
}
