using System;

namespace Mech.Data
{
	/// <summary>
	/// Serializable float value with minimum and maximum bounds.
	/// </summary>
	[Serializable]
	public struct MinMaxValue
	{
		public float Min;
		public float Max;
		public float Value;
	}
}
