/*
 * Update starts at 1, so Finished is 2 and a default of 0 matches no member.
 */
namespace DraraVan
{
    public enum ResultUpdateType
    {
        Update = 1,
        Finished
    }
}
