/*
 * Declares a parser with a priority that parses or grammar-checks code given whole or as separate
 * words.
 */
namespace Elnozo.Library.Script
{
    public interface IExpressionParser
	{
        ExpressionPriority Priority { get; }
        Expression Parse(string code);
        Expression Parse(string[] words);
        bool CheckGrammar(string code);
        bool CheckGrammar(string[] words);
	}
}
