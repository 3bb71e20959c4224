/*
 * Loads the employee's profile from the API and splits it into personal details, bank accounts,
 * certifications and emergency contacts, plus their choice lists, all held in memory. The four
 * async getters call Load on demand when no profile is held. The choice-list getters and
 * change-count methods read only what an earlier load left, and throw if nothing is there. Each
 * Update method builds a JSON payload from a model and wraps it with the session's company id,
 * token and user id. It then posts it through PostEmployeeWorkflowUpdate and returns the response
 * message.
 */
using System.Net.Http.Json;
using System.Text.Json;
using static ObsaLia.Api;
using ObsaLia.Models;
using ObsaLia.Utility;

using static ObsaLia.Models.Certification;
using static ObsaLia.Models.EmergencyContact;

namespace ObsaLia.Services
{
    public class EmployeeProfileService
    {
        public static readonly string SecureStorageKey = "EmployeeProfile";
        
        /// <summary>
        /// Client to make requests through
        /// </summary>
        readonly HttpClient httpClient;

        /// <summary>
        /// Service used to get session and application data
        /// </summary>
        readonly AuthenticationService authenticationService;
        
        /// <summary>
        /// Raw profile object from api
        /// </summary>
        private Api.EmployeeProfile? employeeProfile;

        /// <summary>
        /// Sub-object for personal details
        /// </summary>
        private ProfileDetails? profileDetails;

        /// <summary>
        /// Sub-object for banking details
        /// </summary>
        private List<Banking>? bankAccounts;

        /// <summary>
        /// Sub-object for certification types
        /// </summary>
        private List<CertificationType>? certificationTypes;

        /// <summary>
        /// Sub-object for certifications
        /// </summary>
        private List<Certification>? certifications;
        
        /// <summary>
        /// Sub-object for emergency contact relationship types
        /// </summary>
        private List<RelationshipType>? emergencyContactRelationshipTypes;
        
        /// <summary>
        /// Sub-object for emergency contacts
        /// </summary>
        private List<EmergencyContact>? emergencyContacts;

        /// <summary>
        /// Becomes false again after Invalidate, even though the parsed sub-objects are kept.
        /// </summary>
        public bool IsLoaded => this.employeeProfile != null;

        public EmployeeProfileService(HttpClient httpClient, AuthenticationService authenticationService)
        {
            this.httpClient = httpClient;
            this.authenticationService = authenticationService;
        }

        /// <summary>
        /// Fetches the profile and rebuilds every cached part. When the response has no profiles,
        /// all fields keep what they held before. Single throws if more than one profile comes
        /// back.
        /// </summary>
        public async Task Load()
        {
            AuthenticationEndpointResponse authData = this.authenticationService.sessionResponse ?? throw new Exception("Session not found");
            GetEmployeeProfileRequest request = new GetEmployeeProfileRequest(authData.companyId, authData.sessionToken);

            try
            {
                GetEmployeeProfileResponse response = await GetFromEndpoint<GetEmployeeProfileRequest, GetEmployeeProfileResponse>(httpClient, Endpoint.getEmployeeProfile, request, this.authenticationService);
                if (response.employeeProfiles != null && response.employeeProfiles.Any())
                {
                    Api.EmployeeProfile employeeProfile = response.employeeProfiles.Single();
                    this.profileDetails = ProfileDetails.FromEmployeeProfile(employeeProfile);
                    this.bankAccounts = Banking.FromChoiceString(employeeProfile.bankingChoices);
                    // Each parsed entry gives an id in fields[0], read with long.Parse, which
                    // throws on a non-numeric value, and a name in fields[1]. The types are built
                    // before certifications because Certification.FromEmployeeProfile receives
                    // them.
                    this.certificationTypes = Common.GetPartsListsFromChoicesString(employeeProfile.certificationChoices, '&', '#')
                            .Select<List<string>, CertificationType>(fields => {
                                return new CertificationType(long.Parse(fields[0]), fields[1]);
                            }).ToList();
                    this.certifications = Models.Certification.FromEmployeeProfile(employeeProfile, this.certificationTypes);
                    // Relationship types use the same id and name layout and must exist before
                    // emergency contacts are built from them.
                    this.emergencyContactRelationshipTypes = Common.GetPartsListsFromChoicesString(employeeProfile.emergencyContactRelationshipChoices, '&', '#')
                            .Select<List<string>, RelationshipType>(fields => {
                                return new RelationshipType(long.Parse(fields[0]), fields[1]);
                            }).ToList();
                    this.emergencyContacts = EmergencyContact.FromEmployeeProfile(employeeProfile, this.emergencyContactRelationshipTypes);
                    // Assigned last, so a parse failure above leaves employeeProfile as it was
                    // rather than marking a half-built profile as loaded.
                    this.employeeProfile = employeeProfile;
                }
            }
            catch 
            {
                throw;
            }
        }

