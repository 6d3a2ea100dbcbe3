// Stand-in for MAUI's Android app classes (MauiApplication, MauiAppCompatActivity): they start the
// app headless the way MAUI's Android layer does (see Phone.Host).
using Android.Runtime;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application, IPlatformApplication
    {
        /// <summary>
        /// The handle and ownership are ignored here; MAUI passes them on to the Java peer base
        /// class.
        /// </summary>
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) { }

        protected abstract MauiApp CreateMauiApp();

        public IServiceProvider Services { get; protected set; } = null!;

        public IApplication Application { get; protected set; } = null!;

        public static MauiApplication Current { get; private set; } = null!;

        public override void OnCreate()
        {
            Current = this;
            Phone.Host.StartApplication(this, CreateMauiApp);
            base.OnCreate();
        }

        internal void Started(IServiceProvider services, IApplication application)
        {
            Services = services;
            Application = application;
            IPlatformApplication.Current = this;
        }
    }

    public class MauiAppCompatActivity : Android.App.Activity
    {
        protected override void OnCreate(Android.OS.Bundle? savedInstanceState)
        {
            Phone.Device.CurrentActivity = this;
            Phone.Host.CreateWindow(this);
            base.OnCreate(savedInstanceState);
        }
    }
}
