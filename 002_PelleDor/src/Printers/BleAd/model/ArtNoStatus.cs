/*
 * Builds an article number string from bytes 3 to 6 of the custom data, which must hold at least
 * seven bytes. Each byte gives two digits, GetHighBits then GetLowBits, rendered by ConvertLetter.
 * The first F in the result is then removed.
 */
using System;
using System.Collections.Generic;
using PelleDor.Utils;

namespace PelleDor.Printers.BleAd.model
{
    public class ArtNoStatus : AbstractItemStatus
    {
        public string ArtNo { get; }

        public ArtNoStatus(byte[] customData)
        {
            if (customData != null && customData.Length > 6)
            {
                this.StatusValid = true;
                string temp1 = this.ConvertLetter(DataTransferHelper.GetHighBits(customData[3])) + this.ConvertLetter(DataTransferHelper.GetLowBits(customData[3]));
                string temp2 = this.ConvertLetter(DataTransferHelper.GetHighBits(customData[4])) + this.ConvertLetter(DataTransferHelper.GetLowBits(customData[4]));
                string temp3 = this.ConvertLetter(DataTransferHelper.GetHighBits(customData[5])) + this.ConvertLetter(DataTransferHelper.GetLowBits(customData[5]));
                string temp4 = this.ConvertLetter(DataTransferHelper.GetHighBits(customData[6])) + this.ConvertLetter(DataTransferHelper.GetLowBits(customData[6]));
                string s = temp1 + temp2 + temp3 + temp4;
                // Only the first F is dropped: values 1,2,3,4,5,15,6,7 give "12345F67" and then
                // "1234567", and any later F stays.
                int index = s.IndexOf("F");
                if (index > -1)
                {
                    s = s.Remove(index, 1);
                }
                this.ArtNo = s;
            }
            else
            {
                this.StatusValid = false;
                this.ArtNo = null;
            }
        }

        private string ConvertLetter(int number)
        {
            // Values 10 to 15 become A to F and any other value becomes its decimal text, so 0 to
            // 15 read as one hex digit each.
            switch (number)
            {
                case 10:
                    return "A";
                case 11:
                    return "B";
                case 12:
                    return "C";
                case 13:
                    return "D";
                case 14:
                    return "E";
                case 15:
                    return "F";
                default:
                    return number.ToString() ?? "";
            }
        }
    }
}