        /// <summary>
        /// Only the raw profile is cleared and the parsed lists stay in memory. As a result,
        /// GetCertificationTypes and GetEmergencyContactRelationshipTypes still return the last
        /// loaded values, while the async getters see a null profile and reload.
        /// </summary>
        public void Invalidate()
        {
           this.employeeProfile = null; 
        }

        /// <summary>
        /// Loads when no profile is held. The exception is raised only when the details are still
        /// null after Load, such as on a first load whose response holds no profile.
        /// </summary>
        public async Task<ProfileDetails> GetPersonalDetails()
        {
            if (this.employeeProfile == null || this.profileDetails == null)
            {
                await this.Load();

                if (this.profileDetails == null)
                {
                    throw new Exception("Employee Profile not loaded!");
                }
            }

            return this.profileDetails;
        }

        /// <summary>
        /// Same lazy-load pattern as GetPersonalDetails, applied to the bank account list.
        /// </summary>
        public async Task<List<Banking>> GetBankAccounts()
        {
            if (this.employeeProfile == null || this.bankAccounts == null)
            {
                await this.Load();

                if (this.bankAccounts == null)
                {
                    throw new Exception("Employee Profile not loaded!");
                }
            }

            return this.bankAccounts;
        }

        /// <summary>
        /// Same lazy-load pattern as GetPersonalDetails, applied to the certification list.
        /// </summary>
        public async Task<List<Certification>> GetCertifications()
        {
            if (this.employeeProfile == null || this.certifications == null)
            {
                await this.Load();

                if (this.certifications == null)
                {
                    throw new Exception("Employee Profile not loaded!");
                }
            }

            return this.certifications;
        }
        /// <summary>
        /// Same lazy-load pattern as GetPersonalDetails, applied to the emergency contact list.
        /// </summary>
        public async Task<List<EmergencyContact>> GetEmergencyContacts()
        {
            if (this.employeeProfile == null || this.emergencyContacts == null)
            {
                await this.Load();

                if (this.emergencyContacts == null)
                {
                    throw new Exception("Employee Profile not loaded!");
                }
            }

            return this.emergencyContacts;
        }

        /// <summary>
        /// Never loads. It throws only if no Load has ever produced the list, and otherwise returns
        /// the list from the last successful parse.
        /// </summary>
        public List<CertificationType> GetCertificationTypes()
        {
            return this.certificationTypes ?? throw new Exception("Employee Profile not loaded!");
        }

        /// <summary>
        /// Same as GetCertificationTypes, but for relationship types.
        /// </summary>
        public List<RelationshipType> GetEmergencyContactRelationshipTypes()
        {
            return this.emergencyContactRelationshipTypes ?? throw new Exception("Employee Profile not loaded!");
        }

