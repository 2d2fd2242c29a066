/*
 * Names three material info fields, numbered 0 to 2, that PICommandBuilder takes as an argument.
 */
namespace PelleDor.Printers.Responses
{
    public enum MaterialInfoEnum
    {
        DIECUT_START_POS_ADDR=0,
        HPT_STARTPOS=1,
        DIECUT_LABEL_CUTPOS_ADDR=2
    }
}
