using System;

namespace Veltelio
{
	/// <summary>
	/// Event argument carrying one Token value set by its constructor.
	/// </summary>
	public class TokenEventArgs : EventArgs
	{
		public Token Token;

		public TokenEventArgs(Token token) => Token = token;
	}
}
