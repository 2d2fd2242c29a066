using System.ComponentModel;

namespace PelleDor.Printers.Responses
{
	/// <summary>
	/// Types of material
	/// </summary>
	public enum MaterialTypeEnum
	{
		/// <summary>
		/// Invalid type
		/// </summary>
		[Description("Invalid")]
		Invalid,

		/// <summary>
		/// Consecutive material
		/// </summary>
		[Description("Consecutive")]
		Consecutive,

		/// <summary>
		/// General die-cutting material
		/// </summary>
		[Description("GeneralDieCutting")]
		GeneralDieCutting,

		/// <summary>
		/// Precut material
		/// </summary>
		[Description("PreCut")]
		PreCut,

		/// <summary>
		/// F type material
		/// </summary>
		[Description("FType")]
		FType,

		/// <summary>
		/// Wrap material
		/// </summary>
		[Description("Wrap")]
		Wrap,

		/// <summary>
		/// Diecut material 
		/// </summary>
		[Description("Diecut")]
		Diecut,
	}


}
