/*
 * Signs users in and out of an Azure AD B2C tenant with MSAL, using one public client application
 * that caches accounts and tokens. SignInAsync first asks for a silent token for the cached
 * account that matches the sign-up/sign-in policy. It falls back to an interactive prompt when
 * MSAL throws MsalUiRequiredException. SignOutAsync empties the account cache. The constructor
 * reads the static service provider, so a parent window locator is only wired in if that provider
 * is already set.
 */
using Microsoft.Identity.Client;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace SwimLaneLive.Client.Features.LogOn
{
    public class B2CAuthenticationService
    {
        private readonly IPublicClientApplication _pca;

        public B2CAuthenticationService()
        {
            // Client ID, B2C authority, iOS keychain group and redirect URI are fixed once here;
            // every later token call reuses the built _pca and its account cache.
            var builder = PublicClientApplicationBuilder.Create(B2CConstants.ClientID)
               .WithB2CAuthority(B2CConstants.AuthoritySignInSignUp)
               .WithIosKeychainSecurityGroup(B2CConstants.IOSKeyChainGroup)
               .WithRedirectUri("msauth.com.example.ios.livetimingmedleyreader://auth");

            IParentWindowLocatorService windowLocatorService = (IParentWindowLocatorService)ServicesCollectionExtensions.ServiceProvider?.GetService(typeof(IParentWindowLocatorService));
            if (windowLocatorService != null)
            {
                // The window is looked up through a delegate, so it is found when an interactive
                // prompt opens, not when the client is built.
                builder = builder.WithParentActivityOrWindow(() => windowLocatorService?.GetCurrentParentWindow());
            }
            _pca = builder.Build();

        }

        public async Task<AuthenticationResult> SignInAsync()
        {
            AuthenticationResult authenticationResult;
            try
            {
                authenticationResult = await AcquireTokenSilent().ConfigureAwait(true);
            }
            catch (MsalUiRequiredException)
            {
                // A MsalUiRequiredException happened on AcquireTokenSilent.   
                // This indicates you need to call AcquireTokenInteractive to acquire a token
                authenticationResult = await SignInInteractively().ConfigureAwait(true);
            }
            return authenticationResult;
        }

        private async Task<AuthenticationResult> AcquireTokenSilent()
        {
            var accounts = await _pca.GetAccountsAsync().ConfigureAwait(true);
            return
              await _pca.AcquireTokenSilent(B2CConstants.Scopes, GetAccountByPolicy(accounts, B2CConstants.PolicySignUpSignIn))
                .WithB2CAuthority(B2CConstants.AuthoritySignInSignUp)
                .ExecuteAsync().ConfigureAwait(true);
        }

        private async Task<AuthenticationResult> SignInInteractively()
        {
            var accounts = await _pca.GetAccountsAsync().ConfigureAwait(true);
            return await _pca.AcquireTokenInteractive(B2CConstants.Scopes)
               .WithAccount(GetAccountByPolicy(accounts, B2CConstants.PolicySignUpSignIn))
               .ExecuteAsync().ConfigureAwait(true);
        }

        public async Task<bool> SignOutAsync()
        {
            var accounts = await _pca.GetAccountsAsync().ConfigureAwait(true);
            // Removes one account at a time and re-reads the cache until it is empty; true is
            // returned whenever the loop finishes without throwing.
            while (accounts.Any())
            {
                await _pca.RemoveAsync(accounts.FirstOrDefault()).ConfigureAwait(true);
                accounts = await _pca.GetAccountsAsync().ConfigureAwait(true);
            }
            return true;
        }

        /// <summary>
        /// Extract Account from a list of Accounts whose identifier matches the specified policy
        /// </summary>
        private static IAccount GetAccountByPolicy(System.Collections.Generic.IEnumerable<IAccount> accounts, string policy)
        {
            foreach (var account in accounts)
            {
                // Keeps the part of ObjectId before the first dot; e.g.
                // "abc-b2c_1_livetimingmedleyreader.tenant" gives
                // "abc-b2c_1_livetimingmedleyreader", which ends with the policy when case is
                // ignored, so that account is returned.
                string userIdentifier = account.HomeAccountId.ObjectId.Split('.')[0];
                if (userIdentifier.EndsWith(policy, StringComparison.InvariantCultureIgnoreCase)) return account;
            }
            // Null when nothing matches; both token methods pass it on as the account unchanged.
            return null;
        }
    }
}
