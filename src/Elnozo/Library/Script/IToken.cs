/*
 * Declares a token with a numeric code, a temporary flag and its parser.
 */
namespace Elnozo.Library.Script
{
    public interface IToken
    {
        int Code { get; }
        bool IsTemporary { get; }
        IExpressionParser GetParser();
	}
}
