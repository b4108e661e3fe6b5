namespace SessionInterface
{
    /// <summary>
    /// The session service, reached through .NET Remoting at tcp://localhost:1967/TcpSession.
    /// </summary>
    public interface IRemotingSessionHandler
    {
        void SetData(string sessionID, string name, object data);
        object GetData(string sessionID, string name);
        void Remove(string sessionID, string name);
        void RemoveAll(string sessionID);
        void ReflectChanges(string sessionID, string name, object data);
    }
}
