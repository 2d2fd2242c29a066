/*
 * Lets an object merge its own content into a SingleLabel passed by the caller.
 */
namespace PelleDor.Lables
{
    interface IMergeable
    {
        void MergeLabelTo(SingleLabel label);
    }
}
