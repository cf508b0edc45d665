/*
 * Declares the internal SetValueExpression class, which has no members or base class.
 */
namespace Elnozo.Library.Script.Common
{
    internal class SetValueExpression
    {
    }
}
