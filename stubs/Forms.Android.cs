// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init makes the real Xamarin.Forms core
// usable, the activity shows the application's main page, and renderers are made through Xamarin.Forms'
// registrar and keep an element's focus in step with their view.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using Android.Content;
using Android.OS;
using StandIn;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class PlatformServices : IPlatformServices
        {
            /// <summary>
            /// Always false, so callers never hand work over to a main thread here; Xamarin.Forms
            /// on Android reports true when it is called off the UI thread.
            /// </summary>
            public bool IsInvokeRequired => false;
            public OSAppTheme RequestedTheme => Host.Current.NightMode ? OSAppTheme.Dark : OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// Runs the action at once, on the calling thread, before returning; Xamarin.Forms on
            /// Android posts it to the main looper to run later.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action) => action();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public void StartTimer(TimeSpan interval, Func<bool> callback) => Host.Current.Post((long)interval.TotalMilliseconds, () => { if (callback()) StartTimer(interval, callback); });
            /// <summary>
            /// Every named size is 14 here, whatever the size or element type; Xamarin.Forms on
            /// Android gives a size that depends on the NamedSize.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
            /// <summary>
            /// Only writes a line; Xamarin.Forms on Android starts a view intent for the URI.
            /// </summary>
            public void OpenUriAction(Uri uri) => Host.Current.Show($"uri opened: {uri}");
            public Ticker CreateTicker() => throw new NotSupportedException();
            public string GetHash(string input) => throw new NotSupportedException();
            public string GetMD5Hash(string input) => throw new NotSupportedException();
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void QuitApplication() => throw new NotSupportedException();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Derives from plain Activity, not from AppCompatActivity as the Xamarin.Forms class does.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;
        Page page;
        readonly List<IVisualElementRenderer> renderers = new List<IVisualElementRenderer>();

        protected void LoadApplication(Application application)
        {
            this.application = application;
            application.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) ShowMainPage(); };
            ShowMainPage();
        }

        /// <summary>
        /// Makes a renderer for the main page and each of its visual descendants, then sends
        /// Appearing; the page shown before gets Disappearing and its renderers are disposed.
        /// </summary>
        void ShowMainPage()
        {
            page?.SendDisappearing();
            renderers.ForEach(r => r.View.Dispose());
            renderers.Clear();
            page = application.MainPage;
            foreach (var element in new Element[] { page }.Concat(((IElementController)page).Descendants()).OfType<VisualElement>())
                renderers.Add(Platform.CreateRendererWithContext(element, this));
            page.SendAppearing();
            Host.Current.Show($"Forms application {application.GetType().Name} shows {page.GetType().Name}");
        }
    }

    public static class Platform
    {
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context) ?? new VisualElementRenderer<VisualElement>(context);
            renderer.SetElement(element);
            return renderer;
        }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }
        global::Android.Views.View View { get; }
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        public VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        public global::Android.Views.View View => this;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null) ((IVisualElementController)oldElement).FocusChangeRequested -= OnFocusChangeRequested;
            Element = (TElement)element;
            ((IVisualElementController)Element).FocusChangeRequested += OnFocusChangeRequested;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

        void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            if (e.Focus) e.Result = RequestFocus();
            else ClearFocus();
        }

        protected override void OnFocusChanged(bool gainFocus) => ((IElementController)Element)?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, gainFocus);

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null) ((IVisualElementController)Element).FocusChangeRequested -= OnFocusChangeRequested;
            base.Dispose(disposing);
        }
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer(Context context) : base(context) { }
    }

    public class ButtonRenderer : VisualElementRenderer<Button>
    {
        public ButtonRenderer(Context context) : base(context)
        {
            Focusable = true;
        }
    }
}
