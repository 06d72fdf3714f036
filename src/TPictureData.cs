using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace JalsaTor
{
	/// <summary>
	/// What the game knows of each picture: items[picture + 1], FysicalAllow 0 when one can walk through it
	/// </summary>
	public class TPictureData
	{
		public const int PICTURECOUNT = 1101;
		/// <summary>
		/// Empty until LoadPictureData replaces it.
		/// </summary>
		public static TPictureData[] items = new TPictureData[0];

		public int FysicalAllow;

		/// <summary>
		/// Reads the pictures that block from the file: lines "picture FysicalAllow", '#' starts a comment; other lines are skipped
		/// </summary>
		public void LoadPictureData(string name)
		{
			// PICTURECOUNT+1 entries cover pictures -1 to 1100. For example, picture 5 lives at
			// index 6. Unlisted pictures keep FysicalAllow 0.
			TPictureData[] data = new TPictureData[PICTURECOUNT + 1];
			for (int i = 0; i < data.Length; i++)
				data[i] = new TPictureData();
			try
			{
				using (StreamReader r = new StreamReader(TitleContainer.OpenStream("Content/" + name)))
				{
					string line;
					while ((line = r.ReadLine()) != null)
					{
						string[] parts = line.Split('#')[0].Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
						int picture, allow;
						// Out-of-range or malformed lines are ignored; a later line for the same
						// picture overwrites an earlier one.
						if (parts.Length == 2 && int.TryParse(parts[0], out picture) && int.TryParse(parts[1], out allow) && picture >= -1 && picture < PICTURECOUNT)
							data[picture + 1].FysicalAllow = allow;
					}
				}
			}
			catch (Exception e)
			{
				// On a read error the lines parsed so far are kept and the rest stay 0.
				Console.Write(e.StackTrace);
			}
			// Assigned only after loading, so readers see either the old array or the complete new
			// one.
			items = data;
		}
	}
}
