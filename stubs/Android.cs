// Stand-in for the Android calls that MainPage makes: Android is not on this machine.
// Just what the page calls; a toast is printed.
namespace Android.App
{
    public static class Application
    {
        public static Android.Content.Context Context { get; } = new();
    }
}

namespace Android.Content
{
    public class Context { }
}

namespace Android.Widget
{
    public enum ToastLength { Short }

    public class Toast
    {
        private readonly string _text;

        private Toast(string text) => _text = text;

        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration) => new(text);

        public void Show() => Console.WriteLine("Toast: " + _text);
    }
}
