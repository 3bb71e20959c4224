/*
 * Adds to the login page two bindable text properties for the app's version and build, helpers
 * that build and spin a clock made of layered images, and the item view for the facility choice of
 * one-time code sign-in. Clock images are placed in an absolute layout from a ClockSpec, each one
 * layer higher through a shared z-index counter. Each hand is turned by a ClockAnimation that
 * loops forever, pausing and then rotating by a fixed angle.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Animations;
using Microsoft.Maui.Controls;

namespace ObsaLia.Views;

public partial class LoginPage
{
	public string AppVersion
	{
		get => (string)GetValue(AppVersionProperty);
		set => SetValue(AppVersionProperty, value);
	}

	public string AppBuild
	{
		get => (string)GetValue(AppBuildProperty);
		set => SetValue(AppBuildProperty, value);
	}

	/// <summary>
	/// Both properties read "Unknown" until a value is set, and their two-way mode lets a binding
	/// write back to its source.
	/// </summary>
	public static readonly BindableProperty AppVersionProperty =
		BindableProperty.Create(nameof(AppVersion), typeof(string), typeof(LoginPage), "Unknown", BindingMode.TwoWay);
	
	public static readonly BindableProperty AppBuildProperty =
		BindableProperty.Create(nameof(AppBuild), typeof(string), typeof(LoginPage), "Unknown", BindingMode.TwoWay);

	/// <summary>
	/// Position and width of one clock plus image paths for its frame and three hands; the
	/// PascalCase members only re-expose the positional parameters.
	/// </summary>
	private record ClockSpec(int xOffset, int yOffset, int width, string framePath, string hourPath, string minutePath, string secondPath, bool setTime)
	{
		public int XOffset => xOffset;
		public int YOffset => yOffset;
		public int Width => width;
		public string FramePath => framePath;
		public string HourPath => hourPath;
		public string MinutePath => minutePath;
		public string SecondPath => secondPath;
		public bool SetTime => setTime;
	}

	/// <summary>
	/// A square image of the clock's width at its offsets, moved right by the group's centring
	/// offset; each image goes one layer above the previous one.
	/// </summary>
	private static Image DrawClockImage(string path, ClockSpec spec, ref int zIndex, ref int centerXOffset)
	{
		var image = new Image { Source = path, ZIndex = zIndex++ };
		AbsoluteLayout.SetLayoutBounds(image, new Rect(centerXOffset + spec.XOffset, spec.YOffset, spec.Width, spec.Width));
		return image;
	}

	/// <summary>
	/// Being async void, this starts the endless loop and returns to the caller without waiting for
	/// it.
	/// </summary>
	private static async void AnimateClockHands(VisualElement hand, ClockAnimation animation) => await animation.Animate(hand);

	/// <summary>
	/// One facility option of the one-time code sign-in: its facility and company.
	/// </summary>
	private object LoadDataTemplate()
	{
		var style = (Style)Resources["loginLabel"];
		// Only the facility label gets the medium named size; the company label keeps whatever
		// size its style gives.
		var facility = new Label { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), Style = style };
		facility.SetBinding(Label.TextProperty, "FacilityName");
		var company = new Label { Style = style };
		company.SetBinding(Label.TextProperty, "CompanyName");
		return new Border { Padding = 8, BackgroundColor = Colors.Transparent, Content = new VerticalStackLayout { Children = { facility, company } } };
	}

	private class ClockAnimation : BaseAnimation
	{
		private readonly double degreesPerStep;
		private readonly uint length;
		private readonly int millisecondsDelay;

		/// <summary>
		/// Each step lasts tau milliseconds: a pause of tau minus length, then a turn over length,
		/// so tau must be at least length. With 6 degrees per step and tau 1000, a hand turns 360
		/// degrees every 60 seconds.
		/// </summary>
		public ClockAnimation(double degreesPerStep, int tau, uint length) : base(250)
		{
			this.degreesPerStep = degreesPerStep;
			this.length = length;
			millisecondsDelay = (int)(tau - length);
		}

		public override async Task Animate(VisualElement view)
		{
			while (true)
			{
				await Task.Delay(millisecondsDelay);
				// The rotation is relative to the current angle, so each step adds to the last.
				await view.RelRotateTo(degreesPerStep, length);
			}
		}
	}
}
