/*
 * Lists the split line styles Solid, Dashed, Cut and None with fixed values 0 to 3, each carrying
 * a Description attribute whose text matches its name.
 */
using System.ComponentModel;
using PelleDor.Utils;

namespace PelleDor.Lables
{
    public enum SplitLineEnum
    {
        [System.ComponentModel.DescriptionAttribute("Solid")]
        Solid = 0,
        [System.ComponentModel.DescriptionAttribute("Dashed")]
        Dashed = 1,
        [System.ComponentModel.DescriptionAttribute("Cut")]
        Cut = 2,
        [System.ComponentModel.DescriptionAttribute("None")]
        None = 3,
    }

}
