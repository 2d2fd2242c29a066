/*
 * Pairs a material type with a float amount, with the fields laid out in their declared order for
 * marshaling.
 */
using System.Runtime.InteropServices;

namespace PelleDor.Printers.Responses
{

	[StructLayout(LayoutKind.Sequential)]
	public struct MaterialLeftStruct
	{
		public MaterialTypeEnum MaterialType;

		public float MaterialLeft;
	}


}
