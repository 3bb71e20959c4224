#pragma warning disable CS9107 // We explicitly do want to pass the record params to the ctor as we don't have get-accessible auto properties
using System;
using System.Collections.Generic;

namespace ObsaLia;

public partial class Api
{
	public partial class AuthenticationEndpointResponse : BaseExternalResponse
	{
		/// <summary>
		/// Each switch is a plain bool, so a key missing from the payload reads as false and the
		/// feature as off. splitDisplayButton is a double and reads as 0 when missing.
		/// </summary>
		public class UserConfig
		{
			public bool EnableSchedule { get; set; }

			public bool EnableNeeds { get; set; }

			public bool EnableAvailability { get; set; }

			public bool EnablePayStub { get; set; }

			public bool EnableLeave { get; set; }

			public bool EnableLeaveCannotChangeHours { get; set; }

			public bool EnableTimecard { get; set; }

			public bool EnableAccruals { get; set; }

			public bool EnablePresencePunch { get; set; }

			public bool RequireGPS_punch { get; set; }

			public bool RequireSchedule_punch { get; set; }

			public bool EnableVisit_punch { get; set; }

			public bool EnableTime_punch { get; set; }

			public bool EnableShortCode { get; set; }

			public bool EnableConfirmTasks { get; set; }

			public bool EnableRemindTasks { get; set; }

			public bool EnablePaySummary { get; set; }

			public bool EnableAdminFillShift { get; set; }

			public bool AllowNonEVVPunches { get; set; }

			public bool EnableCostAllocation { get; set; }

			public bool HideUnitFloor { get; set; }

			public double splitDisplayButton { get; set; }
		}

		/// <summary>
		/// id and guid are not nullable, so a missing id reads as 0 and a missing guid as
		/// Guid.Empty. The other members stay null.
		/// </summary>
		public class MobileAppNotification
		{
			public long id { get; set; }

			public string? version { get; set; }

			public string? msgType { get; set; }

			public string? msgTypeStr { get; set; }

			public string? msgSubject { get; set; }

			public string? msgBody { get; set; }

			public Guid guid { get; set; }

			/// <summary>
			/// Nullable, so a missing value stays null, which is different from false.
			/// </summary>
			public bool? active { get; set; }

			public bool? blockUsage { get; set; }

			public string? lastUpdatedBy { get; set; }

			public DateTime? lastUpdatedWhen { get; set; }

			public DateTime? effectiveDate { get; set; }

			public DateTime? expirationDate { get; set; }
		}
	}

	/// <summary>
	/// required forces every object initializer to set all four members, but the strings are
	/// nullable, so null still satisfies it. This is not a BaseExternalRequest, so GetFromEndpoint
	/// cannot send it.
	/// </summary>
	internal class LogoutEndpointRequest
	{
		public required string? username { get; set; }

		public required string? sessionToken { get; set; }

		public required long companyId { get; set; }

		public required string? fcmToken { get; set; }
	}

	/// <summary>
	/// Not derived from BaseExternalResponse, so GetFromEndpoint cannot return it. meta stays null
	/// when the payload omits it.
	/// </summary>
	public class LogoutUserDataResponse
	{
		public Meta? meta { get; set; }
	}

	/// <summary>
	/// sessionToken is a non-nullable string here, unlike in the logout request. This type is also
	/// not a BaseExternalRequest.
	/// </summary>
	internal class ExtendSessionRequest
	{
		public required long companyId { get; set; }

		public required string sessionToken { get; set; }
	}

	/// <summary>
	/// The flags sit at the top level with no meta block, and the type is not a
	/// BaseExternalResponse, so GetFromEndpoint's checks never apply to it.
	/// </summary>
	public class ExtendSessionResponse
	{
		public bool success { get; set; }

		public int totalNumber { get; set; }

		public string? message { get; set; }

		public bool authenticated { get; set; }

		public bool hasException { get; set; }
	}

	/// <summary>
	/// Certifications come in four fixed slots, One to Four, and emergency contacts in two, all as
	/// flat fields rather than lists.
	/// </summary>
	public class EmployeeProfile
	{
		public long companyId { get; set; }

		public long employeeOid { get; set; }

		public string? name { get; set; }

		public string? firstName { get; set; }

		public string? lastName { get; set; }

		/// <summary>
		/// Not nullable, so a missing birth date reads as DateTime.MinValue, while hireDate and
		/// rehireDate stay null.
		/// </summary>
		public DateTime birthDate { get; set; }

		public DateTime? hireDate { get; set; }

		public DateTime? rehireDate { get; set; }

		public string? socialSecurityNumber { get; set; }

		public string? address1 { get; set; }

