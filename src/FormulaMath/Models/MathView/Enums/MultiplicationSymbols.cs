/*
 * The four multiplication sign choices: x, dot, asterisk, none.
 */
namespace FormulaMath.Models.MathView.Enums
{
	public enum MultiplicationSymbols
	{
		x,
		dot,
		asterisk,
		none,
	}
}
