namespace GARRERIA.LorneDor.Properties
{
    /// <summary>
    /// The program's settings class. The program reads its settings from App.config's
    /// appSettings and connectionStrings, so this holds none.
    /// </summary>
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
    }
}
