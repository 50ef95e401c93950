namespace ALBELOR.API
{
    /// <summary>
    /// Names of the HTTP headers the API uses.
    /// </summary>
    public static class Headers
    {
        public const string XApiKey = "X-API-Key";
    }
}
