/*
 * Wraps one W2 record from the API response in a bindable object for views to bind to.
 * FromExternal copies the response fields into the generated properties, and IsCorrection is
 * derived from the version number.
 */
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Models;

public partial class W2 : BindableObject
{
		[AutoBindable]
		private readonly long? _id;

		[AutoBindable]
		private readonly long? _costCenterId7;

		[AutoBindable]
		private readonly int? _taxYear;

		[AutoBindable]
		private readonly int? _versionNumber;

		[AutoBindable]
		private readonly string _title;

		[AutoBindable]
		private readonly System.Guid? _guid;

		[AutoBindable]
		private readonly long? _w2ReportId;

		[AutoBindable]
		private readonly string _w2ReportUniqueName;

		[AutoBindable]
		private readonly long? _w2cReportId;

		[AutoBindable]
		private readonly string _w2cReportUniqueName;

		[AutoBindable]
		private readonly System.DateTime? _startDate;

		[AutoBindable]
		private readonly System.DateTime? _endDate;

		public bool IsCorrection
		{
				get
				{
						// A missing version or version 1 counts as the first version. For example,
						// VersionNumber 2 gives true and null gives false.
						return VersionNumber.HasValue && (VersionNumber.Value > 1);
				}
		}

		public static W2 FromExternal(Api.GetW2sResponse.W2 w2)
		{
				// Title takes the response's start-end date string, and the two report ids come
				// from the w2Report and w2cReport fields.
				return new W2()
				{
						Id = w2.id,
						CostCenterId7 = w2.costCenterId7,
						TaxYear = w2.taxYear,
						VersionNumber = w2.versionNumber,
						Title = w2.startEndDateStr,
						Guid = w2.guid,
						W2ReportId = w2.w2Report,
						W2ReportUniqueName = w2.w2ReportUniqueName,
						W2cReportId = w2.w2cReport,
						W2cReportUniqueName = w2.w2cReportUniqueName,
						StartDate = w2.startDate,
						EndDate = w2.endDate
				};
		}
}
