/*
 * Usage history and statistics reply. ToString shows only DD and the three byte arrays, decoded as
 * UTF-8, so TotalLength and the counters and times below never appear in it.
 */
namespace PelleDor.Printers.Responses
{
    public class PSResponse
    {
        public override string ToString()
        {
            // Encoding.GetString throws ArgumentNullException if any of the three arrays is null.
            string str = "{PS;" + this.DD + "," + System.Text.Encoding.UTF8.GetString(this.XXXX) +
                "," + System.Text.Encoding.UTF8.GetString(this.YYYY) +
                "," + System.Text.Encoding.UTF8.GetString(this.ZZ) + "|}";
            return str;
        }

        //当DD为00，XXXX=YYYY且ZZ=00，当DD不为0，XXXX=ASCII(XXXX-D)，YYYY=ASCII(YYYY-D)，ZZ=01(历史信息不完整)，当采用0x21指令查询时，则查询历史耗材使用信息和统计信息 DD<04
        public int DD { get; set; }

        public byte[] XXXX { get; set; }

        public byte[] YYYY { get; set; }

        public byte[] ZZ { get; set; }

        public int TotalLength { get; set; }

        //4.5以上新版

        //打印页数
        public int PrintPages { get; set; }
        //冷启动
        public int ColdStarts { get; set; }
        //切割次数
        public int CutTimes { get; set; }
        //开关门次数
        public int DoorTimes { get; set; }
        //下压次数
        public int OptTimes { get; set; }
        //切割失败次数
        public int CutErrorTimes { get; set; }

        //电池计满3%的次数
        public int AABatTimes { get; set; }
        //锂电池计满3%的次数
        public int LiBatTimes { get; set; }
        //dc使用时间
        public float DC { get; set; }
        //干电池运行时间
        public float AA { get; set; }
        //锂电池电池使用时间
        public float Li { get; set; }
        //电池剩余电量
        public int AAPercent { get; set; }
        //锂电池剩余电量
        public int LiPercent { get; set; }
    }
}
