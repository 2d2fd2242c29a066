/*
 * Lists four test graph kinds whose implicit values run from zero (ThreeSegment) to three (Logo).
 */
namespace PelleDor.Printers.Responses
{
	public enum TestGraphEnum
	{
		ThreeSegment,

		Grid,

		Ruler,

		Logo,
	}


}
