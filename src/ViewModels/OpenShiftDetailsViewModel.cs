/*
 * Holds the data for one open shift's details view: a loading flag starting true, the shift
 * itself, a bidder count starting at 0, and the bidder list.
 */
using ObsaLia.Utility;
using ObsaLia.Models;
using Maui.BindableProperty.Generator.Core;
using Microsoft.Maui.Controls.PlatformConfiguration;

namespace ObsaLia.ViewModels
{
    public partial class OpenShiftDetailsViewModel : BindableObject
    {
        [AutoBindable(DefaultValue = "true")]
        private readonly bool _isLoading;

        [AutoBindable]
        private readonly OpenShift _openShift;

        /// <summary>
        /// This count is set separately from Bidders.Count.
        /// </summary>
        [AutoBindable(DefaultValue = "0")]
        private readonly int _bidderCount;

        public ObservableRangeCollection<OpenShiftBidder> Bidders { get; }
            = new ObservableRangeCollection<OpenShiftBidder>();
    }
}
