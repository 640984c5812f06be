/*
 * Acquires Microsoft Graph access tokens through MSAL and hands each result, together with a
 * serialized MSAL v3 token cache, to a shared Office365Credentials object. Interactive sign-in
 * builds a public client application and hooks its cache so each changed state is serialized into
 * the msalCache field. Silent refresh first copies the stored cache from the credentials into that
 * field and lets MSAL load it before access. It then requests a token without UI for the first
 * cached account, falling back to interactive sign-in when MSAL demands user interaction.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Finkit.ManicTime.Shared.Logging;

    using Microsoft.Identity.Client;

    /// <summary>
    /// This class handles the authentication and token retrieval for the <see cref="Office365Credentials"/>.
    /// </summary>
    public class Office365Authentication
    {
        private readonly Office365Credentials credentials;

        /// <summary>
        /// Format label stored next to the serialized cache, matching the SerializeMsalV3 output
        /// written by OnAfterAccess.
        /// </summary>
        private const string TokenCacheFormat = "MsalV3";

        /// <summary>
        /// The serialized MSAL v3 cache.
        /// </summary>
        private byte[] msalCache;

        public Office365Authentication(Office365Credentials globalCredentials) =>
            this.credentials = globalCredentials;

        /// <summary>
        /// Authenticates the current Microsoft 365 account interactively.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task representing the authentication.</returns>
        public async Task AuthenticateAsync(CancellationToken cancellationToken)
        {
            var publicClientApplication = PublicClientApplicationBuilder.Create(AuthenticationConstants.ClientId)
                .WithAuthority(AadAuthorityAudience.AzureAdAndPersonalMicrosoftAccount)
                .WithRedirectUri(AuthenticationConstants.ReplyUri)
                .Build();
            // Only the after-access hook is set here, so this application starts with an empty
            // cache and msalCache receives whatever MSAL writes after the token is obtained.
            publicClientApplication.UserTokenCache!.SetAfterAccess(this.OnAfterAccess);

            var authenticationResult = await publicClientApplication
                .AcquireTokenInteractive(AuthenticationConstants.GraphScopes)
                .ExecuteAsync(cancellationToken);

            // msalCache was updated during ExecuteAsync only if the cache changed; otherwise it
            // keeps its earlier value, which may be null.
            this.credentials.SetGlobalCredentials(
                authenticationResult,
                this.msalCache,
                TokenCacheFormat);
        }

        /// <summary>
        /// Refreshes the current Microsoft 365 account with a silent token acquisition.
        /// </summary>
        /// <param name="shouldAuthenticate">Indicates whether an interactive authentication is triggered instead of the silent token acquisition.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate, CancellationToken cancellationToken)
        {
            try
            {
                // Loaded before any MSAL call so OnBeforeAccess has bytes to deserialize; on the
                // interactive path it is the value stored again if MSAL reports no change.
                this.msalCache = this.credentials.SerializedTokenCache;

                if (shouldAuthenticate)
                {
                    await this.AuthenticateAsync(cancellationToken).ConfigureAwait(false);
                    return;
                }

                var publicClientApplication = PublicClientApplicationBuilder.Create(AuthenticationConstants.ClientId)
                    .WithRedirectUri(AuthenticationConstants.ReplyUri)
                    .Build();
                // GetAccountsAsync fires this hook, which fills the new application's empty cache
                // from msalCache.
                publicClientApplication.UserTokenCache!.SetBeforeAccess(this.OnBeforeAccess);

                var accounts = await publicClientApplication
                    .GetAccountsAsync()
                    .ConfigureAwait(false);

                // Registered after reading accounts, so the bytes written back reflect the silent
                // acquisition's changes.
                publicClientApplication.UserTokenCache!.SetAfterAccess(this.OnAfterAccess);

                // With no cached account FirstOrDefault yields null, which MSAL reports as
                // MsalUiRequiredException, leading to the interactive fallback below.
                var authenticationResult = await publicClientApplication
                    .AcquireTokenSilent(AuthenticationConstants.GraphScopes, accounts.FirstOrDefault())
                    .ExecuteAsync();

                this.credentials.SetGlobalCredentials(
                    authenticationResult,
                    this.msalCache,
                    TokenCacheFormat);
                publicClientApplication = null;
            }
            catch (MsalUiRequiredException)
            {
                // Exceptions thrown by this interactive sign-in are not caught by the next handler
                // and propagate to the caller.
                await this.AuthenticateAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Any other failure is only logged and the method returns normally, leaving the
                // stored credentials unchanged.
                ApplicationLog.WriteError(e);
            }
        }

        /// <summary>
        /// Deserialize token cache prior access.
        /// </summary>
        /// <param name="args">TokenCacheNotificationArgs param.</param>
        private void OnBeforeAccess(TokenCacheNotificationArgs args)
        {
            if (this.msalCache != null)
            {
                try
                {
                    // Passing false keeps existing cache entries instead of clearing them first.
                    args.TokenCache.DeserializeMsalV3(this.msalCache, false);
                }
                catch (Exception e)
                {
                    ApplicationLog.WriteError(e);

                    try
                    {
                        // If the bytes are not MSAL v3 data, ADAL v3 is tried; a failure there is
                        // logged and the cache stays unloaded.
                        args.TokenCache.DeserializeAdalV3(this.msalCache);
                    }
                    catch (Exception ee)
                    {
                        ApplicationLog.WriteError(ee);
                    }
                }
            }
        }

        /// <summary>
        /// Serialize token cache after acquire token results.
        /// </summary>
        /// <param name="args">TokenCacheNotificationArgs param.</param>
        private void OnAfterAccess(TokenCacheNotificationArgs args)
        {
            // Skipping unchanged states keeps msalCache as the last loaded or written bytes.
            if (args.HasStateChanged)
            {
                this.msalCache = args.TokenCache.SerializeMsalV3();
            }
        }
    }
}
