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

	public static readonly BindableProperty AppVersionProperty =
		BindableProperty.Create(nameof(AppVersion), typeof(string), typeof(LoginPage), "Unknown", BindingMode.TwoWay);
	
	public static readonly BindableProperty AppBuildProperty =
		BindableProperty.Create(nameof(AppBuild), typeof(string), typeof(LoginPage), "Unknown", BindingMode.TwoWay);

	private record ClockSpec(int XOffset, int YOffset, int Width, string FramePath, string HourPath, string MinutePath, string SecondPath, bool SetTime);

	private class ClockAnimation : BaseAnimation
	{
		private readonly double drotation;
		private readonly uint length;
		private readonly int millisecondsDelay;

		public ClockAnimation(double dr, int tau, uint length) : base(250)
		{
			drotation = dr;
			this.length = length;
			// Each step lasts tau ms: a wait, then a rotation taking length ms. For example, tau
			// 1000 and length 250 give a 750 ms wait. tau must be at least length.
			millisecondsDelay = (int)(tau - length);
		}

		public override async Task Animate(VisualElement view)
		{
			// This loop never exits. Each rotation is relative, so the hand keeps advancing step
			// after step.
			while (true)
			{
				await Task.Delay(millisecondsDelay);
				await view.RelRotateTo(drotation, length);
			}
		}
	}
}
