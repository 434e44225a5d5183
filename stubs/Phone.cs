// Stand-in for the Android phone, which is not on this machine, and the program's start here.
// It plays the phone's UI thread, flashlight, clipboard and action sheet, prints what the page
// shows, and turns each typed line into a tap on the page.
using System.Diagnostics;
using System.Reflection;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;

namespace MorseBlinker;

public class Phone : IDispatcherProvider, IDispatcher, IFlashlight, IClipboard, IServiceProvider
{
    private static readonly Type AlertSubscription =
        typeof(Window).Assembly.GetType("Microsoft.Maui.Controls.Platform.IAlertManagerSubscription")!;

    private readonly Stopwatch _lit = new();
    private readonly IServiceProvider _services;
    private readonly object _alerts;
    private ActionSheetArguments? _sheet;
    private string? _clipboard;

    public MainPage Page { get; }

    public static void Main()
    {
        var phone = new Phone();
        for (string? line; (line = Console.ReadLine()) != null;)
            phone.Type(line);
    }

    public Phone()
    {
        DispatcherProvider.SetCurrent(this);
        SetDefault(typeof(Flashlight));
        SetDefault(typeof(Clipboard));
        _alerts = DispatchProxy.Create(AlertSubscription, typeof(SheetProxy));
        ((SheetProxy)_alerts).Phone = this;

        var app = MauiProgram.CreateMauiApp();
        _services = app.Services;
        var context = new MauiContext(this);
        var window = (Window)app.Services.GetRequiredService<IApplication>().CreateWindow(new ActivationState(context));
        Join(new WindowHandler(), window, context);
        Page = (MainPage)window.Page!;
        Join(new PageHandler(), Page, context);

        Console.WriteLine("Morse Table");
        foreach (var item in Page.FindByName<CollectionView>("MorseTable").ItemsSource.Cast<Clases.MorseItem>())
            Console.WriteLine($"{item.Letter} {item.Morse}");
        var output = Page.FindByName<Label>("Output");
        output.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == Label.TextProperty.PropertyName)
                Console.WriteLine("Output: " + output.Text);
        };
    }

    /// <summary>One typed line: the answer to an open action sheet, or a tap on the page.</summary>
    public void Type(string line)
    {
        if (_sheet is { } sheet)
        {
            _sheet = null;
            // A line that is none of the sheet's buttons is a tap beside it, which dismisses it.
            sheet.SetResult(sheet.Buttons.Append(sheet.Cancel).Contains(line) ? line : null);
        }
        else if (line.StartsWith("text "))
            Page.FindByName<Entry>("TextInput").Text = line["text ".Length..];
        else if (line == "output")
        {
            var output = Page.FindByName<Label>("Output");
            typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(output.GestureRecognizers.OfType<TapGestureRecognizer>().Single(), [output, null]);
        }
        else if (Page.GetVisualTreeDescendants().OfType<ImageButton>()
                     .FirstOrDefault(b => ((FileImageSource)b.Source).File == line + ".png") is { } button)
            button.SendClicked();
        else
            Console.WriteLine($"No control \"{line}\" on the page");
    }

    private void SetDefault(Type essential) =>
        essential.GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [this]);

    private static void Join(IElementHandler handler, IElement element, IMauiContext context)
    {
        handler.SetMauiContext(context);
        handler.SetVirtualView(element);
    }

    private void ShowSheet(ActionSheetArguments sheet)
    {
        _sheet = sheet;
        Console.WriteLine(sheet.Title);
        foreach (var button in sheet.Buttons.Append(sheet.Cancel))
            Console.WriteLine("  " + button);
    }

    public object? GetService(Type serviceType) => serviceType == AlertSubscription ? _alerts : _services.GetService(serviceType);

    // The UI thread: everything runs where it is asked for.
    public IDispatcher GetForCurrentThread() => this;
    public bool IsDispatchRequired => false;
    public bool Dispatch(Action action) { action(); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action) => throw new NotSupportedException();
    public IDispatcherTimer CreateTimer() => throw new NotSupportedException();

    // The flashlight: each flash is printed when it ends, with how long it was lit.
    public Task<bool> IsSupportedAsync() => Task.FromResult(true);
    public Task TurnOnAsync() { _lit.Restart(); return Task.CompletedTask; }
    public Task TurnOffAsync() { Console.WriteLine($"Flash {_lit.ElapsedMilliseconds} ms"); return Task.CompletedTask; }

    // The clipboard.
    public bool HasText => _clipboard is not null;
    public event EventHandler<EventArgs>? ClipboardContentChanged;
    public Task SetTextAsync(string? text)
    {
        _clipboard = text;
        Console.WriteLine("Clipboard: " + text);
        ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }
    public Task<string?> GetTextAsync() => Task.FromResult(_clipboard);

    private class WindowHandler() : ElementHandler<IElement, object>(new PropertyMapper<IElement, WindowHandler>())
    {
        protected override object CreatePlatformElement() => new();
    }

    private class PageHandler() : ViewHandler<IView, object>(new PropertyMapper<IView, PageHandler>())
    {
        protected override object CreatePlatformView() => new();
    }

    // The window's alert subscription: an action sheet goes to the phone, which shows it.
    public class SheetProxy : DispatchProxy
    {
        public Phone? Phone;

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            if (method?.Name == "OnActionSheetRequested")
                Phone!.ShowSheet((ActionSheetArguments)args![1]!);
            return null;
        }
    }
}
