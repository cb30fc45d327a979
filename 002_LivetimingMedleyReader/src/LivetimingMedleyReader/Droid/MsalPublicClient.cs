namespace LivetimingMedleyReader.Droid
{
    public static class MsalPublicClient
    {
        /// <summary>
        /// The scheme of the sign-in redirect URI that B2CAuthenticationService registers.
        /// </summary>
        public const string RedirectUriForIntentFilter = "msauth.com.example.ios.livetimingmedleyreader";
    }
}
