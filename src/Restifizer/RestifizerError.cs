namespace Restifizer
{
	/// <summary>
	/// The error of a failed REST reply.
	/// </summary>
	public class RestifizerError
	{
	}
}
