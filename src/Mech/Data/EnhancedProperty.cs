/*
 * Keeps the original, enhancement and final values of a property together.
 */
namespace Mech.Data
{
	public struct EnhancedProperty
	{
		public float OriginalValue;
		public float EnhanceValue;
		public float FinalValue;
	}
}
