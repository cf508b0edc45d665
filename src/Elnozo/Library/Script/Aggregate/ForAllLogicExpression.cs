/*
 * Declares the public ForAllLogicExpression class, which has no members or base class.
 */
namespace Elnozo.Library.Script.Aggregate
{
    using Elnozo.Library.Script.Common;

    public class ForAllLogicExpression
    {
    }
}
