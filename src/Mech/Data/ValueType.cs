/*
 * Declaring this inside Mech.Data means it takes precedence over System.ValueType there.
 */
namespace Mech.Data
{
    public enum ValueType
    {
        Real,
        Percent,
    }
}
