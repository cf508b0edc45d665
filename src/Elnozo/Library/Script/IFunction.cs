/*
 * Declares a named callable with a return type and variable arguments.
 */
using System;

namespace Elnozo.Library.Script
{
	public interface IFunction
    {
        string Name { get; }
        Type ReturnType { get; }
        object Execute(params object[] paras);
    }
}
