/*
 * Holds the consent page's loading flag and message list; IsLoading starts true through its
 * registered default, so a bound indicator shows loading until the first load completes.
 */
namespace ObsaLia.Views;

using ObsaLia.Models;
using ObsaLia.Utility;

public class ConsentViewModel : BindableObject
{
	private readonly bool _isLoading;

	public static readonly BindableProperty IsLoadingProperty =
		BindableProperty.Create(nameof(IsLoading), typeof(bool), typeof(ConsentViewModel), true, BindingMode.OneWay);

	public ObservableRangeCollection<ConsentMessage> ConsentMessages { get; } = new();

	public bool IsLoading { get => (bool)GetValue(IsLoadingProperty); set => SetValue(IsLoadingProperty, value); }
}
