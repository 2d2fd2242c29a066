using PelleDor.Lables;

namespace PelleDor.Printers
{
    /// <summary>
    /// Split each label with SplitLineEnum Separator
    /// </summary>
    public class Coordinate
    {
        /// <summary>
        /// The label to be printed
        /// </summary>
        public SingleLabel Label { get; set; }

        /// <summary>
        /// The kind of line placed between this label and the next.
        /// </summary>
        public SplitLineEnum Separator { get; set; }

        /// <summary>
        /// before this position ,append SplitLineEnum color field.
        /// After this position , append SplitLineEnum cutLine field if possible
        /// </summary>
        public int Position { get; set; }

        public bool IncludeLine { get; set; }
    }
}
