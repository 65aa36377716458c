public static class GameConstants
{
    // The code that the Garnorex servers know this game's distribution by.
    public const string WebAPIDistributionCode = "NV01";
    public const string NorvelinServerUrl = "http://sdk.norvelin.example/api/";
}
