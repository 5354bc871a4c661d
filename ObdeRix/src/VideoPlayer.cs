/*
 * View with one bindable string, SourceUrl, backed by BindableProperty so XAML and bindings can
 * set and read it.
 */
using Xamarin.Forms;

namespace ObdeRix
{
    public class VideoPlayer : View
    {
        public static readonly BindableProperty SourceUrlProperty = BindableProperty.Create(nameof(SourceUrl), 
            typeof(string), typeof(VideoPlayer));

        public string SourceUrl
        {
            set => SetValue(SourceUrlProperty, value);
            get => (string)GetValue(SourceUrlProperty);
        }
    }
}
