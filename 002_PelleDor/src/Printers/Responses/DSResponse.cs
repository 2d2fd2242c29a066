/*
 * Material status reply with checks a print job can run; ToString prints the fields in a braced DS
 * form and leaves out SGSerial.
 */
using System;

namespace PelleDor.Printers.Responses
{
    public class DSResponse
    {
        //类型1  打印模式 2 ， 切割模式 7
        public int Type { get; set; }

        //固件状态
        public MaterialStatus Status { get; set; }

        //材料长度
        public int Length { get; set; }

        //左侧距离
        public int ColumnLeft { get; set;}

        //材料宽度 mm
        public float Width { get; set;}

        public byte SGSerial { get; set; }

        public override string ToString()
        {
            String str = "{DS;" + this.Type+ "," + this.Status + "," + this.Length+ "," + this.ColumnLeft + "," + this.Width + "|}";
            return str;
        }

        public bool IsTypeValid()
        {
            // Only type 7 is rejected; any other number passes.
            return this.Type!= 7;
        }

        public bool IsStatusValid()
        {
            // Throws NullReferenceException when Status was never set.
            return !(Status.CabinOpen || Status.InvalidMaterial || Status.NoMaterial || Status.ScissorsError || Status.ValidationError);
        }

        public bool IsLengthValid(float printLength)
        {
            // The range is inclusive: with Length 300, 300 passes, while 300.5 or any negative
            // length fails.
            return printLength >= 0 && printLength <= this.Length;
        }

        public bool IsValidationError()
        {
            return this.Status.ValidationError;
        }
    }
}
