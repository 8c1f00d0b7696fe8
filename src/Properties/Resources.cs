// Placeholder for the program's missing art: the button images and the window icon are blank
// images made in code, not the real pictures.
using System.Drawing;

namespace Welretro.Properties
{
	internal class Resources
	{
		internal static Bitmap selectall
		{
			get { return new Bitmap(24, 24); }
		}

		internal static Bitmap deselectall
		{
			get { return new Bitmap(24, 24); }
		}

		internal static Icon selvitroIcon
		{
			get { return Icon.FromHandle(new Bitmap(32, 32).GetHicon()); }
		}
	}
}
