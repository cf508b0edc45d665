/*
 * Declares the internal AddExpression class, which has no members or base class.
 */
using Elnozo.Library.Script.Common;

namespace Elnozo.Library.Script.Arithmetic
{
    internal class AddExpression
    {
    }
}
