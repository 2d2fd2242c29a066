namespace PrintWorker.VLabel
{
    /// <summary>
    /// 警示灯的序号（Inspector.OpenLight/CloseLight）：2 为工作状态的灯，3 为报警的蜂鸣器。
    /// </summary>
    public enum LightType
    {
        红灯 = 2,
        蜂鸣器 = 3
    }
}
