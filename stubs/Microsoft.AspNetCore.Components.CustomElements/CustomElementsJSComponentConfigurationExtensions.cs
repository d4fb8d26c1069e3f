// Stand-in for the package Microsoft.AspNetCore.Components.CustomElements, which no registry here serves:
// the one extension method that Program calls, handing on to RegisterForJavaScript.
namespace Microsoft.AspNetCore.Components.Web;

/// <summary>
/// Registers root components as custom elements.
/// </summary>
public static class CustomElementsJSComponentConfigurationExtensions
{
    /// <summary>
    /// Makes <typeparamref name="TComponent"/> available as the custom element <paramref name="identifier"/>,
    /// defined by the JavaScript initializer in Microsoft.AspNetCore.Components.CustomElements.lib.module.js.
    /// </summary>
    public static void RegisterCustomElement<TComponent>(this IJSComponentConfiguration configuration, string identifier) where TComponent : IComponent
        => configuration.RegisterForJavaScript<TComponent>(identifier, "registerBlazorCustomElement");
}
