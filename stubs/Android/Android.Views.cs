// Stand-in for the Android.Views members that the game calls: the game's View and its
// system UI flags. The launcher gives the game the whole screen, so the flags are kept
// and nothing else is done with them.
using System;

namespace Android.Views
{
	[Flags]
	public enum SystemUiFlags
	{
		HideNavigation = 2,
		Fullscreen = 4,
		LayoutStable = 256,
		LayoutHideNavigation = 512,
		LayoutFullscreen = 1024,
		ImmersiveSticky = 4096
	}

	public enum StatusBarVisibility
	{
	}

	public class View
	{
		public View(Android.Content.Context context)
		{
		}

		public StatusBarVisibility SystemUiVisibility { get; set; }
	}
}
