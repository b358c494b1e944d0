namespace UnityEngine.Purchasing.Security
{
	public class GooglePlayTangle
	{
		/// <summary>
		/// Decoded once when the class is first used; a string that is not valid Base64 makes that
		/// use throw.
		/// </summary>
		private static byte[] data = System.Convert.FromBase64String("REPLACEWITHGOOGLEPLAYTANGLEDATA=");
		private static int[] order = new int[0];
		private static int key = 0;

		public static byte[] Data()
		{
			return Obfuscator.DeObfuscate(data, order, key);
		}
	}
}
