/*
 * Holds seven status flags, each decoded from one bit of a DS reply status byte, bit 0 to bit 6 in
 * field order. It formats them as name:value pairs separated by commas.
 */
using System.Text;

namespace PelleDor.Printers.Responses
{
    public class MaterialStatus
    {
        public bool ScissorsError;
        public bool CabinOpen;
        public bool NoMaterial;
        public bool CancelPrint;
        public bool InvalidMaterial;
        public bool LowBattery;
        public bool ValidationError;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Booleans print as True or False, and the last pair has no trailing comma, e.g.
            // "ScissorsError:False,…,ValidationError:True".
            sb.AppendFormat("ScissorsError:{0},", ScissorsError);
            sb.AppendFormat("CabinOpen:{0},",CabinOpen );
            sb.AppendFormat("NoMaterial:{0},",NoMaterial );
            sb.AppendFormat("CancelPrint:{0},",CancelPrint );
            sb.AppendFormat("InvalidMaterial:{0},",InvalidMaterial );
            sb.AppendFormat("LowBattery:{0},", LowBattery);
            sb.AppendFormat("ValidationError:{0}",ValidationError);
            return sb.ToString();
        }
    }
}
