/*
 * Extends BaseExternalResponse with a list of ExternalOpenShiftEvent items, and that list stays
 * null unless it is assigned.
 */
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
namespace ObsaLia;
public partial class Api
{
    public class GetOpenShiftsResponse : BaseExternalResponse
    {
        public List<ExternalOpenShiftEvent> events { get; set; }
    }
}
