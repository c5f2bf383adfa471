/*
 * Two lengthwise directions: forward and backward, with Forward as 0.
 */
namespace DraraVan.Direction
{
    public enum Longitudinal
    {
        Forward,
        Backward
    }
}
