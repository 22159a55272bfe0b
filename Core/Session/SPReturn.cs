namespace Norbevik.Core.Session
{
    // Return codes (RETURN_VALUE) that the session procedures of database/019_NorbevikCoreSession.sql set.
    public enum SPReturn
    {
        InvalidSession = -100,
        InvalidSecurityHash = -101,
        Session_ServiceNotFound = -102,
        Session_Dt_SessionNotFound = -103,
        Session_DT_NotInsertUpdateType = -104,
        Invalid_ServiceTypeID = -105
    }
}
