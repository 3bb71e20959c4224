/*
 * Holds the signed-in employee's summary, photo and a seven-day schedule preview for the home view
 * to bind to. Each LoadEmployeeSummary overload builds an EmployeeSummary from the authentication
 * response, and two of them also set the photo. LoadScheduleEvents turns raw schedule events into
 * preview entries and replaces the bound collection in a single step.
 */
using Maui.BindableProperty.Generator.Core;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using static ObsaLia.Api;
using ObsaLia.Utility;
using CommunityToolkit.Maui;
using System.IO;
using ObsaLia.Models;

namespace ObsaLia.ViewModels
{
    public partial class HomeViewModel : BindableObject
    {
        /// <summary>
        /// Each AutoBindable field backs a generated bindable property, such as the EmployeeData
        /// and PhotoImageSource properties set below.
        /// </summary>
        [AutoBindable(DefaultValue = "false")] private readonly bool? _showTimecardGraph;
        [AutoBindable(DefaultValue = "null")] private readonly DateTime? _timecardStartDate;
        [AutoBindable(DefaultValue = "null")] private readonly DateTime? _timecardEndDate;
        [AutoBindable(DefaultValue = "null")] private readonly bool? _isRefreshing;
        [AutoBindable(DefaultValue = "null")] private readonly EmployeeSummary _employeeData;
        [AutoBindable(DefaultValue = "null")] private readonly ImageSource _photoImageSource;

        public ObservableRangeCollection<SchedulePreviewEvent> SchedulePreviewEvents { get; } = new();

        /// <summary>
        /// Invoked from our MAUI apps after authenticating a user, when we need to display their employee information on the HomeView.
        /// </summary>
        public void LoadEmployeeSummary(AuthenticationEndpointResponse authenticationData)
        {
            EmployeeData = new(authenticationData.name, authenticationData.employeeOid, authenticationData.badgeNumber, authenticationData.alternateCredential);
        }
        public void LoadEmployeeSummary(AuthenticationEndpointResponse authenticationData, byte[] profileImageData)
        {
            EmployeeData = new(authenticationData.name, authenticationData.employeeOid, authenticationData.badgeNumber, authenticationData.alternateCredential);
            // Null image data clears any earlier photo. The stream factory wraps the same byte
            // array each time the image is read, so that array must not change afterwards.
            PhotoImageSource = profileImageData != null ? ImageSource.FromStream(() => new MemoryStream(profileImageData)) : null;
        }
        public void LoadEmployeeSummary(AuthenticationEndpointResponse authenticationData, ImageSource profileImageSource)
        {
            EmployeeData = new(authenticationData.name, authenticationData.employeeOid, authenticationData.badgeNumber, authenticationData.alternateCredential);
            PhotoImageSource = profileImageSource;
        }

        public void LoadScheduleEvents(DateTime startDate, DateTime todayDate, List<CurrentScheduleResponse.Event> events)
        {
            List<SchedulePreviewEvent> previewEvents = new();
            // The lookup below uses exact DateTime equality, so businessDate must match startDate
            // plus whole days, including its time of day. Events whose business date falls outside
            // the seven days are dropped.
            Dictionary<DateTime, List<CurrentScheduleResponse.Event>> groupedScheduleEvents = events.GroupBy(e => e.businessDate).ToDictionary(grp => grp.Key, grp => grp.ToList());
            foreach (int day in Enumerable.Range(0, 7))
            {
                DateTime scheduleDate = startDate.AddDays(day);
                if (groupedScheduleEvents.TryGetValue(scheduleDate, out var dayEvents))
                {
                    foreach (var ev in dayEvents)
                    {
                        DateTime startTime = ev.startDateTimeLocale;
                        // Shifts starting from 07:00 up to but not including 15:00 are Day, and
                        // from 15:00 up to 23:00 are Evening. Every other start is Night,
                        // including early starts: 06:30 gives Night, while 15:00 gives Evening.
                        DateTime dayStart = startTime.Date.AddHours(7);
                        DateTime eveningStart = startTime.Date.AddHours(15);
                        DateTime nightStart = startTime.Date.AddHours(23);

                        SchedulePreviewEvent.Type shiftType;
                        if (startTime >= dayStart && startTime < eveningStart)
                            shiftType = SchedulePreviewEvent.Type.Day;
                        else if (startTime >= eveningStart && startTime < nightStart)
                            shiftType = SchedulePreviewEvent.Type.Evening;
                        else
                            shiftType = SchedulePreviewEvent.Type.Night;

                        // The entry takes the start time's calendar date, which can differ from
                        // the business date. The today flag compares the business date.
                        previewEvents.Add(new(startTime.Date, shiftType, scheduleDate == todayDate));
                    }
                }
                else 
                {
                    // A day without events still gets one None entry, so all seven days appear in
                    // the preview.
                    previewEvents.Add(new(scheduleDate, SchedulePreviewEvent.Type.None, scheduleDate == todayDate));
                }
            }
            SchedulePreviewEvents.ReplaceRange(previewEvents);
        }

        /// <summary>
        /// ClockNumber is filled from the response's alternateCredential.
        /// </summary>
        public record EmployeeSummary(string Name, long Oid, string BadgeNumber, string ClockNumber);
    }
}
