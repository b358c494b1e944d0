using System.IO;
using System.Text;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// The server's part of the remote config: the sample in Resources/Data/GameVars.json (its "rv"
	/// block switches the video offers on, its "Strings" block brings a server text), saved as
	/// GameVars keeps what the server sent: one LZF block (the framing CLZF2 documents) in
	/// &lt;FilesDir&gt;/&lt;installId&gt;.vars. GameSession reads it at the next start.
	/// </summary>
	public static class RemoteConfig
	{
		/// <summary>
		/// Writes the sample once the game has its install id, unless the file is there already.
		/// True when written.
		/// </summary>
		public static bool SaveSample()
		{
			if (string.IsNullOrEmpty(GameSession.InstallId))
			{
				return false;
			}
			string path = Path.Combine(BundleVersionBindings.FilesDir, GameSession.InstallId + ".vars");
			if (File.Exists(path))
			{
				return false;
			}
			byte[] json = Encoding.UTF8.GetBytes(Resources.Load<TextAsset>("Data/GameVars").text);
			byte[] lzf = CLZF2.Compress(json);
			using (FileStream file = File.Create(path))
			{
				file.Write(new byte[] { (byte)'Z', (byte)'V', 1, (byte)(lzf.Length >> 8), (byte)lzf.Length, (byte)(json.Length >> 8), (byte)json.Length }, 0, 7);
				file.Write(lzf, 0, lzf.Length);
			}
			return true;
		}
	}
}
