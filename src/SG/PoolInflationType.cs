namespace SG
{
	/// <summary>
	/// Two ways a pool can grow: by increments or by doubling.
	/// </summary>
	public enum PoolInflationType 
	{
		INCREMENT,
		DOUBLE
	}
}
