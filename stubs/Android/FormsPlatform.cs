// Stand-in for Xamarin.Forms' Android platform: Forms.Init installs headless platform services
// whose one main-thread loop runs BeginInvokeOnMainThread work, Device.StartTimer timers and
// async continuations; FormsApplicationActivity.LoadApplication hands the app to the phone.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static bool IsInitialized { get; private set; }

		public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
		{
			Device.PlatformServices = new HeadlessPlatformServices(Android.Phone.Loop);
			Device.Info = new HeadlessDeviceInfo();
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResources>();
			IsInitialized = true;
		}
	}

	class HeadlessDeviceInfo : DeviceInfo
	{
		public override Size PixelScreenSize => new Size(Android.Phone.Width, Android.Phone.Height);
		public override Size ScaledScreenSize => PixelScreenSize;
		/// <summary>
		/// Fixed at 1 here, so pixel and scaled sizes are equal, while a real Android device
		/// reports its display density.
		/// </summary>
		public override double ScalingFactor => 1;
	}

	class HeadlessSystemResources : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources()
		{
			return new ResourceDictionary();
		}
	}

	class HeadlessTicker : Ticker
	{
		bool enabled;

		protected override void EnableTimer()
		{
			enabled = true;
			Device.StartTimer(TimeSpan.FromMilliseconds(16), () =>
			{
				if (enabled)
					SendSignals();
				return enabled;
			});
		}

		protected override void DisableTimer()
		{
			enabled = false;
		}
	}

	class HeadlessPlatformServices : IPlatformServices
	{
		readonly Android.MainLoop loop;

		public HeadlessPlatformServices(Android.MainLoop loop)
		{
			this.loop = loop;
		}

		public bool IsInvokeRequired => !loop.IsLoopThread;
		public string RuntimePlatform => Device.Android;
		/// <summary>
		/// Always Light here; Xamarin.Forms on Android reports the device's current theme.
		/// </summary>
		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public void BeginInvokeOnMainThread(Action action) => loop.Enqueue(action);
		public void StartTimer(TimeSpan interval, Func<bool> callback) => loop.StartTimer(interval, callback);
		public Ticker CreateTicker() => new HeadlessTicker();
		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
		public string GetHash(string input) => GetMD5Hash(input);

		public string GetMD5Hash(string input)
		{
			using (var md5 = MD5.Create())
				return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
		}

		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Micro: return 10;
				case NamedSize.Small: case NamedSize.Caption: return 12;
				case NamedSize.Medium: case NamedSize.Subtitle: return 16;
				case NamedSize.Large: return 20;
				case NamedSize.Title: return 22;
				case NamedSize.Header: return 24;
				default: return 14;
			}
		}

		public Color GetNamedColor(string name) => Color.Default;

		public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
		{
			using (var client = new HttpClient())
				return new MemoryStream(await client.GetByteArrayAsync(uri));
		}

		/// <summary>
		/// Throws here, while Xamarin.Forms on Android returns an isolated storage store for the
		/// app.
		/// </summary>
		public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
		/// <summary>
		/// Only prints the URI, while Xamarin.Forms on Android starts an activity to view it.
		/// </summary>
		public void OpenUriAction(Uri uri) => Console.WriteLine("OPEN " + uri);
		public void QuitApplication() => Android.Phone.Quit();

		// A text screen has no native widgets: text takes 8 units a character and 20 a line.
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
		{
			var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? "";
			var width = Math.Min(double.IsInfinity(widthConstraint) ? 10000 : widthConstraint, Math.Max(40, text.Length * 8 + 16));
			return new SizeRequest(new Size(width, view is Entry || view is Button ? 40 : 20));
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public class FormsApplicationActivity : global::Android.App.Activity
	{
		protected void LoadApplication(Application application)
		{
			Application.Current = application;
			global::Android.Phone.Attach(application);
			application.SendStart();
		}
	}
}

namespace Android
{
	/// <summary>
	/// The phone's one main thread: work posted to it and timers run there one at a time, and it
	/// is the synchronization context of the app's async code.
	/// </summary>
	public sealed class MainLoop : SynchronizationContext
	{
		class Timer
		{
			public long Due;
			public TimeSpan Interval;
			public Func<bool> Callback;
			public int Generation;
		}

		readonly object gate = new object();
		readonly Queue<Action> work = new Queue<Action>();
		readonly List<Timer> timers = new List<Timer>();
		readonly Stopwatch clock = Stopwatch.StartNew();
		readonly Thread thread;
		int generation;

		public MainLoop()
		{
			thread = new Thread(Run) { IsBackground = true, Name = "main" };
			thread.Start();
		}

		public bool IsLoopThread => Thread.CurrentThread == thread;

		public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

		public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });

		public void Enqueue(Action action)
		{
			lock (gate)
			{
				work.Enqueue(action);
				Monitor.PulseAll(gate);
			}
		}

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			lock (gate)
			{
				timers.Add(new Timer { Due = clock.ElapsedMilliseconds + (long)interval.TotalMilliseconds, Interval = interval, Callback = callback, Generation = generation });
				Monitor.PulseAll(gate);
			}
		}

		/// <summary>Runs f on the main thread and returns its result.</summary>
		public T Invoke<T>(Func<T> f)
		{
			if (IsLoopThread)
				return f();
			var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			Enqueue(() =>
			{
				try { done.SetResult(f()); }
				catch (Exception e) { done.SetException(e); }
			});
			return done.Task.GetAwaiter().GetResult();
		}

		/// <summary>Drops the timers and work of an app that is gone.</summary>
		public void Reset()
		{
			lock (gate)
			{
				generation++;
				timers.Clear();
				work.Clear();
			}
		}

		void Run()
		{
			SetSynchronizationContext(this);
			while (true)
			{
				Action next;
				lock (gate)
				{
					while (true)
					{
						if (work.Count > 0)
						{
							next = work.Dequeue();
							break;
						}
						var now = clock.ElapsedMilliseconds;
						var timer = timers.OrderBy(t => t.Due).FirstOrDefault();
						if (timer != null && timer.Due <= now)
						{
							timers.Remove(timer);
							next = () => RunTimer(timer);
							break;
						}
						Monitor.Wait(gate, timer == null ? Timeout.Infinite : (int)(timer.Due - now));
					}
				}
				try
				{
					next();
				}
				catch (Exception e)
				{
					// The exception is printed and the loop keeps running, whereas an unhandled
					// exception on Android's main thread ends the app.
					Console.Error.WriteLine("CRASH " + e);
				}
			}
		}

		void RunTimer(Timer timer)
		{
			if (!timer.Callback())
				return;
			lock (gate)
			{
				if (timer.Generation != generation)
					return;
				timer.Due = clock.ElapsedMilliseconds + (long)timer.Interval.TotalMilliseconds;
				timers.Add(timer);
			}
		}
	}
}
