namespace ServerAppCertificate
{
    /// <summary>
    /// The start-up type of the web host that StartServer opens; the server names no route, so it configures none.
    /// </summary>
    public class Startup
    {
    }
}
