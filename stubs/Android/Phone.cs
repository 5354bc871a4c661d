// Stand-in for the phone itself: plays the Android launcher's part (starts the activity marked
// MainLauncher), shows the top page as text and takes typed touches. The same calls drive the app
// in-process for the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xamarin.Forms;

namespace Android
{
	public static class Phone
	{
		static readonly object alertSubscriber = new object();
		static MainLoop loop;
		static Application app;
		static NavigationPage navigation;
		static Page shown;

		/// <summary>
		/// The screen is fixed at 360 by 640 and is set back to that on each Launch, whereas a real
		/// device reports its own display size.
		/// </summary>
		public static double Width { get; private set; } = 360;
		public static double Height { get; private set; } = 640;
		public static bool Quitting { get; private set; }

		public static MainLoop Loop => loop ?? (loop = new MainLoop());

		/// <summary>Starts the activity marked MainLauncher, as the Android launcher does.</summary>
		public static string Launch()
		{
			var activityType = FindMainLauncher();
			Quitting = false;
			Width = 360;
			Height = 640;
			Loop.Reset();
			Loop.Invoke(() =>
			{
				var activity = (App.Activity)Activator.CreateInstance(activityType);
				activity.Create(null);
				return 0;
			});
			return Settle(1);
		}

		static Type FindMainLauncher()
		{
			foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
			{
				var name = Path.GetFileNameWithoutExtension(file);
				if (name.StartsWith("System.") || name.StartsWith("Microsoft.") || name.StartsWith("xunit") || name.StartsWith("Xamarin.Forms"))
					continue;
				Type[] types;
				try { types = Assembly.Load(new AssemblyName(name)).GetTypes(); }
				catch (Exception) { continue; }
				var found = types.FirstOrDefault(t => t.GetCustomAttribute<App.ActivityAttribute>()?.MainLauncher == true);
				if (found != null)
					return found;
			}
			throw new InvalidOperationException("No activity is marked MainLauncher");
		}

