// Stand-in for the Android.Views members that the game calls: the game's View and its
// system UI flags. The launcher gives the game the whole screen, so the flags are kept
// and nothing else is done with them.
using System;

namespace Android.Views
{
	[Flags]
	public enum SystemUiFlags
	{
		Visible = 0,
		LowProfile = 1,
		HideNavigation = 2,
		Fullscreen = 4,
		LayoutStable = 256,
		LayoutHideNavigation = 512,
		LayoutFullscreen = 1024,
		Immersive = 2048,
		ImmersiveSticky = 4096
	}

	public enum StatusBarVisibility
	{
		Visible = 0,
		Hidden = 1
	}

	public class View
	{
		public View(Android.Content.Context context)
		{
			Context = context;
		}

		public Android.Content.Context Context { get; }

		public StatusBarVisibility SystemUiVisibility { get; set; }
	}
}
