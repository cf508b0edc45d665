/*
 * Lists what a win can be: nothing, money, respect or CONFSET.
 */
namespace Classes
{
	public enum WinType
	{
		NONE,
		MONEY,
		RESPECT,
		CONFSET
	}
}
