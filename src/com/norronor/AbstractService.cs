namespace com.norronor
{
	/// <summary>
	/// Base of the services.
	/// </summary>
	public abstract class AbstractService
	{
	}
}
