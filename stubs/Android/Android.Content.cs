// Stand-in for Android.Content.Context: the system services that the game asks for
// (the vibrator).
namespace Android.Content
{
	public class Context
	{
		public const string VibratorService = "vibrator";

		readonly Android.OS.Vibrator vibrator = new Android.OS.Vibrator();

		public object GetSystemService(string name)
		{
			return name == VibratorService ? vibrator : null;
		}
	}
}
