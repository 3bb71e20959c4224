/*
 * Builds the home page's schedule preview day cell in code. Each cell is a bordered vertical stack
 * holding a date label and four images, whose visibility is bound to the item's IsNone, IsDay,
 * IsEvening and IsNight flags. When the item's IsToday matches "True", data triggers change the
 * label's text color and the border's background to theme-dependent values. ThemeSetter builds
 * those values by running an AppThemeBindingExtension against SetterTarget, a minimal value
 * target, so the extension works outside XAML.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace ObsaLia.Views;

public partial class HomePage
{
    private static object CreateDayTemplate()
    {
        // The label keeps its default style except on today's cell, where the trigger sets white
        // text in the light theme and black in the dark theme.
        var dateLabel = new Label
        {
            HorizontalOptions = LayoutOptions.Center,
            Style = new Style(typeof(Label))
            {
                Triggers =
                {
                    new DataTrigger (typeof(Label))
                    {
                        Binding = new Binding ("IsToday"),
                        Value = "True",
                        Setters =
                        {
                            ThemeSetter(Label.TextColorProperty, Colors.White, Colors.Black)
                        }
                    }
                }
            }
        };
        // The format shows month and day as two zero-padded digits each, separated by a slash,
        // with no year.
        dateLabel.SetBinding(Label.TextProperty, new Binding("Date", stringFormat: "{0:MM/dd}"));

        // The icon color is read from the app resources when the cell is built, and the cast
        // requires the "Gray300" resource to be a Color.
        var emptyImage = new Image
        {
            StyleId = "EmptyImage",
            Source = new FontImageSource
            {
                Glyph = "\uF00D",
                FontFamily = "FontAwesomeSolid",
                Color = (Color)Application.Current.Resources["Gray300"]
            }
        };
        // Each image's visibility is bound on its own, so the cell shows every image whose flag is
        // true.
        emptyImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsNone"));

        var dayImage = new Image
        {
            StyleId = "DayImage",
            Source = new FontImageSource
            {
                Glyph = "\uF185",
                FontFamily = "FontAwesomeSolid",
                Color = Colors.Orange
            }
        };
        dayImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDay"));

        var eveningImage = new Image
        {
            StyleId = "EveningImage",
            Source = new FontImageSource
            {
                Glyph = "\uE52F",
                FontFamily = "FontAwesomeSolid",
                Color = Colors.Orange
            }
        };
        eveningImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEvening"));

        var nightImage = new Image
        {
            StyleId = "NightImage",
            Source = new FontImageSource
            {
                Glyph = "\uF186",
                FontFamily = "FontAwesomeSolid",
                Color = Colors.Orange
            }
        };
        nightImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsNight"));

        // On today's cell the background is the "Primary" resource in the light theme and
        // "Gray100" in the dark theme.
        return new Border
        {
            Padding = new Thickness(5),
            HorizontalOptions = LayoutOptions.FillAndExpand,

            Style = new Style(typeof(Border))
            {
                Triggers =
                {
                	new DataTrigger (typeof(Border))
                	{
                		Binding = new Binding ("IsToday"),
                		Value = "True",
                		Setters =
                		{
                			ThemeSetter(
                				Border.BackgroundColorProperty,
                				Application.Current.Resources["Primary"],
                				Application.Current.Resources["Gray100"])
                		}
                	}
                }
            },

            Content = new VerticalStackLayout
            {
                Children =
                {
                    dateLabel,
                    emptyImage,
                    dayImage,
                    eveningImage,
                    nightImage
                }
            }
        };
    }

    /// <summary>
    /// The schedule preview's DataTemplate loader: each load builds a new day cell.
    /// </summary>
    private sealed class SchedulePreviewTemplateLoader
    {
        public object[] parentValues;
        public HomePage root;

        /// <summary>
        /// Every load calls CreateDayTemplate, so each item gets its own new cell, and no elements
        /// are shared between items.
        /// </summary>
        public object LoadDataTemplate() => CreateDayTemplate();
    }

    private static Setter ThemeSetter(BindableProperty property, object light, object dark)
    {
        var setter = new Setter { Property = property };
        var themeBinding = new AppThemeBindingExtension { Light = light, Dark = dark };
        // The extension asks its service provider for an IProvideValueTarget; SetterTarget answers
        // with the setter and its Value property, so the binding returned is meant for that
        // setter.
        setter.Value = ((IMarkupExtension<BindingBase>)themeBinding).ProvideValue(new SetterTarget(setter));
        return setter;
    }

    private sealed class SetterTarget : IServiceProvider, IProvideValueTarget
    {
        private readonly Setter setter;

        public SetterTarget(Setter setter) => this.setter = setter;

        public object TargetObject => setter;

        /// <summary>
        /// Reports the reflected Value property of Setter, the property the binding is assigned to.
        /// </summary>
        public object TargetProperty => typeof(Setter).GetProperty(nameof(Setter.Value));

        /// <summary>
        /// Only IProvideValueTarget is served; every other service request gets null.
        /// </summary>
        public object GetService(Type serviceType) => serviceType == typeof(IProvideValueTarget) ? this : null;
    }
}
