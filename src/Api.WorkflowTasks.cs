/*
 * Defines the request records and response classes for several company-scoped endpoints: one-time
 * code submission, W-2 listing and download, notification preferences, profile images, and
 * workflow task listing, approval and denial. Each request record passes its companyId and
 * sessionToken to the BaseExternalRequest constructor and adds only the fields its endpoint needs.
 * Each response extends one of two shared base response types and adds its own payload properties.
 * The types only hold data; nothing here sends a request or parses a reply.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using static ObsaLia.Api.GetProfileImageResponse;

namespace ObsaLia;
public partial class Api
{
	public class SubmitOneTimeCodeResponse : AuthenticationEndpointResponse
	{
		/// <summary>
		/// The parameterless constructor gives a deserializer a way to create instances, and the
		/// Obsolete attribute makes any direct call from code raise a compiler warning.
		/// </summary>
		[Obsolete("Serialization only")]
		public SubmitOneTimeCodeResponse() { }
	}


	public record GetW2sRequest(long companyId, string sessionToken) : BaseExternalRequest(companyId, sessionToken);
	public class GetW2sResponse : BaseExternalResponse
	{
		public class W2
		{
			public long id { get; set; }
			public long employeeOid { get; set; }
			public long companyId { get; set; }
			public long costCenterId7 { get; set; }
			public int versionNumber { get; set; }
			/// <summary>
			/// Both report ids are nullable, so a W2 can lack either report reference.
			/// </summary>
			public long? w2cReport { get; set; }
			public long? w2Report { get; set; }
			public System.DateTime startDate { get; set; }
			public System.DateTime endDate { get; set; }
			public string startDateStr { get; set; }
			public string endDateStr { get; set; }
			public string w2ReportUniqueName { get; set; }
			public string w2cReportUniqueName { get; set; }
			public System.Guid guid { get; set; }
			public int taxYear { get; set; }
			public string startEndDateStr { get; set; }
		}

		public List<W2> w2s { get; set; }
	}

	public record GetW2Request(long companyId, string sessionToken, string reportQueryString) : BaseExternalRequest(companyId, sessionToken);
	public class GetW2Response : BaseExternalResponse
	{
		/// <summary>
		/// With System.Text.Json, a byte array is read and written as a base64 string rather than a
		/// JSON array of numbers.
		/// </summary>
		public byte[] document { get; set; }
	}


	public record SetNotificationPreferenceRequest(long companyId, string sessionToken) : BaseExternalRequest(companyId, sessionToken);
	public class SetNotificationPreferenceResponse : BaseExternalResponse { }


	public record GetProfileImageRequest(long companyId, string sessionToken) : BaseExternalRequest(companyId, sessionToken);
	public class GetProfileImageResponse : BaseExternalResponse
	{
		public ProfileImage profileImage { get; set; }

		public class ProfileImage
		{
			public Guid guid { get; set; }
			public byte[] data { get; set; }
			public string extension { get; set; }
		}
	}

	public record GetWorkflowTasksRequest(long companyId, string sessionToken, long? workflowId) : BaseExternalRequest(companyId, sessionToken);
	public class GetWorkflowTasksResponse : BaseExternalResponse
	{
		public class WorkflowTask
		{
			/// <summary>
			/// Init accessors accept values only from object initializers or deserialization, so a
			/// WorkflowTask cannot change after it is created.
			/// </summary>
			public long employeeOid { get; init; }
			public string firstName { get; init; }
			public string lastName { get; init; }
			/// <summary>
			/// fullName is computed on each read rather than stored. For example, firstName "Ann"
			/// and lastName "Lee" give "Ann Lee". A null part becomes empty text, so the result
			/// keeps the space between the names.
			/// </summary>
			public string fullName => $"{firstName} {lastName}";
			public long homeOrganizationId { get; init; }
			public long actionTypeId { get; init; }
			public string departmentStr { get; init; }
			public string positionStr { get; init; }
			public string facilityStr { get; init; }
			public long? createdByOid { get; init; }
			public string createdByEmployee { get; init; }
			public System.DateTime? createdDate { get; init; }
			public string change { get; init; }
			public string workflowType { get; init; }
			public long workflowId { get; init; }
			public long workflowItemId { get; init; }
			public long workflowItemTypeId { get; init; }
			public string workflowItemTypeDescription { get; init; }
			public string workflowItemTypeUniqueName { get; init; }
			public System.DateTime effectiveDate { get; init; }
		}

		public WorkflowTask[] workflowDatas { get; init; }
	}

	/// <summary>
	/// Approval carries extra keys and values strings beyond the ids, unlike
	/// DenyWorkflowTaskRequest, which takes only employeeOid and workflowChangeId.
	/// </summary>
	public record ApproveWorkflowTaskRequest(long companyId, string sessionToken, long employeeOid, long workflowChangeId, string keys, string values) : BaseExternalRequest(companyId, sessionToken);
	public class ApproveWorkflowTaskResponse : BaseExternalResponse
	{
		public string message { get; init; }
	}

	public record DenyWorkflowTaskRequest(long companyId, string sessionToken, long employeeOid, long workflowChangeId) : BaseExternalRequest(companyId, sessionToken);
	public class DenyWorkflowTaskResponse : BaseExternalResponse
	{
		public string message { get; init; }
	}

}