		public string? address2 { get; set; }

		public string? city { get; set; }

		public string? state { get; set; }

		public string? zipcode { get; set; }

		public double? lat { get; set; }

		public double? lon { get; set; }

		public string? primaryEmail { get; set; }

		public string? secondaryEmail { get; set; }

		public string? cellPhone { get; set; }

		public string? homePhone { get; set; }

		public string? workPhone { get; set; }

		/// <summary>
		/// System.Text.Json reads and writes a byte[] as a Base64 string.
		/// </summary>
		public byte[]? userImageData { get; set; }

		public string? bankingChoices { get; set; }

		public string? certificationChoices { get; set; }

		public string? emergencyContactRelationshipChoices { get; set; }

		/// <summary>
		/// Slot ids and type codes are plain longs, so an absent slot reads as 0 rather than null.
		/// </summary>
		public long employeeCertificationOneId { get; set; }

		public long certificationLicenseTypeOne { get; set; }

		public string? certificationLicenseNumberOne { get; set; }

		/// <summary>
		/// Certification dates are kept as strings in whatever format the payload uses; nothing
		/// here parses them.
		/// </summary>
		public string? certificationLicenseEffectiveDateOne { get; set; }

		public string? certificationLicenseExpirationDateOne { get; set; }

		public string? certificationLicenseOriginalDateOne { get; set; }

		public string? certificationLicenseNotesOne { get; set; }

		public long employeeCertificationTwoId { get; set; }

		public long certificationLicenseTypeTwo { get; set; }

		public string? certificationLicenseNumberTwo { get; set; }

		public string? certificationLicenseEffectiveDateTwo { get; set; }

		public string? certificationLicenseExpirationDateTwo { get; set; }

		public string? certificationLicenseOriginalDateTwo { get; set; }

		public string? certificationLicenseNotesTwo { get; set; }

		public long employeeCertificationThreeId { get; set; }

		public long certificationLicenseTypeThree { get; set; }

		public string? certificationLicenseNumberThree { get; set; }

		public string? certificationLicenseEffectiveDateThree { get; set; }

		public string? certificationLicenseExpirationDateThree { get; set; }

		public string? certificationLicenseOriginalDateThree { get; set; }

		public string? certificationLicenseNotesThree { get; set; }

		public long employeeCertificationFourId { get; set; }

		public long certificationLicenseTypeFour { get; set; }

		public string? certificationLicenseNumberFour { get; set; }

		public string? certificationLicenseEffectiveDateFour { get; set; }

		public string? certificationLicenseExpirationDateFour { get; set; }

		public string? certificationLicenseOriginalDateFour { get; set; }

		public string? certificationLicenseNotesFour { get; set; }

		public long emergencyContactIdOne { get; set; }

		/// <summary>
		/// Nullable, unlike emergencyContactIdOne, which reads as 0 when missing.
		/// </summary>
		public long? emergencyContactRelationshipIdOne { get; set; }

		public string? emergencyContactFirstNameOne { get; set; }

		public string? emergencyContactLastNameOne { get; set; }

		public string? emergencyContactPhoneNumberOne { get; set; }

		public string? emergencyContactPhoneNumber2One { get; set; }

		public long emergencyContactIdTwo { get; set; }

		public long? emergencyContactRelationshipIdTwo { get; set; }

		public string? emergencyContactFirstNameTwo { get; set; }

		public string? emergencyContactLastNameTwo { get; set; }

		public string? emergencyContactPhoneNumberTwo { get; set; }

		public string? emergencyContactPhoneNumber2Two { get; set; }

		public bool canSubmitModifications { get; set; }

		/// <summary>
		/// These counters are nullable, so null (not sent) and 0 are different values.
		/// </summary>
		public int? employeeChanges { get; set; }

		public int? employeeBankingChanges { get; set; }

		public int? employeeCertificationChanges { get; set; }

		public int? employeeEmergencyContactChanges { get; set; }
	}

	public record GetEmployeeProfileRequest(long companyId, string sessionToken) : BaseExternalRequest(companyId, sessionToken);

	public class GetEmployeeProfileResponse : BaseExternalResponse
	{
		/// <summary>
		/// Null when the payload omits the list; an empty list is a different case.
		/// </summary>
		public List<EmployeeProfile>? employeeProfiles { get; set; }
	}

	internal class CurrentScheduleRequest
	{
		public required long companyId { get; set; }

		public required string? sessionToken { get; set; }

		/// <summary>
		/// Both bounds are in milliseconds, so a one-day window has end minus start of 86,400,000.
		/// </summary>
		public required long startDateTimeUtcMillis { get; set; }

