namespace PelleDor.Utils.Constants
{
    /// <summary>
    /// Color codes are two-digit ASCII strings; codes marked hidden are valid on the wire but not
    /// offered.
    /// </summary>
    class LabelConstant
    {

        /// <summary>
        /// Hidden Color means the color is not support
        /// number starts from 0f
        /// </summary>
        public const string COLOR_BLACK = "00";
        public const string COLOR_WHITE = "01";
        public const string COLOR_YELLOW = "02"; //HIDDEN
        public const string COLOR_RED = "03"; //HIDDEN
        public const string COLOR_BLUE = "04"; //HIDDEN
        public const string COLOR_GREEN = "05"; //HIDDEN
        public const string COLOR_ORANGE = "06"; //HIDDEN
        public const string COLOR_SILVERY = "07"; //HIDDEN
        public const string COLOR_TRANSPARENT = "08"; //HIDDEN
        public const string COLOR_VIOLET = "09"; //HIDDEN
        public const string COLOR_BROWN = "10"; //HIDDEN
        public const string COLOR_GOLD = "11"; //HIDDEN
        public const string COLOR_PINK = "12"; //HIDDEN
        public const string COLOR_LIGHT_BLUE = "13"; //HIDDEN
        public const string COLOR_LIGHT_GREEN = "14"; //HIDDEN
        public const string COLOR_UNDEFINE = "99";

        /// <summary>
        /// Label type codes are plain integers, separate from the string color codes.
        /// </summary>
        public const int LABEL_TYPE_CONTINUOUS = 0;
        public const int LABEL_TYPE_GENERAL_DIE_CUTTING = 1;
        public const int LABEL_TYPE_DIE_CUT_CABLE = 2;
        public const int LABEL_TYPE_F = 3;
        public const int LABEL_TYPE_CONTINUOUS_CABLE = 4;

        public const int LINE_DEFAULT_WIDTH = 1;
    }
}
