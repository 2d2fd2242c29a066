namespace PelleDor.Commands
{
    /// <summary>
    /// Version 12 command
    /// Cut on manual when auto cut sensor malfunctions
    /// </summary>
    public class ManualXTCommand : GeneralCommand
    {
        public ManualXTCommand(string name) :
            base(name)
        {
        }
    }
}
