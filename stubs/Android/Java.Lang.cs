// Stand-in for the Java.Lang types of Xamarin.Android that the game calls: Object and
// String (used as lock objects, String.GetBytes), Exception, Math and Character.ForDigit.
// Each does what the Java method does, on .NET.
using System.Text;

namespace Java.Lang
{
	public class Object
	{
	}

	public class String : Object
	{
		readonly string value;

		public String() : this("")
		{
		}

		public String(string value)
		{
			this.value = value;
		}

		// Java's String.getBytes(): the platform's default charset, UTF-8 on Android
		public byte[] GetBytes()
		{
			return Encoding.UTF8.GetBytes(value);
		}

		public override string ToString()
		{
			return value;
		}
	}

	public class Exception : System.Exception
	{
		public Exception(string message) : base(message)
		{
		}

		public void PrintStackTrace()
		{
			System.Console.Error.WriteLine(ToString());
		}
	}

	public static class Math
	{
		// Java's Math.round: floor(x + 0.5), int for float and long for double
		public static int Round(float a)
		{
			return (int)System.Math.Floor(a + 0.5f);
		}

		public static long Round(double a)
		{
			return (long)System.Math.Floor(a + 0.5d);
		}

		public static int Abs(int a)
		{
			return System.Math.Abs(a);
		}

		public static float Abs(float a)
		{
			return System.Math.Abs(a);
		}

		public static double Ceil(double a)
		{
			return System.Math.Ceiling(a);
		}

		public static double Sqrt(double a)
		{
			return System.Math.Sqrt(a);
		}
	}

	public static class Character
	{
		// the digit's character in the radix, '\0' when it is not one
		public static char ForDigit(int digit, int radix)
		{
			if (radix < 2 || radix > 36 || digit < 0 || digit >= radix)
				return '\0';
			return (char)(digit < 10 ? '0' + digit : 'a' + digit - 10);
		}
	}
}
