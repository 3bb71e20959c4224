/*
 * Wraps one consent message in bindable properties generated from the [AutoBindable] fields, so UI
 * bindings can observe them. It is filled either from plain values or from an API response
 * message.
 */
using static ObsaLia.Api;
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Models;

public partial class ConsentMessage : BindableObject
{
    [AutoBindable]
    private readonly long _systemConsentMessageId;
    [AutoBindable]
    private readonly string _title;
    [AutoBindable]
    private readonly string _message;
    [AutoBindable]
    private readonly long? _employeeConsentId;
    [AutoBindable]
    private readonly bool? _approved;
    [AutoBindable]
    private readonly DateTime? _dateTimeGmt;

    public ConsentMessage(long systemConsentMessageId,
        string title,
        string message,
        long? employeeConsentId,
        bool? approved,
        DateTime? dateTimeGmt)
    {
        SystemConsentMessageId = systemConsentMessageId;
        Title = title;
        Message = message;
        EmployeeConsentId = employeeConsentId;
        Approved = approved;
        DateTimeGmt = dateTimeGmt;
    }

    public ConsentMessage(GetConsentMessagesResponse.Message message)
    {
        SystemConsentMessageId = message.systemConsentMessageId;
        Title = message.title;
        Message = message.message;
        EmployeeConsentId = message.employeeConsentId;
        Approved = message.approved;
        // Only this constructor converts the GMT timestamp to local time, and a null stays null.
        // The other constructor stores dateTimeGmt exactly as given.
        DateTimeGmt = message.dateTimeGmt?.ToLocalTime();
    }
}
