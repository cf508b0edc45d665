/*
 * Declares a named portal that checks for and runs functions by name.
 */
namespace Elnozo.Library.Script
{
	public interface IFunctionExecutor : IRuntimePortal
    {
		bool Contains(string fnName);
        object Execute(string fnName, params object[] paras);
	}
}
