// Plain stand-ins for the Google Play services that the app uses, which cannot be had
// here: the ad banner (no ad is ever served, so it takes no room), in-app billing (every
// purchase answers unpaid; only a test's own call can make it answer paid) and Play Games
// sign-in (nobody is signed in).
using System;
using Android.Content;
using Android.Views;

namespace PlayServices
{
	public class AdView : View
	{
		public AdView(Context context) : base(context)
		{
		}

		public int Height
		{
			get { return 0; }
		}

		/// <summary>
		/// This does nothing here, whereas Google's AdView.LoadAd requests an ad to show.
		/// </summary>
		public void LoadAd()
		{
		}
	}

	public static class Billing
	{
		static bool answerpaid;

		// for tests only: the next purchases answer paid
		public static void AnswerPaidInTest(bool paid)
		{
			answerpaid = paid;
		}

		public static bool Purchase(string productid)
		{
			Console.WriteLine("Billing: purchase of " + productid + (answerpaid ? " paid" : " not paid"));
			return answerpaid;
		}
	}

	public class GamesSignIn
	{
		public bool IsConnected
		{
			get { return false; }
		}

		public void Connect()
		{
			Console.WriteLine("Play Games: nobody signed in");
		}

		public void Disconnect()
		{
		}
	}
}
