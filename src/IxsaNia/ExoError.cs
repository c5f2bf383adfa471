/*
 * Pairs an integer error code with a message, both fixed when created.
 */
namespace IxsaNia
{
	public class ExoError
	{
		public readonly int Code;
		public readonly string Message;

		public ExoError(int code, string msg)
		{
			Code = code;
			Message = msg;
		}
	}
}
