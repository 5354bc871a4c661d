// Stand-in for the Android launcher: starts the activity marked MainLauncher, prints the screen,
// then takes one touch a line from standard input and prints the screen after each.
using System;

static class Program
{
	static void Main()
	{
		Console.Write(Android.Phone.Launch());
		string line;
		while (!Android.Phone.Quitting && (line = Console.ReadLine()) != null)
			Console.Write(Android.Phone.Do(line));
	}
}