        /// <summary>
        /// Returns false when no profile is loaded, as well as when the profile's flag is false or
        /// null.
        /// </summary>
        public bool CanSubmitModifications()
        {
            return this.employeeProfile?.canSubmitModifications ?? false;
        }
        /// <summary>
        /// The personal details travel as a JSON string inside the same request type used for
        /// certifications. The anonymous object's property names become the JSON keys, e.g. fname
        /// for FirstName.
        /// </summary>
        public async Task<string> UpdateEmployeePersonalDetails(ProfileDetails profileDetails)
        {
            AuthenticationEndpointResponse authData = this.authenticationService.sessionResponse ?? throw new Exception("Session not found");

            var payload = new {
                fname = profileDetails.FirstName,
                lname = profileDetails.LastName,
                address1 = profileDetails.AddressLine1,
                address2 = profileDetails.AddressLine2,
                city = profileDetails.City,
                state = profileDetails.State,
                zip = profileDetails.Zipcode,
                phone = profileDetails.CellPhoneNumber,
                phone2 = profileDetails.HomePhoneNumber,               
                phone3 = profileDetails.WorkPhoneNumber,               
                businessEmail = profileDetails.WorkEmailAddress,               
                homeEmail = profileDetails.PersonalEmailAddress
            };

            UpdateEmployeeCertificationRequest request = new UpdateEmployeeCertificationRequest(authData.companyId, authData.sessionToken, authData.userId, JsonSerializer.Serialize(payload));

            try
            {
                ExternalWorkflowResponse response = await PostEmployeeWorkflowUpdate<UpdateEmployeeCertificationRequest>(this.httpClient, Endpoint.updatePersonalDetails, request);
                return response.message;
            }
            catch
            {
                throw;
            }
        }
        public async Task<string> UpdateEmployeeBanking(Banking bankAccount)
        {
            AuthenticationEndpointResponse authData = this.authenticationService.sessionResponse ?? throw new Exception("Session not found");

            // The account type is required because the payload turns it into a Y or N flag through
            // a non-null cast.
            if (bankAccount.IsCheckingAccount == null)
            {
                throw new Exception("Must provided an account type");
            }

            try 
            {
                // Rejects an account whose account number or routing number matches a different
                // account's, compared by Id. For example, saving account 5 with routing 111 fails
                // if account 6 also has routing 111, but matching its own saved values passes.
                // This call may trigger Load when no profile is held.
                if ((await this.GetBankAccounts()).Where(ba => ((ba.AccountNumber == bankAccount.AccountNumber || ba.RoutingNumber == bankAccount.RoutingNumber) && ba.Id != bankAccount.Id)).Any())
                {
                    throw new Exception("Cannot have two accounts which use the same Account and/or Routing number");
                }
            }
            catch
            {
                throw;
            }

            // The checking flag is a char, which JsonSerializer writes as a one-letter string.
            // AllocationType contributes its Value, or null when no type is chosen.
            var payload = new {
                employeeBankingId = bankAccount.Id, 
                employeeName = authData.name,
                accountNumber = bankAccount.AccountNumber,
                routingNumber = bankAccount.RoutingNumber,
                checkingAccountSw = (bool)bankAccount.IsCheckingAccount! ? 'Y' : 'N',
                payrollAllocationType = bankAccount.AllocationType?.Value,
                payrollAllocationAmount = bankAccount.AllocationAmount,
                status = 99
            };

            UpdateEmployeeCertificationRequest request = new UpdateEmployeeCertificationRequest(authData.companyId, authData.sessionToken, authData.userId, JsonSerializer.Serialize(payload));

            try
            {
                ExternalWorkflowResponse response = await PostEmployeeWorkflowUpdate<UpdateEmployeeCertificationRequest>(this.httpClient, Endpoint.updateEmployeeBanking, request);
                return response.message;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Updates a Certification by index.  Indexes are 0-based 
        /// </summary>
        public async Task<string> UpdateEmployeeCertification(Certification certification)
        {

            // Index picks the field-name suffix, e.g. Index 2 gives keys such as
            // employeeCertificationThreeId. Indexes outside 0 to 3 throw before the session check
            // or any request.
            string suffix = certification.Index switch
            {
                0 => "One",
                1 => "Two",
                2 => "Three",
                3 => "Four",
                _ => throw new Exception("Cannot create more than four certifications")
            };

            AuthenticationEndpointResponse authData = this.authenticationService.sessionResponse ?? throw new Exception("Session not found");

            // The original date is sent only when HasCertificationDate is true and is null
            // otherwise. Other null values, such as a missing Type, are serialized as JSON null.
            var payload = new Dictionary<string, object>() {
                [$"employeeCertification{suffix}Id"] = certification.Id,
                [$"certificationLicenseType{suffix}"] = certification.Type?.Id,
                [$"certificationLicenseOriginalDate{suffix}"] = certification.HasCertificationDate == true ? certification.CertificationDate : null,
                [$"certificationLicenseEffectiveDate{suffix}"] = certification.EffectiveDate,
                [$"certificationLicenseExpirationDate{suffix}"] = certification.ExpirationDate,
                [$"certificationLicenseNumber{suffix}"] = certification.CertificationNumber,
                [$"certificationLicenseNotes{suffix}"] = certification.Notes
            };

            UpdateEmployeeCertificationRequest request = new UpdateEmployeeCertificationRequest(authData.companyId, authData.sessionToken, authData.userId, JsonSerializer.Serialize(payload));

            try
            {
                ExternalWorkflowResponse response = await PostEmployeeWorkflowUpdate<UpdateEmployeeCertificationRequest>(this.httpClient, Endpoint.updateEmployeeCertification, request);
                return response.message;
            }
            catch
            {
                throw;
            }
        }

        public async Task<string> UpdateEmployeeEmergencyContact(EmergencyContact emergencyContact)
        {
            // Only indexes 0 and 1 are accepted, giving keys that end in One or Two, e.g.
            // emergencyContactFirstNameTwo for Index 1.
            string suffix = emergencyContact.Index switch
            {
                0 => "One",
                1 => "Two",
                _ => throw new Exception("Cannot create more than two emergency contacts")
            };

            AuthenticationEndpointResponse authData = this.authenticationService.sessionResponse ?? throw new Exception("Session not found");

            var payload = new Dictionary<string, object> {
                [$"emergencyContactId{suffix}"] = emergencyContact.Id,
                [$"emergencyContactFirstName{suffix}"] = emergencyContact.FirstName,
                [$"emergencyContactLastName{suffix}"] = emergencyContact.LastName,
                [$"emergencyContactPhoneNumber{suffix}"] = emergencyContact.PhoneNumber,
                [$"emergencyContactPhoneNumber2{suffix}"] = emergencyContact.AlternatePhoneNumber,
                [$"emergencyContactRelationshipId{suffix}"] = emergencyContact.Relationship?.Id,
            };

            // Uses its own request type, which still carries the payload as a serialized JSON
            // string.
            UpdateEmployeeEmergencyContactRequest request = new UpdateEmployeeEmergencyContactRequest(authData.companyId, authData.sessionToken, authData.userId, JsonSerializer.Serialize(payload));

            try
            {
                ExternalWorkflowResponse response = await PostEmployeeWorkflowUpdate<UpdateEmployeeEmergencyContactRequest>(this.httpClient, Endpoint.updateEmployeeEmergencyContacts, request);
                return response.message;
            }
            catch
            {
                throw;
            }
        }
        
        /// <summary>
        /// Unlike the async getters, this never loads, so call it after a getter or Load has filled
        /// the profile. The count comes straight from the profile and may be null.
        /// </summary>
        public int? GetPersonalDetailsChangeCount()
        {
            if (this.employeeProfile == null)
            {
                throw new Exception("Employee Profile not loaded!");
            }

            return this.employeeProfile.employeeChanges;
        }

        /// <summary>
        /// Same check as GetPersonalDetailsChangeCount, returning the banking change count.
        /// </summary>
        public int? GetBankAccountsChangeCount()
        {
            if (this.employeeProfile == null)
            {
                throw new Exception("Employee Profile not loaded!");
            }

            return this.employeeProfile.employeeBankingChanges;
        }

        /// <summary>
        /// Same check as GetPersonalDetailsChangeCount, returning the certification change count.
        /// </summary>
        public int? GetCertificationsChangeCount()
        {
            if (this.employeeProfile == null)
            {
                throw new Exception("Employee Profile not loaded!");
            }

            return this.employeeProfile.employeeCertificationChanges;
        }
        /// <summary>
        /// Same check as GetPersonalDetailsChangeCount, returning the emergency contact change
        /// count.
        /// </summary>
        public int? GetEmergencyContactsChangeCount()
        {
            if (this.employeeProfile == null)
            {
                throw new Exception("Employee Profile not loaded!");
            }

            return this.employeeProfile.employeeEmergencyContactChanges;
        }


    }
}
