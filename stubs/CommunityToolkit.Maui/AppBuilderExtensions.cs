// Stand-in for CommunityToolkit.Maui: the builder extension the app calls at start-up.
namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>Nothing to register in this stand-in; the builder is handed back.</summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

// The app imports these namespaces without using a type from them.
namespace CommunityToolkit.Maui.Alerts { public static class AlertsNamespace { } }
namespace CommunityToolkit.Maui.Core.Extensions { public static class ExtensionsNamespace { } }
