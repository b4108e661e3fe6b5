using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using SessionInterface;
using SeddionC;

namespace SessionServer
{
    /// <summary>
    /// The session service: keeps every web server's values by SessionID and name in one KDSession.
    /// </summary>
    public class RemotingSessionHandler : MarshalByRefObject, IRemotingSessionHandler
    {
        KDSession oKdSession = new KDSession();

        // No lease: the singleton, and its values, live as long as the program.
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void SetData(string sessionID, string name, object data)
        {
            oKdSession.SetData(sessionID, name, data);
        }

        public object GetData(string sessionID, string name)
        {
            return oKdSession.GetData(sessionID, name);
        }

        public void Remove(string sessionID, string name)
        {
            oKdSession.Remove(sessionID, name);
        }

        public void RemoveAll(string sessionID)
        {
            oKdSession.RemoveAll(sessionID);
        }

        // An MMF page's write, reflected here so the service holds it too.
        public void ReflectChanges(string sessionID, string name, object data)
        {
            oKdSession.SetData(sessionID, name, data);
        }

        public static void Main()
        {
            Hashtable props = new Hashtable();
            props["port"] = 1967;
            props["bindTo"] = "127.0.0.1";
            ChannelServices.RegisterChannel(new TcpChannel(props, null, null), false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(RemotingSessionHandler),
                "TcpSession", WellKnownObjectMode.Singleton);
            Console.WriteLine("Session service listening at tcp://localhost:1967/TcpSession");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
