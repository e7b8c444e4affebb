// Stand-in for the WindowsForms BlazorWebView (package not served here): a plain control with
// the members the tray program sets. It renders nothing; on Windows the real package hosts the
// components in WebView2.
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace Microsoft.AspNetCore.Components.WebView.WindowsForms
{
    public class BlazorWebView : Control
    {
        public string HostPage { get; set; }
        public IServiceProvider Services { get; set; }
        public RootComponentsCollection RootComponents { get; } = new RootComponentsCollection();
        public event EventHandler<BlazorWebViewInitializingEventArgs> BlazorWebViewInitializing;

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Here the event fires with empty args as soon as the handle exists; the real control
            // raises it while starting WebView2, and its args also carry the browser folder and
            // environment options.
            BlazorWebViewInitializing?.Invoke(this, new BlazorWebViewInitializingEventArgs());
        }
    }

    public class RootComponent
    {
        public RootComponent(string selector, Type componentType)
        {
            Selector = selector;
            ComponentType = componentType;
        }

        public string Selector { get; }
        public Type ComponentType { get; }
    }

    public class RootComponentsCollection : Collection<RootComponent>
    {
        public void Add<TComponent>(string selector) where TComponent : IComponent
            => Add(new RootComponent(selector, typeof(TComponent)));
    }

    public class BlazorWebViewInitializingEventArgs : EventArgs
    {
        public string UserDataFolder { get; set; }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class BlazorWebViewServiceCollectionExtensions
    {
        public static IServiceCollection AddWindowsFormsBlazorWebView(this IServiceCollection services)
            => services.AddBlazorWebView();
    }
}
