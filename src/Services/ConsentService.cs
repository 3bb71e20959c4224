/*
 * Fetches the consent messages shown to the user and records each answer. Both methods build their
 * requests from AuthenticationService.sessionResponse, throw when it is null, and call
 * GetFromEndpoint.
 */
using static ObsaLia.Api;
using ObsaLia.Models;

namespace ObsaLia.Services;

public class ConsentService
{
    private readonly HttpClient httpClient;
    private readonly AuthenticationService authenticationService;

    public ConsentService(HttpClient httpClient, AuthenticationService authenticationService)
    {
        this.httpClient = httpClient;
        this.authenticationService = authenticationService;
    }

    public async Task<List<ConsentMessage>> GetConsentMessages()
    {
        var authenticationResponse = authenticationService.sessionResponse ?? throw new Exception("Missing session data");
        var request = new GetConsentMessagesRequest(authenticationResponse.companyId, authenticationResponse.sessionToken);

        try
        {
            var response = await GetFromEndpoint<GetConsentMessagesRequest, GetConsentMessagesResponse>(httpClient, Endpoint.getConsentMessages, request, authenticationService);
            return response!.messages.Select(m => new ConsentMessage(m)).ToList();
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Sends the message id with the approved flag, so false records a decline. Returns the
    /// server's message, which may be null.
    /// </summary>
    public async Task<string?> ConsentToMessage(ConsentMessage consentMessage, bool approved)
    {
        var authenticationResponse = authenticationService.sessionResponse ?? throw new Exception("Missing session data");
        var request = new ConsentToMessageRequest(authenticationResponse.companyId, authenticationResponse.sessionToken, consentMessage.SystemConsentMessageId, approved);

        try
        {
            var response = await GetFromEndpoint<ConsentToMessageRequest, ConsentToMessageResponse>(httpClient, Endpoint.consentToMessage, request, authenticationService);
            return response!.meta?.message;
        }
        catch
        {
            throw;
        }
    }
}
