// Stand-in for Android.Runtime.ResourceIdManager of Xamarin.Android: on the first call
// it runs the app's Resource.UpdateIdValues, which hands the app's resource ids to the
// libraries (HockeyApp), as Xamarin.Android does at start.
using System.Reflection;

namespace Android.Runtime
{
	public static class ResourceIdManager
	{
		static bool updated;

		public static void UpdateIdValues()
		{
			if (updated)
				return;
			updated = true;
			foreach (System.Type t in Assembly.GetExecutingAssembly().GetTypes())
			{
				if (t.Name == "Resource" && t.Namespace != "HockeyApp")
					t.GetMethod("UpdateIdValues", BindingFlags.Public | BindingFlags.Static)?.Invoke(null, null);
			}
		}
	}
}
