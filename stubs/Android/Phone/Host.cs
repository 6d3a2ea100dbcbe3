// What MAUI's Android layer does for the app, done headless: the dispatcher, the Essentials, the
// window with handlers that have no platform view, the Shell's pages (a renderer would create
// them), dialogs answered through the screen, and resume / sleep through the window.
using System.Reflection;
using Android.App;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;

namespace Phone
{
    public static class Host
    {
        public static Microsoft.Maui.MauiApplication? Application { get; private set; }
        public static Window? Window { get; private set; }

        /// <summary>The pages shown, in order, by type name.</summary>
        public static List<string> History { get; } = new();
        static IMauiContext? context;

        /// <summary>MauiApplication.OnCreate: installs the phone services, builds the app, creates the Application.</summary>
        public static void StartApplication(Microsoft.Maui.MauiApplication application, Func<MauiApp> createMauiApp)
        {
            DispatcherProvider.SetCurrent(Device.Loop);
            History.Clear();
            IsAsleep = false;
            Essentials.Install(application.GetType().Assembly);
            var mauiApp = createMauiApp();
            context = new MauiContext(new PhoneServices(mauiApp.Services));
            Application = application;
            application.Started(mauiApp.Services, mauiApp.Services.GetRequiredService<IApplication>());
            Firebase.Messaging.FirebaseMessaging.AppStarted(application.GetType().Assembly);
        }

