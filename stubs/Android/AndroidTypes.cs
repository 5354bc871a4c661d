// Stand-in for the Android types MainActivity uses (Mono.Android): a plain phone, no device.
using System;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public bool MainLauncher { get; set; }
		public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
	}

	public class Activity
	{
		public Android.Views.Window Window { get; } = new Android.Views.Window();

		protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
		{
		}

		internal void Create(Android.OS.Bundle savedInstanceState)
		{
			OnCreate(savedInstanceState);
		}
	}
}

namespace Android.OS
{
	/// <summary>
	/// This Bundle stores nothing, unlike Android's Bundle, which holds saved key-value state.
	/// </summary>
	public class Bundle
	{
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges
	{
		Orientation = 0x80,
		ScreenSize = 0x400
	}
}

namespace Android.Content.Res
{
	public class Configuration
	{
	}
}

namespace Android.Views
{
	[Flags]
	public enum WindowManagerFlags
	{
		KeepScreenOn = 0x80
	}

	public class Window
	{
		public WindowManagerFlags Flags { get; private set; }

		public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
		{
			Flags = (Flags & ~mask) | (flags & mask);
		}
	}
}

namespace Android.Runtime
{
	public sealed class RegisterAttribute : Attribute
	{
	}
}

namespace Android.Provider
{
	public static class Settings
	{
	}
}

namespace Java.Lang
{
	public class Exception : System.Exception
	{
	}
}
