namespace SwimLaneLive.Client.Features.LogOn
{
    /// <summary>
    /// Static initializers run in textual order. AuthorityBase must stay below Tenant and
    /// AzureADB2CHostname, and AuthoritySignInSignUp must stay below AuthorityBase and
    /// PolicySignUpSignIn; otherwise they read null.
    /// </summary>
    public static class B2CConstants
    {
        // Base tenant name, will be used to populate other URIs.
        public static string Tenant { get; } = "b2c-tenant.example";

        // The name of the Azure AD B2C the Hostname.
        public static string AzureADB2CHostname { get; } = "b2c-login.example";

        // Application (client) ID from the app registration.
        public static string ClientID { get; } = "00000000-0000-0000-0000-000000000000";

        // B2C User Flow, created within the B2C tenant, used for sign up or sign in of users
        public static string PolicySignUpSignIn { get; } = "B2C_1_LivetimingMedleyReader";

        // Scopes (permissions) to participate in MSAL Flow.
        public static string[] Scopes { get; } = new string[] { "https://b2c-tenant.example/api/read", "https://b2c-tenant.example/api/write" };

        // Build authority URI
        public static string AuthorityBase { get; } = $"https://{AzureADB2CHostname}/tfp/{Tenant}/";

        // Complete authority URI by joining AuthorityBase with Sign In / Sign Up policy
        public static string AuthoritySignInSignUp { get; } = $"{AuthorityBase}{PolicySignUpSignIn}";

        // IOS keychain sharing group in authenticationservice
        public static string IOSKeyChainGroup { get; } = "com.swimlanelive.adalcache";
    }
}