        /// <summary>MauiAppCompatActivity.OnCreate: the activity's window, showing the app's page.</summary>
        public static void CreateWindow(Activity activity)
        {
            var app = (Microsoft.Maui.Controls.Application)Application!.Application;
            var window = (Window)((IApplication)app).CreateWindow(new ActivationState(context!));
            var handler = new HeadlessElementHandler();
            handler.SetMauiContext(context!);
            window.Handler = handler;
            Window = window;
            window.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(Window.Page)) Attach(window.Page); };
            Attach(window.Page);
            ((IWindow)window).Created();
            ((IWindow)window).Activated();
        }

        /// <summary>The app is in the background (after sleep, until resume).</summary>
        public static bool IsAsleep { get; private set; }

        public static void Resume()
        {
            IsAsleep = false;
            ((IWindow)Window!).Resumed();
            ((IWindow)Window!).Activated();
        }

        public static void Sleep()
        {
            IsAsleep = true;
            ((IWindow)Window!).Deactivated();
            ((IWindow)Window!).Stopped();
        }

        /// <summary>The page on screen: the modal on top if any, else the Shell's current page.</summary>
        public static Page? CurrentPage
        {
            get
            {
                var window = Window;
                if (window?.Page is not Page root) return null;
                var modal = root.Navigation.ModalStack.LastOrDefault();
                if (modal != null) return modal;
                return root is Shell shell ? shell.CurrentPage : root;
            }
        }

        /// <summary>The hardware back button: the page handles it, else the Shell goes back.</summary>
        public static void Back()
        {
            var page = CurrentPage;
            if (page == null) return;
            if (Window!.Page!.Navigation.ModalStack.LastOrDefault() is Page modal)
            {
                if (!modal.SendBackButtonPressed())
                    Window.Page.Navigation.PopModalAsync();
                return;
            }
            if (Window.Page is Shell shell)
                shell.SendBackButtonPressed();
        }

        static void Attach(Page? page)
        {
            if (page == null || page.Handler != null) return;
            var handler = new HeadlessViewHandler();
            handler.SetMauiContext(context!);
            page.Handler = handler;
            Enable(page);
            page.DescendantAdded += (_, e) => Enable(e.Element);
            if (page is Shell shell)
            {
                shell.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName is nameof(Shell.CurrentItem) or nameof(Shell.CurrentState))
                        CreateShellContent(shell);
                };
                shell.Navigated += (_, _) =>
                {
                    CreateShellContent(shell);
                    if (shell.CurrentPage?.GetType().Name is string name && History.LastOrDefault() != name)
                        History.Add(name);
                };
                CreateShellContent(shell);
            }
        }

        static void Enable(Element element)
        {
            if (element is VisualElement visual)
                visual.IsPlatformEnabled = true;
            if (element is ScrollView scroll && scroll.Handler == null)
            {
                var handler = new HeadlessScrollHandler();
                handler.SetMauiContext(context!);
                scroll.Handler = handler;
            }
        }

        /// <summary>What the Shell's renderer does: creates the page of the current ShellContent.</summary>
        static void CreateShellContent(Shell shell)
        {
            if (shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
                Enable(content.GetOrCreateContent());
        }

        /// <summary>
        /// Its mapper is empty and its platform element is a bare object, so no property reaches a
        /// native control, unlike MAUI's Android handlers.
        /// </summary>
        sealed class HeadlessElementHandler() : ElementHandler<IElement, object>(new PropertyMapper<IElement, IElementHandler>())
        {
            protected override object CreatePlatformElement() => new();
        }

        /// <summary>
        /// Pages get the same treatment: an empty mapper and a bare object as platform view, so
        /// nothing is drawn.
        /// </summary>
        sealed class HeadlessViewHandler() : ViewHandler<IView, object>(new PropertyMapper<IView, IViewHandler>())
        {
            protected override object CreatePlatformView() => new();
        }

        /// <summary>A phone's scroll view answers each scroll request: it scrolls and reports the scroll finished.</summary>
        sealed class HeadlessScrollHandler() : ViewHandler<IScrollView, object>(new PropertyMapper<IScrollView, IViewHandler>(),
            new CommandMapper<IScrollView, IViewHandler>
            {
                [nameof(IScrollView.RequestScrollTo)] = (_, view, request) =>
                {
                    // The offsets jump straight to the request with no animation, and
                    // ScrollFinished is raised at once, whereas a real scroll view reports it only
                    // after scrolling ends.
                    if (request is ScrollToRequest r)
                        (view.HorizontalOffset, view.VerticalOffset) = (r.HorizontalOffset, r.VerticalOffset);
                    view.ScrollFinished();
                }
            })
        {
            protected override object CreatePlatformView() => new();
        }

        /// <summary>The window's services: the dialogs MAUI asks for, answered through the screen; everything else from the app.</summary>
        sealed class PhoneServices(IServiceProvider app) : IServiceProvider, IKeyedServiceProvider
        {
            public object? GetService(Type serviceType) => app.GetService(serviceType);

            /// <summary>
            /// The three dialog keys are answered through the screen instead of Android dialogs;
            /// every other key passes to the app's provider, and gives null if that provider has no
            /// keyed services.
            /// </summary>
            public object? GetKeyedService(Type serviceType, object? serviceKey) => serviceKey switch
            {
                "Microsoft.Maui.Controls.DisplayAlert" => (Func<Page, AlertArguments, Task<bool>>)Alert,
                "Microsoft.Maui.Controls.DisplayActionSheet" => (Func<Page, ActionSheetArguments, Task<string>>)ActionSheet,
                "Microsoft.Maui.Controls.DisplayPrompt" => (Func<Page, PromptArguments, Task<string>>)Prompt,
                _ => (app as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey)
            };

            public object GetRequiredKeyedService(Type serviceType, object? serviceKey)
                => GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} keyed {serviceKey}");

            static async Task<bool> Alert(Page page, AlertArguments a)
            {
                var reply = await Device.Ask(new Question { Kind = "alert", Title = a.Title ?? "", Message = a.Message ?? "", Choices = new[] { a.Accept, a.Cancel }.OfType<string>().ToArray() });
                var result = a.Accept != null && reply == a.Accept;
                a.SetResult(result);
                return result;
            }

            static async Task<string> ActionSheet(Page page, ActionSheetArguments a)
            {
                var choices = new[] { a.Destruction }.Concat(a.Buttons ?? []).Append(a.Cancel).OfType<string>().ToArray();
                var reply = await Device.Ask(new Question { Kind = "action sheet", Title = a.Title ?? "", Choices = choices }) ?? a.Cancel;
                a.SetResult(reply!);
                return reply!;
            }

            static async Task<string> Prompt(Page page, PromptArguments a)
            {
                var reply = await Device.Ask(new Question { Kind = "prompt", Title = a.Title ?? "", Message = a.Message ?? "", Choices = new[] { a.Accept, a.Cancel }.OfType<string>().ToArray() });
                var result = reply == a.Cancel ? null : reply;
                a.SetResult(result!);
                return result!;
            }
        }
    }
}