		internal static void Attach(Application application)
		{
			app = application;
			shown = null;
			MessagingCenter.Unsubscribe<Page, Xamarin.Forms.Internals.AlertArguments>(alertSubscriber, Page.AlertSignalName);
			// No dialog is ever shown. The stub prints the alert and answers it at once, true
			// whenever the alert has an accept button. On Android, Xamarin.Forms shows a dialog
			// and completes the alert only when the user taps one of its buttons.
			MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.AlertArguments>(alertSubscriber, Page.AlertSignalName, (page, alert) =>
			{
				Console.WriteLine("ALERT " + alert.Title + ": " + alert.Message);
				alert.SetResult(alert.Accept != null);
			});
			app.ModalPushed += (s, e) => ShowTop();
			app.ModalPopped += (s, e) => ShowTop();
			app.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == nameof(Application.MainPage))
					ShowTop();
			};
			ShowTop();
		}

		internal static void Quit()
		{
			Quitting = true;
		}

		/// <summary>The page on top: the modal stack first, then the navigation page's current page.</summary>
		public static Page TopPage()
		{
			var main = app?.MainPage;
			if (main == null)
				return null;
			var modals = main.Navigation.ModalStack;
			if (modals.Count > 0)
				return modals[modals.Count - 1];
			return main is NavigationPage nav ? nav.CurrentPage : main;
		}

		// Sends Appearing to the page that came to the top and Disappearing to the one that left,
		// and lays the top page out at the screen's size.
		static void ShowTop()
		{
			if (app.MainPage is NavigationPage nav && nav != navigation)
			{
				navigation = nav;
				nav.Pushed += (s, e) => ShowTop();
				nav.Popped += (s, e) => ShowTop();
				nav.PoppedToRoot += (s, e) => ShowTop();
			}
			var top = TopPage();
			if (top == shown)
				return;
			var old = shown;
			shown = top;
			old?.SendDisappearing();
			if (top != null)
			{
				LayOut(top);
				top.SendAppearing();
			}
		}

		static void LayOut(Page page)
		{
			Enable(page);
			page.Layout(new Rectangle(0, 0, Width, Height));
		}

		static void Enable(Element element)
		{
			if (element is VisualElement visual && !visual.IsPlatformEnabled)
				visual.IsPlatformEnabled = true;
			foreach (var child in ((IElementController)element).LogicalChildren)
				Enable(child);
		}

		/// <summary>Runs one typed touch, lets the app work for about a second, and returns the screen.</summary>
		public static string Do(string command)
		{
			var parts = command.Trim().Split(new[] { ' ' }, 2);
			var verb = parts[0];
			var rest = parts.Length > 1 ? parts[1].Trim() : "";
			var seconds = 1.0;
			string error = null;
			switch (verb)
			{
				case "wait":
					seconds = double.Parse(rest, CultureInfo.InvariantCulture);
					break;
				case "screen":
				case "":
					seconds = 0;
					break;
				case "quit":
					Quitting = true;
					return "";
				default:
					error = Loop.Invoke(() => Touch(verb, rest));
					break;
			}
			var screen = Settle(seconds);
			return error == null ? screen : error + Environment.NewLine + screen;
		}

		static string Settle(double seconds)
		{
			if (seconds > 0)
				Thread.Sleep(TimeSpan.FromSeconds(seconds));
			return Screen();
		}

		static string Touch(string verb, string args)
		{
			var top = TopPage();
			if (top == null)
				return "NO PAGE";
			Enable(top);
			var names = Names(top);
			var views = Visible(top).ToList();
			string target = args, value = "";
			if (verb == "type" || verb == "pick")
			{
				var split = args.Split(new[] { ' ' }, 2);
				target = split[0];
				value = split.Length > 1 ? split[1] : "";
			}
			Element Find(Func<Element, bool> kind, Func<Element, string> text = null) =>
				views.FirstOrDefault(v => kind(v) && names.TryGetValue(v, out var n) && n == target)
				?? views.FirstOrDefault(v => kind(v) && text != null && text(v) == target);

			switch (verb)
			{
				case "tap":
					var button = (Button)Find(v => v is Button, v => ((Button)v).Text);
					if (button != null)
					{
						if (button.IsEnabled)
							((IButtonController)button).SendClicked();
						return null;
					}
					var label = (View)Find(v => v is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any(), v => (v as Label)?.Text);
					if (label == null)
						break;
					foreach (var tap in label.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
						tap.SendTapped(label);
					return null;
				case "type":
					switch (Find(v => v is Entry || v is DatePicker || v is TimePicker || v is Stepper))
					{
						case Entry entry:
							entry.Text = value;
							return null;
						case DatePicker date:
							date.Date = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
							return null;
						case TimePicker time:
							time.Time = TimeSpan.ParseExact(value, @"hh\:mm", CultureInfo.InvariantCulture);
							return null;
						case Stepper stepper:
							stepper.Value = double.Parse(value, CultureInfo.InvariantCulture);
							return null;
					}
					break;
				case "toggle":
					if (Find(v => v is Switch) is Switch toggle)
					{
						toggle.IsToggled = !toggle.IsToggled;
						return null;
					}
					break;
				case "pick":
					if (Find(v => v is ListView) is ListView list)
					{
						var items = list.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
						if (!int.TryParse(value, out var index) || index < 0 || index >= items.Count)
							return "NO ROW " + value;
						list.NotifyRowTapped(index, null);
						return null;
					}
					break;
				case "back":
					// The result of SendBackButtonPressed is ignored, so nothing closes when no
					// page handles back. On Android, an unhandled back press falls through to the
					// activity's default, which finishes it.
					if (app.MainPage.Navigation.ModalStack.Count > 0)
						top.SendBackButtonPressed();
					else
						app.MainPage.SendBackButtonPressed();
					ShowTop();
					return null;
				case "rotate":
					// Rotation only swaps width and height and lays out the top page again. On
					// Android, an activity that does not declare orientation changes is destroyed
					// and created anew when the device turns.
					var width = Width;
					Width = Height;
					Height = width;
					LayOut(top);
					return null;
				case "sleep":
					// Sleep and resume are sent straight to the Application here, without the
					// activity pause and resume steps that raise them on Android.
					app.SendSleep();
					return null;
				case "resume":
					app.SendResume();
					return null;
				default:
					return "UNKNOWN COMMAND " + verb;
			}
			return "NOT FOUND " + args;
		}

		/// <summary>The top page as text, one line per visible view in tree order.</summary>
		public static string Screen()
		{
			return Loop.Invoke(() =>
			{
				var top = TopPage();
				if (top == null)
					return "";
				ShowTop();
				Enable(top);
				var text = new StringBuilder();
				text.AppendLine("--- " + top.GetType().Name + " ---");
				Print(top, Names(top), text, "");
				return text.ToString();
			});
		}

		// The x:Name of each named view: the page's fields that hold it.
		static Dictionary<Element, string> Names(Page page)
		{
			var names = new Dictionary<Element, string>();
			foreach (var field in page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
			{
				if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(page) is Element element && !names.ContainsKey(element))
					names[element] = field.Name;
			}
			return names;
		}

		static IEnumerable<Element> Visible(Element element)
		{
			if (element is VisualElement visual && !visual.IsVisible)
				yield break;
			yield return element;
			if (element is ListView)
				yield break;
			foreach (var child in ((IElementController)element).LogicalChildren)
				foreach (var view in Visible(child))
					yield return view;
		}

		static void Print(Element element, Dictionary<Element, string> names, StringBuilder text, string indent)
		{
			if (element is VisualElement visual && !visual.IsVisible)
				return;
			names.TryGetValue(element, out var name);
			switch (element)
			{
				case Button button:
					text.AppendLine(indent + "[" + button.Text + "]" + (name == null ? "" : " " + name));
					return;
				case Label label:
					var caption = label.Text ?? label.FormattedText?.ToString();
					if (!string.IsNullOrWhiteSpace(caption))
						text.AppendLine(indent + caption);
					return;
				case Entry entry:
					var typed = entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text;
					text.AppendLine(indent + (name ?? entry.Placeholder) + ": \"" + typed + "\"");
					return;
				case DatePicker date:
					text.AppendLine(indent + name + ": \"" + date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "\"");
					return;
				case TimePicker time:
					text.AppendLine(indent + name + ": \"" + time.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture) + "\"");
					return;
				case Stepper stepper:
					text.AppendLine(indent + name + ": \"" + stepper.Value.ToString(CultureInfo.InvariantCulture) + "\"");
					return;
				case Switch toggle:
					text.AppendLine(indent + name + ": " + (toggle.IsToggled ? "on" : "off"));
					return;
				case ListView list:
					PrintRows(list, name, text, indent);
					return;
			}
			var player = element.GetType().GetProperty("MediaPlayer")?.GetValue(element);
			if (player != null)
				text.AppendLine(indent + name + ": " + PlayerText(player));
			foreach (var child in ((IElementController)element).LogicalChildren)
				Print(child, names, text, indent);
		}

		// A media player shows the media it was given.
		static string PlayerText(object player)
		{
			var media = player.GetType().GetProperty("Media")?.GetValue(player);
			var mrl = media?.GetType().GetProperty("Mrl")?.GetValue(media)?.ToString() ?? "(no media)";
			(media as IDisposable)?.Dispose();
			return mrl;
		}

		static void PrintRows(ListView list, string name, StringBuilder text, string indent)
		{
			if (name != null)
				text.AppendLine(indent + name + ":");
			var index = 0;
			foreach (var item in list.ItemsSource ?? new object[0])
			{
				var row = new StringBuilder();
				if (list.ItemTemplate?.CreateContent() is Cell cell)
				{
					cell.BindingContext = item;
					if (cell is TextCell textCell)
						row.Append(textCell.Text + (string.IsNullOrEmpty(textCell.Detail) ? "" : " " + textCell.Detail));
					else if (cell is ViewCell viewCell)
					{
						var lines = new StringBuilder();
						Print(viewCell.View, new Dictionary<Element, string>(), lines, "");
						row.Append(string.Join("  ", lines.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)));
					}
				}
				else
					row.Append(item);
				text.AppendLine(indent + "  [" + index++ + "] " + row);
			}
		}
	}
}
