// Stand-in for CommunityToolkit.Maui (not served here): the builder hook, the Core types (ToastDuration,
// PopupOpenedEventArgs), the two namespaces the app imports without using anything from them, and the XAML
// xmlns mapping for http://schemas.microsoft.com/dotnet/2022/maui/toolkit.
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Converters")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>Nothing to register in the stand-in; returns the builder for chaining.</summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration
    {
        Short,
        Long,
    }

    /// <summary>Arguments of Popup.Opened; the sender is the popup.</summary>
    public class PopupOpenedEventArgs : EventArgs
    {
    }
}

namespace CommunityToolkit.Maui.Core.Extensions
{
    /// <summary>Empty: the app imports this namespace but uses nothing from it. Public so it survives in reference assemblies.</summary>
    public static class CoreExtensionsNamespace
    {
    }
}

namespace CommunityToolkit.Maui.Extensions
{
    /// <summary>Empty: the app imports this namespace but uses nothing from it. Public so it survives in reference assemblies.</summary>
    public static class ExtensionsNamespace
    {
    }
}
