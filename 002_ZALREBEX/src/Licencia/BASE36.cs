/*
 * Converts between non-negative numbers and base-36 text using digits 0-9 then uppercase A-Z.
 * Encode emits the lowest digit first and then reverses. Decode weights each character by a power
 * of 36, counting from the right.
 */
using System;
using System.Text;

namespace ZALREBEX.Licencia
{
	class BASE36
	{
		private const string _charList = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
		private static readonly char [] _charArray = _charList.ToCharArray();

		public static long Decode(string input)
		{
			long	result = 0;
			double	exp = 0;

			// Example: "1Z" gives 35 + 1*36 = 71, and Encode(71) yields "Z1" reversed to "1Z". An
			// empty string returns 0.
			for (int i = (input.Length - 1); i >= 0; i--)
			{
				char c = input[i];
				int value = _charList.IndexOf(c);
				if (value > -1)
				{					
					result += value * (long)Math.Pow(_charList.Length, exp);
				}
				else
				{
					// Lowercase letters also land here.
					return -1;
				}
				
				exp++;
			}
			
			return result;
		}

		public static string Encode(ulong input)
		{
			StringBuilder sb = new StringBuilder();

			do
			{
				sb.Append(_charArray[input % (ulong)_charList.Length]);
				input /= (ulong)_charList.Length;
			} while (input != 0);
			
			return Reverse(sb.ToString());
		}
		
		// Doy la vuelta al string
		private static string Reverse(string s)
		{
			char[] array = s.ToCharArray();
			Array.Reverse(array);
			return new string(array);
		}
	}
}
