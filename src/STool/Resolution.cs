using System;

namespace STool
{
	/// <summary>
	/// One capture size of the screenshots tool; ToString gives "WidthxHeight", used in file
	/// names.
	/// </summary>
	[Serializable]
	public class Resolution
	{
		/// <summary>
		/// Unchecked sizes are skipped.
		/// </summary>
		public bool Use = true;
		public int Width;
		public int Height;
		/// <summary>
		/// Folder name for the captures of this size; when empty, ToString is used.
		/// </summary>
		public string Name = "";

		public Resolution(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public override string ToString()
		{
			return Width + "x" + Height;
		}
	}
}
