// Stand-in for CommunityToolkit.Maui.Markup (not served here): the fluent C# UI helpers the app calls (Bind,
// FontSize/Bold/Italic, FormattedText, Column, CenterVertical, ItemTemplate, Style), FuncConverter, Style<T>
// and GridRowsColumns. Span.Text()/TextColor() are deliberately absent: the app defines its own.
using System.Globalization;

namespace CommunityToolkit.Maui.Markup;

public static class ElementExtensions
{
    /// <summary>Sets a binding on targetProperty and returns the same object for chaining.</summary>
    public static TBindable Bind<TBindable>(this TBindable bindable, BindableProperty targetProperty, string path = ".",
        BindingMode mode = BindingMode.Default, IValueConverter? converter = null, object? converterParameter = null,
        string? stringFormat = null, object? source = null, object? targetNullValue = null, object? fallbackValue = null)
        where TBindable : BindableObject
    {
        bindable.SetBinding(targetProperty, new Binding(path, mode, converter, converterParameter, stringFormat, source)
        {
            TargetNullValue = targetNullValue,
            FallbackValue = fallbackValue,
        });
        return bindable;
    }

    /// <summary>Sets Grid.Column.</summary>
    public static TBindable Column<TBindable>(this TBindable bindable, int column) where TBindable : BindableObject
    {
        Grid.SetColumn(bindable, column);
        return bindable;
    }

    /// <summary>VerticalOptions = Center.</summary>
    public static TView CenterVertical<TView>(this TView view) where TView : View
    {
        view.VerticalOptions = LayoutOptions.Center;
        return view;
    }

    /// <summary>Applies a Style (a Style&lt;T&gt; converts implicitly).</summary>
    public static TElement Style<TElement>(this TElement element, Style style) where TElement : VisualElement
    {
        element.Style = style;
        return element;
    }

    public static TItemsView ItemTemplate<TItemsView>(this TItemsView itemsView, DataTemplate template) where TItemsView : ItemsView
    {
        itemsView.ItemTemplate = template;
        return itemsView;
    }
}

public static class TextExtensions
{
    public static Label FontSize(this Label label, double size)
    {
        label.FontSize = size;
        return label;
    }

    public static Label Bold(this Label label)
    {
        label.FontAttributes |= FontAttributes.Bold;
        return label;
    }

    public static Span Bold(this Span span)
    {
        span.FontAttributes |= FontAttributes.Bold;
        return span;
    }

    public static Label Italic(this Label label)
    {
        label.FontAttributes |= FontAttributes.Italic;
        return label;
    }

    /// <summary>Replaces the label's FormattedText with the given spans.</summary>
    public static Label FormattedText(this Label label, params Span[] spans)
    {
        var formatted = new FormattedString();
        foreach (var span in spans)
            formatted.Spans.Add(span);
        label.FormattedText = formatted;
        return label;
    }
}

/// <summary>An IValueConverter made of delegates. A null or wrongly typed value reaches convert as default(TSource).</summary>
public class FuncConverter<TSource, TDest> : IValueConverter
{
    readonly Func<TSource?, TDest>? convert;
    readonly Func<TDest?, TSource>? convertBack;

    public FuncConverter(Func<TSource?, TDest>? convert = null, Func<TDest?, TSource>? convertBack = null)
    {
        this.convert = convert;
        this.convertBack = convertBack;
    }

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        convert is null ? throw new NotSupportedException() : convert(value is TSource source ? source : default);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        convertBack is null ? throw new NotSupportedException() : convertBack(value is TDest dest ? dest : default);
}

/// <summary>A typed one-setter style; converts implicitly to a MAUI Style (always the same instance).</summary>
public class Style<T> where T : BindableObject
{
    readonly Style style = new(typeof(T));

    public Style(BindableProperty property, object value) =>
        style.Setters.Add(new Setter { Property = property, Value = value });

    public static implicit operator Style(Style<T> typed) => typed.style;
}

/// <summary>Grid sizes for `using static`: Star, Auto and Columns.Define(...).</summary>
public static class GridRowsColumns
{
    public static GridLength Star => GridLength.Star;

    public static class Columns
    {
        public static ColumnDefinitionCollection Define(params GridLength[] widths) =>
            new(widths.Select(width => new ColumnDefinition(width)).ToArray());
    }
}
