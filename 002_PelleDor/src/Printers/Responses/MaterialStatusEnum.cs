using System.ComponentModel;

namespace PelleDor.Printers.Responses
{
	/// <summary>
	/// Material status enumeration
	/// </summary>
	public enum MaterialStatusEnum
	{
		/// <summary>
		/// Normal material
		/// </summary>
		[Description("NormalMaterial")]
		NormalMaterial,

		/// <summary>
		/// invalid material
		/// </summary>
		[Description("InvalidMaterial")]
		InvalidMaterial,

		/// <summary>
		/// No material detected
		/// </summary>
		[Description("NoMaterial")]
		NoMaterial,

		/// <summary>
		/// Cutter fault
		/// </summary>
		[Description("ScissorsError")]
		ScissorsError,

		/// <summary>
		/// Printer cabin is open
		/// </summary>
		[Description("CabinOpen")]
		CabinOpen,

		/// <summary>
		/// Print cancelled
		/// </summary>
		[Description("CancelPrint")]
		CancelPrint,

		/// <summary>
		/// Validation failed
		/// </summary>
		[Description("ValidationError")]
		ValidationError,
	}


}
