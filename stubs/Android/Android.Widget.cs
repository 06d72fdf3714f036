// Stand-in for the Android.Widget views of the About dialog: a layout that holds the
// fields, text fields and check boxes. AlertDialog (Android.App.cs) asks
// for their values in the console.
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
	public class LinearLayout : View
	{
		public readonly List<View> Children = new List<View>();

		public LinearLayout(Context context) : base(context)
		{
		}

		public void AddView(View child)
		{
			Children.Add(child);
		}
	}

	public class EditText : View
	{
		public EditText(Context context) : base(context)
		{
		}

		public string Hint { get; set; }
		public string Text { get; set; }
	}

	public class CheckBox : View
	{
		public CheckBox(Context context) : base(context)
		{
		}

		public string Text { get; set; }
		public bool Checked { get; set; }
	}

}
