/*
 * Two sideways directions: left and right, with Left as 0.
 */
namespace DraraVan.Direction
{
    public enum Lateral
    {
        Left,
        Right
    }
}
