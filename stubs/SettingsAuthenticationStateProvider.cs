// Stand-in for the site's sign-in: signed in as the user that the setting SignIn:Email names, signed out when it is empty.
using InterfaceService.Services;
using Microsoft.Extensions.Configuration;

namespace Stubs
{
    public class SettingsAuthenticationStateProvider : IAuthenticationStateProvider
    {
        private readonly IConfiguration _configuration;

        public SettingsAuthenticationStateProvider(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public Task<UserAuthenticationState> GetAuthenticationStateAsync()
        {
            var email = _configuration["SignIn:Email"];
            return Task.FromResult(new UserAuthenticationState(!string.IsNullOrEmpty(email), email));
        }

        public Task<string> GetRoleAsync()
        {
            var signedIn = !string.IsNullOrEmpty(_configuration["SignIn:Email"]);
            return Task.FromResult(signedIn ? _configuration["SignIn:Role"] ?? "" : "");
        }
    }
}
