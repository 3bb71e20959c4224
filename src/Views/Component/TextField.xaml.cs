/*
 * Builds a text input whose validation depends on its content type. Construction and every Type
 * change run SetEntryBehavior, which swaps the Entry's one validation behavior for a new one.
 * Valid text shows green and invalid text shows red. The surrounding border's stroke is bound to
 * that text color, so it follows the same state.
 */
using CommunityToolkit.Maui.Behaviors;
using ObsaLia.Views.Behaviors;
using ObsaLia.Views.ValueConverters;
using Maui.BindableProperty.Generator.Core;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace ObsaLia.Views.Component;

public partial class TextField
{
	public enum TextContentType
	{
		Text,
		Phone,
		Email,
		Uri,
		RoutingNumber
	}

	/// <summary>
	/// Null, or a value with no branch of its own such as Text or Uri, gets the length-checking
	/// behavior.
	/// </summary>
	[AutoBindable(DefaultValue = null, OnChanged = nameof(SetEntryBehavior))]
	public TextContentType? _type;

	[AutoBindable]
	public string _title;

    [AutoBindable(OnChanged = "OnTextChanged")]
	public string _text;

    [AutoBindable]
	public string _note;

    [AutoBindable(DefaultValue = "\"\uf031\"")]
	public string _iconGlyph;

	[AutoBindable]
	public int? _minimumLength;

	[AutoBindable]
	public int? _maximumLength;

	[AutoBindable]
	public bool? _allowEmpty;

	/// <summary>
	/// Kept so the attached behavior can be removed before a replacement is added; without this,
	/// each Type change would stack another validator on the Entry.
	/// </summary>
	private TextValidationBehavior textValidationBehavior;

	public TextField()
	{
		InitializeComponent();
		// Runs after InitializeComponent because it uses TextEntry and EntryBorder, which the XAML
		// load creates.
		SetEntryBehavior();
	}

	public void SetEntryBehavior()
	{
		if (this.textValidationBehavior != null)
		{
			this.TextEntry.Behaviors.Remove(this.textValidationBehavior);
		}
		// Validation runs once when the behavior attaches and again on every text change.
		var validationFlags = ValidationFlags.ValidateOnAttaching | ValidationFlags.ValidateOnValueChanged;

		if (this.Type == TextContentType.Email)
		{
			this.textValidationBehavior = new EmptyOrEmailValidationBehavior
			{
				InvalidStyle = new CommunityToolkit.Maui.Markup.Style<Entry>(Entry.TextColorProperty, Colors.Red),
				ValidStyle = new CommunityToolkit.Maui.Markup.Style<Entry>(Entry.TextColorProperty, Colors.Green),
				Flags = validationFlags
			};
			this.textValidationBehavior.SetBinding(EmptyOrEmailValidationBehavior.AllowEmptyProperty, new Binding("AllowEmpty", source: this));
		}
		else if (this.Type == TextContentType.Phone)
		{
			this.textValidationBehavior = new PhoneValidationBehavior
			{
				InvalidStyle = new CommunityToolkit.Maui.Markup.Style<Entry>(Entry.TextColorProperty, Colors.Red),
				ValidStyle = new CommunityToolkit.Maui.Markup.Style<Entry>(Entry.TextColorProperty, Colors.Green),
				Flags = validationFlags
			};
			this.textValidationBehavior.SetBinding(PhoneValidationBehavior.AllowEmptyProperty, new Binding("AllowEmpty", source: this));
		}
		else if (this.Type == TextContentType.RoutingNumber)
		{
			// Routing numbers get no AllowEmpty or length binding, so only this behavior's own
			// rules apply.
			this.textValidationBehavior = new RoutingNumberValidationBehavior
			{
				InvalidStyle = new CommunityToolkit.Maui.Markup.Style<Entry>(Entry.TextColorProperty, Colors.Red),
				ValidStyle = new CommunityToolkit.Maui.Markup.Style<Entry>(Entry.TextColorProperty, Colors.Green),
				Flags = validationFlags
			};
		}
		else
		{
			this.textValidationBehavior = new TextValidationBehavior
			{
				InvalidStyle = new CommunityToolkit.Maui.Markup.Style<Entry>(Entry.TextColorProperty, Colors.Red),
				ValidStyle = new CommunityToolkit.Maui.Markup.Style<Entry>(Entry.TextColorProperty, Colors.Green),
				Flags = validationFlags
			};
			// Length limits are bound rather than copied, so later MinimumLength or MaximumLength
			// changes reach the live behavior.
			this.textValidationBehavior.SetBinding(TextValidationBehavior.MinimumLengthProperty, new Binding("MinimumLength", source: this));

			this.textValidationBehavior.SetBinding(TextValidationBehavior.MaximumLengthProperty, new Binding("MaximumLength", source: this));
		}

		this.EntryBorder.SetBinding(Border.StrokeProperty, new Binding("TextColor", converter: new ColorToSolidColorBrushConverter(), source: TextEntry));
		// Added last because attaching runs the first validation, so the bindings above must
		// already be in place.
		this.TextEntry.Behaviors.Add(this.textValidationBehavior);
	}
}
