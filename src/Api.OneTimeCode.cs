/*
 * Defines value-typed request records and mutable response classes that Api exchanges for employee
 * updates, pay stubs, workflow changes and one-time-code login. Each record keeps its values in
 * readonly fields, set by a positional constructor or by init-only properties. Its ToString,
 * GetHashCode, Equals and copy constructor walk those same fields in declaration order, so a new
 * field must be added to each of them. Records deriving from BaseExternalRequest call the base
 * member first and then handle their own fields.
 * RequestLoginWithOneTimeCodeResponse.EmployeeOptions carries a userId and companyId, the same
 * pair that SendOneTimeCodeRequest and SubmitOneTimeCodeRequest take as input.
 */
using System;
using System.Text;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace ObsaLia
{
    public partial class Api
    {
        public partial record UpdateEmployeeCertificationRequest : BaseExternalRequest, IEquatable<UpdateEmployeeCertificationRequest>
        {
            /// <summary>
            /// A reference match short-circuits. Otherwise the inherited members must match through
            /// base.Equals before _userId and _formValues are compared.
            /// </summary>
            public virtual bool Equals(UpdateEmployeeCertificationRequest other)
                => (object)this == other || base.Equals(other)
                    && EqualityComparer<string>.Default.Equals(_userId, other._userId)
                    && EqualityComparer<string>.Default.Equals(_formValues, other._formValues);

            /// <summary>
            /// Base state is copied through the base copy constructor first, then _userId and _formValues. A
            /// field added to this part needs its own line here, or `with` copies lose it.
            /// </summary>
            protected UpdateEmployeeCertificationRequest(UpdateEmployeeCertificationRequest original)
                : base(original)
            {
                _userId = original._userId;
                _formValues = original._formValues;
            }

            /// <summary>
            /// Out parameters come in the order companyId, sessionToken, userId, formValues, so var
            /// (c, t, u, f) = request binds them by position. Reordering them silently changes what
            /// every deconstructing caller receives.
            /// </summary>
            public void Deconstruct(out long companyId, out string sessionToken, out string userId, out string formValues)
            {
                companyId = this.companyId;
                sessionToken = this.sessionToken;
                userId = this.userId;
                formValues = this.formValues;
            }
        }
        /// <summary>
        /// Carries the same four values as the certification request but does not derive from
        /// BaseExternalRequest. It therefore declares companyId and sessionToken itself, and its
        /// hashing and equality start from EqualityContract rather than from a base call.
        /// </summary>
        public record UpdateEmployeeEmergencyContactRequest : IEquatable<UpdateEmployeeEmergencyContactRequest>
        {
            /// <summary>
            /// The fields are readonly, so only the constructors and the init accessors can write
            /// them; after construction an instance does not change.
            /// </summary>
            private readonly long _companyId;
            private readonly string _sessionToken;
            private readonly string _userId;
            private readonly string _formValues;

            /// <summary>
            /// Arguments are stored as given, with no null or range checks. A null sessionToken or
            /// a zero companyId is accepted and later compares and hashes like any other value.
            /// </summary>
            public UpdateEmployeeEmergencyContactRequest(long companyId, string sessionToken, string userId, string formValues)
            {
                _companyId = companyId;
                _sessionToken = sessionToken;
                _userId = userId;
                _formValues = formValues;
            }
            /// <summary>
            /// Reports the exact record type. Equals requires both sides to report the same type,
            /// so an instance of a derived record that overrides this never equals a plain
            /// instance, even when every field matches.
            /// </summary>
            protected virtual Type EqualityContract => typeof(UpdateEmployeeEmergencyContactRequest);
            /// <summary>
            /// An init accessor lets object initializers and with-expressions assign a readonly
            /// field. For example, request with { userId = "u2" } keeps the other three values and
            /// replaces only userId.
            /// </summary>
            public long companyId { get => _companyId; init => _companyId = value; }
            public string sessionToken { get => _sessionToken; init => _sessionToken = value; }
            public string userId { get => _userId; init => _userId = value; }
            public string formValues { get => _formValues; init => _formValues = value; }

            /// <summary>
            /// Wraps the PrintMembers output in the type name and braces. For example, companyId 7,
            /// sessionToken "t", userId "u" and formValues "f" produce
            /// UpdateEmployeeEmergencyContactRequest { companyId = 7, sessionToken = t, userId = u,
            /// formValues = f }.
            /// </summary>
            public override string ToString()
            {
                StringBuilder builder = new StringBuilder();
                builder.Append("UpdateEmployeeEmergencyContactRequest");
                builder.Append(" { ");
                // The space before the closing brace is added only when PrintMembers reports that
                // it wrote members, which avoids a doubled space when nothing is printed.
                if (PrintMembers(builder))
                {
                    builder.Append(' ');
                }
                builder.Append('}');
                return builder.ToString();
            }

            protected virtual bool PrintMembers(StringBuilder builder)
            {
                // Throws InsufficientExecutionStackException when the stack is nearly exhausted.
                // Deep recursion through nested ToString calls then becomes a catchable exception
                // rather than a stack overflow that ends the process.
                RuntimeHelpers.EnsureSufficientExecutionStack();
                builder.Append("companyId = ");
                builder.Append(companyId.ToString());
                builder.Append(", sessionToken = ");
                // Appending a null string appends nothing, so a null member prints as
                // "sessionToken = ," instead of throwing.
                builder.Append(sessionToken);
                builder.Append(", userId = ");
                builder.Append(userId);
                builder.Append(", formValues = ");
                builder.Append(formValues);
                // Returning true tells ToString, and any override that calls this method, that
                // members were written, so the caller appends a trailing space or a ", "
                // separator.
                return true;
            }

            public override int GetHashCode()
            {
                // Folds EqualityContract and then the four fields in Equals order: each step
                // multiplies the running value by -1521134295 and adds the next hash. A null
                // string hashes to 0 through EqualityComparer, and a companyId of 5 contributes 5,
                // because a long's hash XORs its low and high 32 bits. Hashing a field that Equals
                // does not compare would let equal instances hash differently.
                return (((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<long>.Default.GetHashCode(_companyId)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_sessionToken)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_userId)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_formValues);
            }

            public virtual bool Equals(UpdateEmployeeEmergencyContactRequest other)
            {
                // Reference identity returns true at once. Otherwise other must be non-null and
                // report the same EqualityContract before any field is read. Strings compare
                // ordinally, so "ABC" and "abc" differ, and a null field equals only another null.
                return this == (object)other || (object)other != null
                    && EqualityContract == other.EqualityContract
                    && EqualityComparer<long>.Default.Equals(_companyId, other._companyId)
                    && EqualityComparer<string>.Default.Equals(_sessionToken, other._sessionToken)
                    && EqualityComparer<string>.Default.Equals(_userId, other._userId)
                    && EqualityComparer<string>.Default.Equals(_formValues, other._formValues);
            }

            /// <summary>
            /// Copies each of the four backing fields. A with-expression starts from this copy and
            /// then applies its init assignments, so a field left out here would come back as its
            /// default in every copy.
            /// </summary>
            protected UpdateEmployeeEmergencyContactRequest(UpdateEmployeeEmergencyContactRequest original)
            {
                _companyId = original._companyId;
                _sessionToken = original._sessionToken;
                _userId = original._userId;
                _formValues = original._formValues;
            }

            /// <summary>
            /// Same positional order as the constructor parameters, so deconstructing and
            /// rebuilding an instance round-trips every value.
            /// </summary>
            public void Deconstruct(out long companyId, out string sessionToken, out string userId, out string formValues)
            {
                companyId = this.companyId;
                sessionToken = this.sessionToken;
                userId = this.userId;
                formValues = this.formValues;
            }
        }
        /// <summary>
        /// Unlike the other response types here, this is a record with value equality. It does not
        /// derive from BaseExternalResponse and carries success, authenticated and message itself.
        /// </summary>
        public record ExternalWorkflowResponse : IEquatable<ExternalWorkflowResponse>
        {
            private readonly bool _success;
            private readonly bool _authenticated;
            private readonly string _message;

            public ExternalWorkflowResponse(bool success, bool authenticated, string message)
            {
                _success = success;
                _authenticated = authenticated;
                _message = message;
            }
            protected virtual Type EqualityContract => typeof(ExternalWorkflowResponse);
            public bool success { get => _success; init => _success = value; }
            public bool authenticated { get => _authenticated; init => _authenticated = value; }
            public string message { get => _message; init => _message = value; }

            /// <summary>
            /// bool.ToString prints True or False. For example, success true, authenticated false
            /// and message "ok" give ExternalWorkflowResponse { success = True, authenticated =
            /// False, message = ok }.
            /// </summary>
            public override string ToString()
            {
                StringBuilder builder = new StringBuilder();
                builder.Append("ExternalWorkflowResponse");
                builder.Append(" { ");
                if (PrintMembers(builder))
                {
                    builder.Append(' ');
                }
                builder.Append('}');
                return builder.ToString();
            }

            protected virtual bool PrintMembers(StringBuilder builder)
            {
                RuntimeHelpers.EnsureSufficientExecutionStack();
                builder.Append("success = ");
                builder.Append(success.ToString());
                builder.Append(", authenticated = ");
                builder.Append(authenticated.ToString());
                builder.Append(", message = ");
                // A null message appends nothing, so it prints as "message = " with nothing after
                // it.
                builder.Append(message);
                return true;
            }

            public override int GetHashCode()
            {
                // Same fold as the other records, with three fields after the type. A bool
                // contributes 1 for true and 0 for false, so two instances that differ only in
                // success hash differently.
                return ((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(_success)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(_authenticated)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_message);
            }

            public virtual bool Equals(ExternalWorkflowResponse other)
            {
                // Both flags and the message must match, along with the exact record type. A
                // response with success true and one with success false are unequal even if their
                // messages agree.
                return this == (object)other || (object)other != null
                    && EqualityContract == other.EqualityContract
                    && EqualityComparer<bool>.Default.Equals(_success, other._success)
                    && EqualityComparer<bool>.Default.Equals(_authenticated, other._authenticated)
                    && EqualityComparer<string>.Default.Equals(_message, other._message);
            }

            /// <summary>
            /// Copies all three fields so that a with-expression such as response with { message =
            /// "x" } keeps both flags.
            /// </summary>
            protected ExternalWorkflowResponse(ExternalWorkflowResponse original)
            {
                _success = original._success;
                _authenticated = original._authenticated;
                _message = original._message;
            }

            /// <summary>
            /// Yields success, authenticated, message in constructor order.
            /// </summary>
            public void Deconstruct(out bool success, out bool authenticated, out string message)
            {
                success = this.success;
                authenticated = this.authenticated;
                message = this.message;
            }
        }
        /// <summary>
        /// Adds one string to the base request values. Every member here defers to
        /// BaseExternalRequest first and then handles _reportQueryString.
        /// </summary>
        public record GetPayStubRequest : BaseExternalRequest, IEquatable<GetPayStubRequest>
        {
            private readonly string _reportQueryString;

            public GetPayStubRequest(long companyId, string sessionToken, string reportQueryString)
                : base(companyId, sessionToken)
            {
                // The string is stored unparsed and unvalidated; an empty or null value is kept as
                // is.
                _reportQueryString = reportQueryString;
            }
            /// <summary>
            /// Returns GetPayStubRequest, so wherever EqualityContract is compared, this record is
            /// told apart from other BaseExternalRequest-derived records that hold the same base
            /// values.
            /// </summary>
            protected override Type EqualityContract => typeof(GetPayStubRequest);
            public string reportQueryString { get => _reportQueryString; init => _reportQueryString = value; }

            public override string ToString()
            {
                StringBuilder builder = new StringBuilder();
                builder.Append("GetPayStubRequest");
                builder.Append(" { ");
                if (PrintMembers(builder))
                {
                    builder.Append(' ');
                }
                builder.Append('}');
                return builder.ToString();
            }

            /// <summary>
            /// Base members print first. The ", " separator is appended only when base.PrintMembers
            /// reports that it wrote something, giving output such as GetPayStubRequest { base
            /// members, reportQueryString = q }.
            /// </summary>
            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("reportQueryString = ");
                builder.Append(reportQueryString);
                return true;
            }

            public override int GetHashCode()
            {
                // Extends the base hash by one fold step: base.GetHashCode() times -1521134295,
                // plus the string's hash, which is 0 when reportQueryString is null.
                return base.GetHashCode() * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_reportQueryString);
            }

            public virtual bool Equals(GetPayStubRequest other)
            {
                // Reference identity short-circuits. Otherwise base.Equals must return true before
                // _reportQueryString is read, so the string comparison runs only on instances the
                // base already accepted.
                return this == (object)other || base.Equals(other) && EqualityComparer<string>.Default.Equals(_reportQueryString, other._reportQueryString);
            }

            /// <summary>
            /// base(original) copies the inherited state before this field is assigned, so the copy
            /// is complete in both layers.
            /// </summary>
            protected GetPayStubRequest(GetPayStubRequest original)
                : base(original)
            {
                _reportQueryString = original._reportQueryString;
            }

            /// <summary>
            /// Puts the two inherited values before reportQueryString, matching the constructor's
            /// parameter order.
            /// </summary>
            public void Deconstruct(out long companyId, out string sessionToken, out string reportQueryString)
            {
                companyId = this.companyId;
                sessionToken = this.sessionToken;
                reportQueryString = this.reportQueryString;
            }
        }
        /// <summary>
        /// document has no initializer, so it stays null until assigned. The class imposes no
        /// encoding or length rule on the bytes.
        /// </summary>
        public class GetPayStubResponse : BaseExternalResponse
        {
            /// <summary>
            /// The pay stub
            /// </summary>
            public byte[] document { get; set; }
        }
        /// <summary>
        /// workflowId is nullable, so a request can be built without an id. Null is then printed,
        /// hashed and compared as a distinct value.
        /// </summary>
        public record GetWorkflowChangesRequest : BaseExternalRequest, IEquatable<GetWorkflowChangesRequest>
        {
            private readonly long? _workflowId;
            private readonly string _workflowType;
            private readonly string _workflowItemType;

            /// <summary>
            /// companyId and sessionToken go to the base constructor; the three filter values are
            /// stored here without checks.
            /// </summary>
            public GetWorkflowChangesRequest(long companyId, string sessionToken, long? workflowId, string workflowType, string workflowItemType)
                : base(companyId, sessionToken)
            {
                _workflowId = workflowId;
                _workflowType = workflowType;
                _workflowItemType = workflowItemType;
            }
            protected override Type EqualityContract => typeof(GetWorkflowChangesRequest);
            public long? workflowId { get => _workflowId; init => _workflowId = value; }
            public string workflowType { get => _workflowType; init => _workflowType = value; }
            public string workflowItemType { get => _workflowItemType; init => _workflowItemType = value; }

            public override string ToString()
            {
                StringBuilder builder = new StringBuilder();
                builder.Append("GetWorkflowChangesRequest");
                builder.Append(" { ");
                if (PrintMembers(builder))
                {
                    builder.Append(' ');
                }
                builder.Append('}');
                return builder.ToString();
            }

            protected override bool PrintMembers(StringBuilder builder)
            {
                if (base.PrintMembers(builder))
                {
                    builder.Append(", ");
                }
                builder.Append("workflowId = ");
                // A nullable long's ToString returns an empty string when it has no value, so a
                // missing id prints as "workflowId = ," with nothing between the sign and the
                // comma.
                builder.Append(workflowId.ToString());
                builder.Append(", workflowType = ");
                builder.Append(workflowType);
                builder.Append(", workflowItemType = ");
                builder.Append(workflowItemType);
                return true;
            }

            public override int GetHashCode()
            {
                // Three fold steps follow the base hash, in the order Equals compares them. A null
                // workflowId hashes to 0, as do null strings.
                return ((base.GetHashCode() * -1521134295 + EqualityComparer<long?>.Default.GetHashCode(_workflowId)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_workflowType)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_workflowItemType);
            }

            public virtual bool Equals(GetWorkflowChangesRequest other)
            {
                // A null workflowId equals only another null, and 0 is not null. The id and both
                // strings are compared only after base.Equals passes.
                return this == (object)other || base.Equals(other) && EqualityComparer<long?>.Default.Equals(_workflowId, other._workflowId) && EqualityComparer<string>.Default.Equals(_workflowType, other._workflowType) && EqualityComparer<string>.Default.Equals(_workflowItemType, other._workflowItemType);
            }

            /// <summary>
            /// Copies inherited state through base(original) first, then the three filter fields.
            /// </summary>
            protected GetWorkflowChangesRequest(GetWorkflowChangesRequest original)
                : base(original)
            {
                _workflowId = original._workflowId;
                _workflowType = original._workflowType;
                _workflowItemType = original._workflowItemType;
            }

            /// <summary>
            /// Output order is the constructor's order, with the two base values leading.
            /// </summary>
            public void Deconstruct(out long companyId, out string sessionToken, out long? workflowId, out string workflowType, out string workflowItemType)
            {
                companyId = this.companyId;
                sessionToken = this.sessionToken;
                workflowId = this.workflowId;
                workflowType = this.workflowType;
                workflowItemType = this.workflowItemType;
            }
        }
        /// <summary>
        /// workflowChanges has no initializer, so it is null until set; code that iterates it must
        /// handle that.
        /// </summary>
        public class GetWorkflowChangesResponse : BaseExternalResponse
        {
            public List<WorkflowChange> workflowChanges { get; set; }

            /// <summary>
            /// Contains information about a workflow change
            /// </summary>
            public class WorkflowChange
            {
                /// <summary>
                /// Each entry carries its own workflowId and companyId, so it identifies its
                /// workflow without reference to the request. before and after are plain strings
                /// with no format enforced here.
                /// </summary>
                public long workflowId { get; set; }
                public long companyId { get; set; }
                public long employeeOid { get; set; }
                public string workflowType { get; set; }
                public string workflowTypeConstant { get; set; }

                public string name { get; set; }

                public string before { get; set; }

                public string after { get; set; }
            }
        }
        /// <summary>
        /// A standalone record keyed on date of birth and social security number. It carries
        /// neither companyId nor sessionToken.
        /// </summary>
        public record RequestLoginWithOneTimeCodeRequest : IEquatable<RequestLoginWithOneTimeCodeRequest>
        {
            /// <summary>
            /// DateTime equality and hashing use ticks only and ignore Kind. The same instant
            /// marked Utc and Local compares equal, while a nonzero time of day makes a value
            /// differ from the midnight value.
            /// </summary>
            private readonly DateTime _dateOfBirth;
            private readonly string _socialSecurityNumber;

            /// <summary>
            /// Stores both values without validation; the string keeps whatever formatting the
            /// caller passed.
            /// </summary>
            public RequestLoginWithOneTimeCodeRequest(DateTime dateOfBirth, string socialSecurityNumber)
            {
                _dateOfBirth = dateOfBirth;
                _socialSecurityNumber = socialSecurityNumber;
            }
            protected virtual Type EqualityContract => typeof(RequestLoginWithOneTimeCodeRequest);
            public DateTime dateOfBirth { get => _dateOfBirth; init => _dateOfBirth = value; }
            public string socialSecurityNumber { get => _socialSecurityNumber; init => _socialSecurityNumber = value; }

            public override string ToString()
            {
                StringBuilder builder = new StringBuilder();
                builder.Append("RequestLoginWithOneTimeCodeRequest");
                builder.Append(" { ");
                if (PrintMembers(builder))
                {
                    builder.Append(' ');
                }
                builder.Append('}');
                return builder.ToString();
            }

            protected virtual bool PrintMembers(StringBuilder builder)
            {
                RuntimeHelpers.EnsureSufficientExecutionStack();
                builder.Append("dateOfBirth = ");
                // DateTime.ToString uses the current culture's general format, so the printed text
                // varies with culture and includes the time of day.
                builder.Append(dateOfBirth.ToString());
                builder.Append(", socialSecurityNumber = ");
                builder.Append(socialSecurityNumber);
                return true;
            }

            public override int GetHashCode()
            {
                // Folds the type, then the date, then the string. A null socialSecurityNumber
                // contributes 0.
                return (EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<DateTime>.Default.GetHashCode(_dateOfBirth)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_socialSecurityNumber);
            }

            public virtual bool Equals(RequestLoginWithOneTimeCodeRequest other)
            {
                // The is not null pattern cannot call a user-defined operator, so the null test
                // stays a plain reference check, as in the other records.
                return (object)this == other || other is not null
                    && EqualityContract == other.EqualityContract
                    && EqualityComparer<DateTime>.Default.Equals(_dateOfBirth, other._dateOfBirth)
                    && EqualityComparer<string>.Default.Equals(_socialSecurityNumber, other._socialSecurityNumber);
            }

            /// <summary>
            /// Copies both fields, so a with-expression that changes one keeps the other.
            /// </summary>
            protected RequestLoginWithOneTimeCodeRequest(RequestLoginWithOneTimeCodeRequest original)
            {
                _dateOfBirth = original._dateOfBirth;
                _socialSecurityNumber = original._socialSecurityNumber;
            }

            /// <summary>
            /// Date first, then the number, matching the constructor.
            /// </summary>
            public void Deconstruct(out DateTime dateOfBirth, out string socialSecurityNumber)
            {
                dateOfBirth = this.dateOfBirth;
                socialSecurityNumber = this.socialSecurityNumber;
            }
        }
        public class RequestLoginWithOneTimeCodeResponse : BaseExternalResponse
        {
            /// <summary>
            /// options is null until assigned. An empty list and a null list are different states
            /// to a caller.
            /// </summary>
            public List<EmployeeOptions> options { get; set; }

            /// <summary>
            /// Each option pairs a userId with a companyId, plus display names, a facility and a
            /// phone string. None of these values is checked here.
            /// </summary>
            public class EmployeeOptions
            {
                public string userId { get; set; }
                public long companyId { get; set; }
                public string companyName { get; set; }
                public long facilityId { get; set; }
                public string facilityName { get; set; }
                public string phone { get; set; }
            }
        }
        /// <summary>
        /// Identifies a single user within a company by companyId and userId. It carries no session
        /// token and does not derive from BaseExternalRequest.
        /// </summary>
        public record SendOneTimeCodeRequest : IEquatable<SendOneTimeCodeRequest>
        {
            private readonly long _companyId;
            private readonly string _userId;

            public SendOneTimeCodeRequest(long companyId, string userId)
            {
                _companyId = companyId;
                _userId = userId;
            }
            protected virtual Type EqualityContract => typeof(SendOneTimeCodeRequest);
            public long companyId { get => _companyId; init => _companyId = value; }
            public string userId { get => _userId; init => _userId = value; }

            /// <summary>
            /// For example, companyId 5 and userId "u1" give SendOneTimeCodeRequest { companyId =
            /// 5, userId = u1 }.
            /// </summary>
            public override string ToString()
            {
                StringBuilder builder = new StringBuilder();
                builder.Append("SendOneTimeCodeRequest");
                builder.Append(" { ");
                if (PrintMembers(builder))
                {
                    builder.Append(' ');
                }
                builder.Append('}');
                return builder.ToString();
            }

            protected virtual bool PrintMembers(StringBuilder builder)
            {
                RuntimeHelpers.EnsureSufficientExecutionStack();
                builder.Append("companyId = ");
                builder.Append(companyId.ToString());
                builder.Append(", userId = ");
                builder.Append(userId);
                return true;
            }

            public override int GetHashCode()
            {
                // With companyId 5 the middle term is 5. The result is (typeHash × -1521134295 +
                // 5) × -1521134295 + the userId hash, and a null userId adds 0.
                return (EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<long>.Default.GetHashCode(_companyId)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_userId);
            }

            public virtual bool Equals(SendOneTimeCodeRequest other)
            {
                // companyId and userId must both match, along with the exact type. The same userId
                // under a different companyId is a different request.
                return this == (object)other || (object)other != null
                    && EqualityContract == other.EqualityContract
                    && EqualityComparer<long>.Default.Equals(_companyId, other._companyId)
                    && EqualityComparer<string>.Default.Equals(_userId, other._userId);
            }

            /// <summary>
            /// Copies both fields for with-expressions.
            /// </summary>
            protected SendOneTimeCodeRequest(SendOneTimeCodeRequest original)
            {
                _companyId = original._companyId;
                _userId = original._userId;
            }

            /// <summary>
            /// companyId first, then userId, matching the constructor.
            /// </summary>
            public void Deconstruct(out long companyId, out string userId)
            {
                companyId = this.companyId;
                userId = this.userId;
            }
        }
        /// <summary>
        /// Declares nothing, so its contents are exactly those of BaseExternalResponse.
        /// </summary>
        public class SendOneTimeCodeResponse : BaseExternalResponse
        {
        }
        public partial record SubmitOneTimeCodeRequest : IEquatable<SubmitOneTimeCodeRequest>
        {
            /// <summary>
            /// Seven readonly fields, set once by the constructor or the init accessors. companyId
            /// and userId match the pair that EmployeeOptions carries.
            /// </summary>
            private readonly long _companyId;
            private readonly string _userId;
            private readonly string _loginToken;
            private readonly string _deviceInfo;
            private readonly string _osType;
            private readonly string _appVersion;
            private readonly string _fcmToken;

            /// <summary>
            /// All seven arguments are stored without validation; none of the strings is checked
            /// for null or empty.
            /// </summary>
            public SubmitOneTimeCodeRequest(long companyId, string userId, string loginToken, string deviceInfo, string osType, string appVersion, string fcmToken)
            {
                _companyId = companyId;
                _userId = userId;
                _loginToken = loginToken;
                _deviceInfo = deviceInfo;
                _osType = osType;
                _appVersion = appVersion;
                _fcmToken = fcmToken;
            }
            protected virtual Type EqualityContract => typeof(SubmitOneTimeCodeRequest);
            public long companyId { get => _companyId; init => _companyId = value; }
            public string userId { get => _userId; init => _userId = value; }
            public string loginToken { get => _loginToken; init => _loginToken = value; }
            public string deviceInfo { get => _deviceInfo; init => _deviceInfo = value; }
            public string osType { get => _osType; init => _osType = value; }
            public string appVersion { get => _appVersion; init => _appVersion = value; }
            public string fcmToken { get => _fcmToken; init => _fcmToken = value; }

            public override string ToString()
            {
                StringBuilder builder = new StringBuilder();
                builder.Append("SubmitOneTimeCodeRequest");
                builder.Append(" { ");
                if (PrintMembers(builder))
                {
                    builder.Append(' ');
                }
                builder.Append('}');
                return builder.ToString();
            }

            /// <summary>
            /// Prints all seven members in declaration order. A null string leaves its value blank
            /// rather than throwing.
            /// </summary>
            protected virtual bool PrintMembers(StringBuilder builder)
            {
                RuntimeHelpers.EnsureSufficientExecutionStack();
                builder.Append("companyId = ");
                builder.Append(companyId.ToString());
                builder.Append(", userId = ");
                builder.Append(userId);
                builder.Append(", loginToken = ");
                builder.Append(loginToken);
                builder.Append(", deviceInfo = ");
                builder.Append(deviceInfo);
                builder.Append(", osType = ");
                builder.Append(osType);
                builder.Append(", appVersion = ");
                builder.Append(appVersion);
                builder.Append(", fcmToken = ");
                builder.Append(fcmToken);
                return true;
            }

            public override int GetHashCode()
            {
                // Folds seven fields after EqualityContract, eight terms in all. Each nested
                // parenthesis is one fold step, so the innermost pair is the type and companyId,
                // and fcmToken is added last.
                return ((((((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<long>.Default.GetHashCode(_companyId)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_userId)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_loginToken)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_deviceInfo)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_osType)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_appVersion)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_fcmToken);
            }
        }
    }
}
