using Priveria.Extensions.System.NumberSystems;

namespace Priveria.PhotoMill.NumberSystems
{
	public static class OrderNumberSystem
	{
		/// <summary>
		/// A 31-symbol alphabet that leaves out I, L, O, S and Z, so each character position
		/// carries 31 values.
		/// </summary>
		private static readonly char[] CharArray = "0123456789ABCDEFGHJKMNPQRTUVWXY".ToCharArray();


		/// <summary>
		/// Same as Encode, written as an extension so it can be passed directly to Select.
		/// </summary>
		public static string ToOrderNumber(this int input)
		{
			// adapter method for a Linq LambdaExpression (a Select{} method in many cases, but any function taking an single input item is fair game)
			return NumberSystemConverter.Encode(CharArray, input);
		}


		public static string GetRandomNumber(int digits)
		{
			return NumberSystemConverter.GetRandomNumber(CharArray, digits);
		}

		

		/// <summary>
		/// Basic integer encoding into order number format.
		/// </summary>
		public static string Encode(int input)
		{
			return NumberSystemConverter.Encode(CharArray, input);
		}


		/// <summary>
		/// Basic long integer encoding into order number format.
		/// </summary>
		public static string Encode(long input)
		{
			return NumberSystemConverter.Encode(CharArray, input);
		}

		/// <summary>
		/// Symmetric Order Number decoding into integer.
		/// </summary>
		public static long Decode(string input)
		{
			// Decode uses the same alphabet as Encode, so a value survives a round trip through
			// both.
			return NumberSystemConverter.Decode(CharArray, input);
		}
	}
}
