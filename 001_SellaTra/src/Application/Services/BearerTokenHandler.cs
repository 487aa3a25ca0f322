using System.Net.Http.Headers;
using SellaTra.Application.Services.Interfaces;

namespace SellaTra.Application.Services;

/// <summary>
/// Adds the signed-in account's access token to each "ApiClient" request as a bearer token;
/// requests made while nobody is signed in go without one.
/// </summary>
public class BearerTokenHandler : DelegatingHandler
{
    private readonly IAuthService _authService;

    public BearerTokenHandler(IAuthService authService)
    {
        _authService = authService;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        if (_authService.CurrentAccount != null && request.Headers.Authorization == null)
        {
            // The backend takes the token as is; no scopes are asked for.
            var token = await _authService.GetAccessTokenAsync(Array.Empty<string>());
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
        }

        return await base.SendAsync(request, cancellationToken);
    }
}
