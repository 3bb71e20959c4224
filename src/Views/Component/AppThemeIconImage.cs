/*
 * Shows a font icon glyph in one of two colors, chosen by the app's light or dark theme. Two
 * FontImageSource values are kept as bindable properties and rebuilt whenever the glyph or a color
 * changes. Two Image children bind to these sources. Each image's IsVisible follows
 * CurrentAppTheme through a converter, so only the image for the current theme shows. The
 * constructor subscribes to the application's theme change event and seeds CurrentAppTheme from
 * the platform theme.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Maui.Markup;
using ObsaLia.Utility;
using Maui.BindableProperty.Generator.Core;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace ObsaLia.Views.Component;

public partial class AppThemeIconImage: ContentView
{
    /// <summary>
    /// The generator turns each annotated field into a bindable property, and OnChanged names the
    /// handler that runs when its value changes.
    /// </summary>
    [AutoBindable(DefaultValue = "\"A\"", OnChanged = nameof(OnGlyphChanged))]
    private readonly string _glyph = null!;
    /// <summary>
    /// When this is null, the light icon is drawn in black.
    /// </summary>
    [AutoBindable(OnChanged = nameof(OnLightChanged))]
    private readonly Microsoft.Maui.Graphics.Color? _light;
    /// <summary>
    /// When this is null, the dark icon is drawn in white.
    /// </summary>
    [AutoBindable(OnChanged = nameof(OnDarkChanged))]
    private readonly Microsoft.Maui.Graphics.Color? _dark;
    [AutoBindable]
    private readonly ImageSource? _lightImageSource = null!;
    [AutoBindable]
    private readonly ImageSource? _darkImageSource = null!;
    /// <summary>
    /// Both images' IsVisible bindings read this value, so setting it switches which icon is shown.
    /// </summary>
    [AutoBindable]
    private readonly AppTheme _currentAppTheme;
    
    public AppThemeIconImage()
    {
        (LightImageSource, DarkImageSource) = Common.GetFontImageSources(Glyph, Resources);

        // An AppTheme.Unspecified value maps to false in both converters, which hides both images.
        FuncConverter<AppTheme, bool> darkVisibilityConverter 
            = new (theme => theme == AppTheme.Dark);
        
        FuncConverter<AppTheme, bool> lightVisibilityConverter 
            = new (theme => theme == AppTheme.Light);
        
        // Setting BindingContext to this lets the name-based bindings resolve against the
        // control's own properties.
        var content = new HorizontalStackLayout()
        {
            BindingContext = this,            
            Children =
            {
                new Image()
                    .Bind(Image.SourceProperty, nameof(LightImageSource))
                    .Bind(IsVisibleProperty, nameof(CurrentAppTheme), 
                        converter: lightVisibilityConverter),
                new Image()
                    .Bind(Image.SourceProperty, nameof(DarkImageSource))
                    .Bind(IsVisibleProperty, nameof(CurrentAppTheme), 
                        converter: darkVisibilityConverter)
            }
        };
        
        Content = content;
        if (Application.Current is not null)
        {
            // The Application keeps theme handlers in a weak event manager, so this handler does
            // not keep the control alive.
            Application.Current.RequestedThemeChanged += (_, e)
                    => CurrentAppTheme = e.RequestedTheme;
        }

        // The event fires only on later changes, so the current theme is read here; with no
        // Application the theme defaults to Light.
        CurrentAppTheme = Application.Current?.PlatformAppTheme ?? AppTheme.Light;
    }

    /// <summary>
    /// Both sources are rebuilt so the new glyph keeps each theme's color, falling back to black
    /// and white when no colors are set.
    /// </summary>
    private void OnGlyphChanged(string glyph)
    {
        LightImageSource = 
            new FontImageSource()
            {
                Glyph = glyph,
                FontFamily = "FontAwesomeSolid",
                Color = Light ?? Colors.Black
            };
        
        DarkImageSource = 
            new FontImageSource()
            {
                Glyph = glyph,
                FontFamily = "FontAwesomeSolid",
                Color = Dark ?? Colors.White
            };
    }

    /// <summary>
    /// Only the light source is replaced; the dark image keeps its glyph and color.
    /// </summary>
    private void OnLightChanged(Microsoft.Maui.Graphics.Color color)
    {
        LightImageSource = new FontImageSource()
        {
            Glyph = Glyph,
            FontFamily = "FontAwesomeSolid",
            Color = color ?? Colors.Black
        };
    }

    private void OnDarkChanged(Microsoft.Maui.Graphics.Color color)
    {
        DarkImageSource = new FontImageSource()
        {
            Glyph = Glyph,
            FontFamily = "FontAwesomeSolid",
            Color = color ?? Colors.White
        };
    }

    private void OnApplicationOnRequestedThemeChanged(object sender, AppThemeChangedEventArgs e)
    {
        CurrentAppTheme = e.RequestedTheme;
    }
}