		public required long endDateTimeUtcMillis { get; set; }

		public string? origin { get; set; }

		public double lat { get; set; }

		public double lon { get; set; }

		public double accuracy { get; set; }
	}

	public class CurrentScheduleResponse : BaseExternalResponse
	{
		public class Event
		{
			public int order { get; set; }

			public string? offDay { get; set; }

			public long scheduleEventId { get; set; }

			/// <summary>
			/// Typed as object, so System.Text.Json fills it with a JsonElement rather than a
			/// number or string.
			/// </summary>
			public object? contractId { get; set; }

			public object? clientOid { get; set; }

			public DateTime startDateTimeUtc { get; set; }

			public bool matchContractOwner { get; set; }

			public DateTime endDateTimeUtc { get; set; }

			public string? description { get; set; }

			public string? startTimeStr { get; set; }

			public string? endTimeStr { get; set; }

			public string? durationStr { get; set; }

			public long? ccId1 { get; set; }

			public long? ccId2 { get; set; }

			public long? ccId3 { get; set; }

			public long? ccId4 { get; set; }

			public long? ccId5 { get; set; }

			public long? ccId6 { get; set; }

			public long? ccId7 { get; set; }

			public string? ccDesc1 { get; set; }

			public string? ccDesc2 { get; set; }

			public string? ccDesc3 { get; set; }

			public string? ccDesc4 { get; set; }

			public string? ccDesc5 { get; set; }

			public string? ccDesc6 { get; set; }

			public string? ccDesc7 { get; set; }

			public string? itemTypeUniqueName { get; set; }

			public bool isWeeklyDuration { get; set; }

			public bool durationEvent { get; set; }

			public string? clientName { get; set; }

			public string? contractDescription { get; set; }

			public string? contractNumber { get; set; }

			public string? addressLine1 { get; set; }

			public string? addressLine2 { get; set; }

			public string? cityStateZip { get; set; }

			public double lat { get; set; }

			public double lon { get; set; }

			public string? primaryContact { get; set; }

			/// <summary>
			/// Both the UTC and the locale start and end times come from the payload; nothing here
			/// converts one into the other.
			/// </summary>
			public DateTime startDateTimeLocale { get; set; }

			public DateTime endDateTimeLocale { get; set; }

			public bool locationVerified { get; set; }

			public object? locationVerifiedMethod { get; set; }

			public object? locationVerifiedMessage { get; set; }

			public bool scheduleVerified { get; set; }

			public object? scheduleVerifiedWarning { get; set; }

			public object? scheduleVerifiedMessage { get; set; }

			public object? contractBalanceVerifiedMessage { get; set; }

			public object? locationVerifiedMessageType { get; set; }

			public object? scheduleEarlyVerifiedMessageType { get; set; }

			public object? scheduleLateVerifiedMessageType { get; set; }

			public object? contractBalanceVerifiedMessageType { get; set; }

			public bool empHasPendingShiftSwap { get; set; }

			public double durationMin { get; set; }

			public double durationMinNoMeal { get; set; }

			public DateTime businessDate { get; set; }

			public string? durationStrNoMeal { get; set; }
		}

		public List<Event>? events { get; set; }
	}

	/// <summary>
	/// companyId is always passed to the base as 0; only the token and the two dates vary between
	/// instances.
	/// </summary>
	internal record GetCurrentTimecardRequest(string sessionToken, DateTime startDate, DateTime endDate) : BaseExternalRequest(0, sessionToken);

	public class GetCurrentTimecardResponse : BaseExternalResponse
	{
		public class Timecard
		{
			public class SliceSummary
			{
				public string? description { get; set; }

				/// <summary>
				/// A decimal, unlike the int minute totals on Timecard, so fractional minutes are
				/// kept.
				/// </summary>
				public decimal minutes { get; set; }

				public string? paramStr2 { get; set; }
			}

			public DateTime startDate { get; set; }

			public DateTime endDate { get; set; }

			public int workedMinutes { get; set; }

			public int paidOvertimeMinutes { get; set; }

			public int takenLeaveMinutes { get; set; }

			public int flsaOvertimeMinutes { get; set; }

			public List<SliceSummary>? sliceSummaries { get; set; }
		}

		public Timecard? timecard { get; set; }
	}

	public record GetScheduleEventsRequest(long companyId, string? sessionToken, DateTime startDate, int numDays, string? origin, double lat, double lon, double accuracy, string? callback) : BaseExternalRequest(companyId, sessionToken);

	public partial record GetPunchPairsRequest(long companyId, string? sessionToken, DateTime startDate, int numDays, string? callback) : BaseExternalRequest(companyId, sessionToken);
}
