/*
 * Subtracts a running offset from each character, growing by 1789 per position.
 */
namespace ZalneNo_CPU_Check
{
	internal class StringDecoder
	{
		public static string Decode(string encoded, int num)
		{
			char[] array = encoded.ToCharArray();
			for (int i = 0; i < array.Length; i++)
			{
				num += 1789;
				array[i] = (char)(array[i] - num);
			}
			return new string(array);
		}
	}
}
