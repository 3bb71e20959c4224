/*
 * Narrows the full AllShifts list into the bound OpenShifts collection using bindable filter
 * criteria. ApplyFilter adds one Where clause for each non-empty criterion, so all the criteria
 * set must match at once. ClearFilter nulls every criterion and reapplies, which shows AllShifts
 * unfiltered again. AllShifts has to be filled before ApplyFilter runs for any shifts to appear.
 */
using ObsaLia.Models;
using ObsaLia.Utility;

namespace ObsaLia.ViewModels;

public partial class OpenShiftViewModel : BindableObject
{
    [AutoBindable(DefaultValue = "true")] private readonly bool _isLoading;
    [AutoBindable(DefaultValue = "false")] private readonly bool _isScheduler;
    [AutoBindable] private readonly string _facility;
    [AutoBindable] private readonly string _department;
    [AutoBindable] private readonly string _unit;
    [AutoBindable] private readonly string _position;
    [AutoBindable] private readonly string _date;
    [AutoBindable] private readonly string _shift;
    [AutoBindable] private readonly string _status;
    [AutoBindable] private readonly bool? _filtered;
    public ObservableRangeCollection<OpenShift> OpenShifts { get; } = new();
    public List<OpenShift> AllShifts = new();

    public OpenShiftViewModel()
    {
    }
    public void ApplyFilter()
    {
        // The query stays deferred while clauses are added, and nothing is evaluated until
        // ReplaceRange enumerates it.
        IEnumerable<OpenShift> filteredShifts = AllShifts.AsEnumerable();
        if (!string.IsNullOrEmpty(Facility))
        {
            filteredShifts = filteredShifts.Where(s => !string.IsNullOrEmpty(s.Facility) && 
                                                       s.Facility == Facility);
        }
        if (!string.IsNullOrEmpty(Unit))
        {
            filteredShifts = filteredShifts.Where(s => !string.IsNullOrEmpty(s.Unit) && 
                                                       s.Unit == Unit);
        }
        if (!string.IsNullOrEmpty(Position))
        {
            filteredShifts = filteredShifts.Where(s => !string.IsNullOrEmpty(s.Position) && 
                                                       s.Position == Position);
        }
        if (!string.IsNullOrEmpty(Date))
        {
            // The match is on text: the shift date is rendered in the current culture's short date
            // format, so Date must be set in that exact format to match.
            filteredShifts = filteredShifts.Where(s => s.Date.HasValue &&
                                                       s.Date.Value.ToString("d") == Date);
        }
        if (!string.IsNullOrEmpty(Shift))
        {
            filteredShifts = filteredShifts.Where(s => !string.IsNullOrEmpty(s.Shift) && 
                                                       s.Shift == Shift);
        }
        if(!string.IsNullOrEmpty(Status))
        {
            // No empty check on the shift's value here; a shift whose status string differs,
            // including null, is dropped.
            filteredShifts = filteredShifts.Where(s => s.BidStatusStr == Status);
        }
        // ReplaceRange consumes the whole query in one go.
        OpenShifts.ReplaceRange(filteredShifts);
        // Status is not part of this check, so filtering by status alone leaves Filtered false.
        Filtered = (new[] { Facility, Unit, Position, Date, Shift }.Any(s => !string.IsNullOrEmpty(s)));
    }

    public void ClearFilter()
    {
        Facility = null;
        Department = null;
        Unit = null;
        Position = null;
        Date = null;
        Shift = null;
        Status = null;
        Filtered = false;
        // Reapplying with every criterion empty puts all of AllShifts back into OpenShifts.
        ApplyFilter();
    }
}
