/*
 * Draws a horizontal line. Its stroke follows the bindable Color, and its end point X2 follows the
 * bindable Width, which starts at the screen width.
 */
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Views.Component;

public partial class HorizontalRule
{
	[AutoBindable]
	private readonly Color _color;

	[AutoBindable]
	private readonly double? _width;

	public HorizontalRule()
	{
		InitializeComponent();
		// setup binding from line width to screen or passed in width
		Width = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
		HorizontalLine.SetBinding(Microsoft.Maui.Controls.Shapes.Shape.StrokeProperty, new Binding("Color", source: this));
		HorizontalLine.SetBinding(Microsoft.Maui.Controls.Shapes.Line.X2Property, new Binding("Width", source: this));
	}
}
