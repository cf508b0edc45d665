/*
 * Declares the public ForAnyExistLogicExpression class, which has no members or base class.
 */
using Elnozo.Library.Script.Common;

namespace Elnozo.Library.Script.Aggregate
{
    public class ForAnyExistLogicExpression
    {
    }
}
