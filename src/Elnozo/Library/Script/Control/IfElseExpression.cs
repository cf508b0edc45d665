using Elnozo.Library.Script.Common;

namespace Elnozo.Library.Script.Control
{
    /// <summary>
    /// Reservered 
    /// </summary>
    class IfElseExpression
    {
    }
}
