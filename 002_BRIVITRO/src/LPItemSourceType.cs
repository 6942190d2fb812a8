namespace BRIVITRO
{
    /// <summary>
    /// Server means the reminder is stored remotely; Local means it was deleted on the server.
    /// </summary>
    public enum LPItemSourceType
    {
        Server,
        Local
    }
}
