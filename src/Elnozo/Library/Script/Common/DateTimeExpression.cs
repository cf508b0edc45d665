namespace Elnozo.Library.Script.Common
{
    internal class DateTimeExpression
    {
    }
}
