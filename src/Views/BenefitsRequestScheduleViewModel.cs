/*
 * Holds the state a benefits request schedule view binds to: a collection of request days and four
 * hour totals. Each total is a bindable property read and written through GetValue and SetValue,
 * so assigning one notifies bound views. No total is computed from the days here, so whoever sets
 * them has to keep them in step.
 */
namespace ObsaLia.Views;

using ObsaLia.Models;
using ObsaLia.Utility;

public class BenefitsRequestScheduleViewModel : BindableObject
{
	private readonly double _availableHours = 0;
	private readonly double _selectedHours = 0;
	private readonly double _remainingHours = 0;
	private readonly double _defaultHours;

	/// <summary>
	/// This property, SelectedHours and RemainingHours default to 0 and register OneWay as their
	/// default binding mode, so a binding without an explicit mode flows only from this object to
	/// the view.
	/// </summary>
	public static readonly BindableProperty AvailableHoursProperty =
		BindableProperty.Create(nameof(AvailableHours), typeof(double), typeof(BenefitsRequestScheduleViewModel), 0d, BindingMode.OneWay);

	public static readonly BindableProperty SelectedHoursProperty =
		BindableProperty.Create(nameof(SelectedHours), typeof(double), typeof(BenefitsRequestScheduleViewModel), 0d, BindingMode.OneWay);

	public static readonly BindableProperty RemainingHoursProperty =
		BindableProperty.Create(nameof(RemainingHours), typeof(double), typeof(BenefitsRequestScheduleViewModel), 0d, BindingMode.OneWay);

	/// <summary>
	/// DefaultHours defaults to 8 rather than 0, so a bound view shows 8 until it is set.
	/// </summary>
	public static readonly BindableProperty DefaultHoursProperty =
		BindableProperty.Create(nameof(DefaultHours), typeof(double), typeof(BenefitsRequestScheduleViewModel), 8d, BindingMode.OneWay);

	/// <summary>
	/// The collection instance is fixed at construction, so bindings always see the same object and
	/// callers change its contents rather than the reference.
	/// </summary>
	public ObservableRangeCollection<BenefitsRequestDay> BenefitsRequestDays { get; } = new();

	public double AvailableHours { get => (double)GetValue(AvailableHoursProperty); set => SetValue(AvailableHoursProperty, value); }

	public double SelectedHours { get => (double)GetValue(SelectedHoursProperty); set => SetValue(SelectedHoursProperty, value); }

	public double RemainingHours { get => (double)GetValue(RemainingHoursProperty); set => SetValue(RemainingHoursProperty, value); }

	public double DefaultHours { get => (double)GetValue(DefaultHoursProperty); set => SetValue(DefaultHoursProperty, value); }
}
