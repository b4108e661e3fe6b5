/*
 * Gives pages a Session property backed by one session object per application, kept in Application
 * state, so every request and user shares that object and tells users apart only by the SessionID
 * read on each call. MMFSession writes string-keyed values to a local KDSession store and then
 * starts a remote ReflectChanges call to a TCP remoting service without waiting for it.
 * RemotingSession, its subclass, reads and writes the remote service directly and waits for each
 * change to finish there. Members not about string-keyed data pass through to the built-in ASP.NET
 * session of the current request.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using SessionInterface;
using System.Collections.Specialized;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using SeddionC;

namespace sessionpage
{
    public class RemotingPage : System.Web.UI.Page
    { 
        /// <summary>
        /// This property hides Page.Session rather than overriding it, so only code typed as
        /// RemotingPage gets this object; code using a plain Page reference still gets the built-in
        /// session.
        /// </summary>
        public RemotingSession Session
        {
            get 
            {
               // The check and the store run under one lock, so only the first request creates
               // the instance.
               lock (HttpContext.Current.Application)
                    if (HttpContext.Current.Application["RemotingSession"] == null)
                        HttpContext.Current.Application["RemotingSession"] = new RemotingSession();
                // The read runs after the lock is released; this code sets the entry only once, so
                // every later request gets the same instance.
                return (RemotingSession)HttpContext.Current.Application["RemotingSession"];
            }
        }


    }
 
    public class MMFPage : System.Web.UI.Page
    {
        /// <summary>
        /// Uses its own Application key, so MMFPage and RemotingPage each keep a separate shared
        /// instance.
        /// </summary>
        public MMFSession Session
        {
            get
            {
                lock (HttpContext.Current.Application)
                    if (HttpContext.Current.Application["MMFSession"] == null)
                        HttpContext.Current.Application["MMFSession"] = new MMFSession();
                return (MMFSession)HttpContext.Current.Application["MMFSession"];
            }
        }        
        
    }
   
    /// <summary>
    /// Count, CopyTo, enumeration, Keys and SyncRoot all read the built-in session, not the values
    /// stored through Add or the string indexer, which go to KDSession and the service.
    /// </summary>
    public class MMFSession : System.Collections.ICollection
    {
        /// <summary>
        /// One KDSession serves every user because the instance is application-wide; each call
        /// passes SessionID to keep users apart.
        /// </summary>
        KDSession oKdSession = new KDSession();
        /// <summary>
        /// The parameterless TcpChannel is a client-only channel, so it lets this process call the
        /// service without listening on a port.
        /// </summary>
        private TcpChannel channel = new TcpChannel();
        public MMFSession()
        {
            // Registration happens only while no channel is registered at all; a second
            // registration of a channel with the same name would throw.
            if (ChannelServices.RegisteredChannels.Length == 0)
                ChannelServices.RegisterChannel(channel);
        }
        public void Add(string name, object val)
        {
            // The local store is written first, so a read through the string indexer sees the
            // value even before the remote call runs.
            oKdSession.SetData(SessionID, name, val);
            // GetObject only builds a proxy; no connection is made until a method is called on it.
            IRemotingSessionHandler sessionHandler = (IRemotingSessionHandler)
                       Activator.GetObject(typeof(IRemotingSessionHandler),
                       "tcp://localhost:1967/TcpSession");
            AsyncCallback RemoteCallback = new AsyncCallback(OurRemoteAsyncCallBack);

            RemoteAsyncDelegate RemoteDel = new RemoteAsyncDelegate(sessionHandler.ReflectChanges);
            // BeginInvoke returns as soon as the call is queued, and EndInvoke is never called
            // here, so Add returns before the service has the change.
            RemoteDel.BeginInvoke(SessionID, name, val,
              RemoteCallback, null);
        }
       
        /// <summary>
        /// The integer indexer works on the built-in session, a separate store from the string
        /// indexer.
        /// </summary>
        public object this[int index]
        {
            get
            {
                return HttpContext.Current.Session[index];
            }
            set
            {
                HttpContext.Current.Session[index] = value;
            }
        }

        /// <summary>
        /// Virtual so that RemotingSession's remote version runs even when the object is reached
        /// through an MMFSession reference.
        /// </summary>
        public virtual object this[string index]
        {
            get
            {
                try
                {
                    // Reads only the local store; the service is written to but never read here.
                    return oKdSession.GetData(SessionID, index);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            set
            {
                oKdSession.SetData(SessionID, index, value);
              
            IRemotingSessionHandler sessionHandler = (IRemotingSessionHandler)
                       Activator.GetObject(typeof(IRemotingSessionHandler),
                       "tcp://localhost:1967/TcpSession");
            AsyncCallback RemoteCallback = new AsyncCallback(OurRemoteAsyncCallBack);

            RemoteAsyncDelegate RemoteDel = new RemoteAsyncDelegate(sessionHandler.ReflectChanges);
            RemoteDel.BeginInvoke(SessionID, index, value,
              RemoteCallback, null);
            }
        }
      
        /// <summary>
        /// Removal touches only the local store; the service receives no call.
        /// </summary>
        public void Remove(string name)
        {            
            oKdSession.Remove(SessionID, name);              
        }

        /// <summary>
        /// Virtual so Clear empties the remote store when the object is a RemotingSession.
        /// </summary>
        public virtual void RemoveAll()
        {
            oKdSession.RemoveAll(SessionID);
        }
        
        public void RemoveAt(int index)
        {            
            HttpContext.Current.Session.RemoveAt(index);
        }

        /// <summary>
        /// Its parameters must match ReflectChanges and SetData so the proxy methods can bind to
        /// it.
        /// </summary>
        public delegate void RemoteAsyncDelegate(string sessionID, string name, object data);

        /// <summary>
        /// The body is empty, so nothing runs when an asynchronous call completes.
        /// </summary>
        [OneWay()]
        public void OurRemoteAsyncCallBack(IAsyncResult ar)
        {            
        }

        /// <summary>
        /// Ends only the built-in session; entries kept under this SessionID in KDSession or the
        /// service are left in place.
        /// </summary>
        public void Abandon()
        {
            HttpContext.Current.Session.Abandon();
        }
             
        public void Clear()
        {
            HttpContext.Current.Session.Clear();
            // Runs after the built-in session is cleared, and through virtual dispatch clears
            // either the local store or the remote one.
            RemoveAll();
        }
        
        public void CopyTo(Array array, int index)
        {
            HttpContext.Current.Session.CopyTo(array, index);
        }

        public IEnumerator GetEnumerator()
        {
            return HttpContext.Current.Session.GetEnumerator();
        }    

        public int CodePage
        {
            get
            {
                return HttpContext.Current.Session.CodePage;
            }
            set
            {
                HttpContext.Current.Session.CodePage = value;
            }
        }

        public HttpSessionState Contents
        {
            get
            {
                return HttpContext.Current.Session.Contents;
            }
        }

        public int Count
        {
            get
            {
                return HttpContext.Current.Session.Count;
            }
        }     

        public bool IsCookieless
        {
            get
            {
                return HttpContext.Current.Session.IsCookieless;
            }
        }
        
        public bool IsNewSession
        {
            get
            {
                return HttpContext.Current.Session.IsNewSession;
            }
        }
        
        public bool IsReadOnly
        {
            get
            {
                return HttpContext.Current.Session.IsReadOnly;
            }
        }
        
        public bool IsSynchronized
        {
            get
            {
                return HttpContext.Current.Session.IsSynchronized;
            }
        }

        public NameObjectCollectionBase.KeysCollection Keys
        {
            get
            {
                return HttpContext.Current.Session.Keys;
            }
        }

        public int LCID
        {
            get
            {
                return HttpContext.Current.Session.LCID;
            }
            set
            {
                HttpContext.Current.Session.LCID = value;
            }
        }

        public SessionStateMode Mode
        {
            get
            {
                return HttpContext.Current.Session.Mode;
            }
        }

        /// <summary>
        /// Needs a current HttpContext with session state enabled; every store is keyed by this
        /// value, read fresh on each call.
        /// </summary>
        public string SessionID
        {
            get
            {
                return HttpContext.Current.Session.SessionID;
            }
        }

        public HttpStaticObjectsCollection StaticObjects
        {
            get
            {
                return HttpContext.Current.Session.StaticObjects;
            }
        }

        public object SyncRoot
        {
            get
            {
                return HttpContext.Current.Session.SyncRoot;
            }
        }

        public int Timeout
        {
            get
            {
                return HttpContext.Current.Session.Timeout;
            }
            set
            {
                HttpContext.Current.Session.Timeout = value;
            }
        }        
    }

    public class RemotingSession :MMFSession
    {
        private TcpChannel channel = new TcpChannel();
        public RemotingSession()
        {
            // For a RemotingSession the base constructor runs first and has already registered its
            // own channel, so this check normally finds one and this channel stays unregistered.
            if (ChannelServices.RegisteredChannels.Length == 0)
                ChannelServices.RegisterChannel(channel);
        }
        
        /// <summary>
        /// Add and Remove hide the base members instead of overriding them, so these remote
        /// versions run only when the call is made through a RemotingSession reference; RemoveAll
        /// overrides, so Clear empties the service too.
        /// </summary>
        public void Add(string name, object val)
        {
            // Unlike the base Add, nothing goes to KDSession; the value is stored only in the
            // service.
            IRemotingSessionHandler sessionHandler = (IRemotingSessionHandler)
                       Activator.GetObject(typeof(IRemotingSessionHandler),
                       "tcp://localhost:1967/TcpSession");
            AsyncCallback RemoteCallback = new AsyncCallback(OurRemoteAsyncCallBack);

            RemoteAsyncDelegate RemoteDel = new RemoteAsyncDelegate(sessionHandler.SetData);
            IAsyncResult RemAr = RemoteDel.BeginInvoke(SessionID, name, val,
              RemoteCallback, null);
            // EndInvoke blocks until the remote SetData finishes and rethrows any exception it
            // raised, so the call behaves synchronously.
            RemoteDel.EndInvoke(RemAr);
        }

        public override object this[string index]
        {
            get
            {
                try
                {                    
                    IRemotingSessionHandler sessionHandler = (IRemotingSessionHandler)Activator.GetObject(typeof(IRemotingSessionHandler),
                           "tcp://localhost:1967/TcpSession");
                    // A read is a synchronous round trip to the service, and each write before it
                    // has completed there.
                    return sessionHandler.GetData(SessionID, index);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            set
            {
                IRemotingSessionHandler sessionHandler = (IRemotingSessionHandler)
                       Activator.GetObject(typeof(IRemotingSessionHandler),
                       "tcp://localhost:1967/TcpSession");
                AsyncCallback RemoteCallback = new AsyncCallback(OurRemoteAsyncCallBack);

                // The write waits for the service through EndInvoke, so a later read sees the
                // value, and a failure reaches the caller.
                RemoteAsyncDelegate RemoteDel = new RemoteAsyncDelegate(sessionHandler.SetData);
                IAsyncResult RemAr = RemoteDel.BeginInvoke(SessionID, index, value,
                  RemoteCallback, null);
                RemoteDel.EndInvoke(RemAr);
            }
        }

        public void Remove(string name)
        {
            IRemotingSessionHandler sessionHandler = (IRemotingSessionHandler)
                      Activator.GetObject(typeof(IRemotingSessionHandler),
                      "tcp://localhost:1967/TcpSession");
            AsyncCallback RemoteCallback = new AsyncCallback(OurRemoteAsyncCallBack);

            RemoteAsyncRemove RemoteDel = new RemoteAsyncRemove(sessionHandler.Remove);
            IAsyncResult RemAr = RemoteDel.BeginInvoke(SessionID, name,
              RemoteCallback, null);
            // Waits for the remote removal, so a read right after no longer finds the name.
            RemoteDel.EndInvoke(RemAr);
        }

        public override void RemoveAll()
        {
            IRemotingSessionHandler sessionHandler = (IRemotingSessionHandler)
                      Activator.GetObject(typeof(IRemotingSessionHandler),
                      "tcp://localhost:1967/TcpSession");
            AsyncCallback RemoteCallback = new AsyncCallback(OurRemoteAsyncCallBack);

            // Clears every entry under this SessionID in the service; Clear reaches this through
            // the override.
            RemoteAsyncRemoveAll RemoteDel = new RemoteAsyncRemoveAll(sessionHandler.RemoveAll);
            IAsyncResult RemAr = RemoteDel.BeginInvoke(SessionID,
              RemoteCallback, null);
            RemoteDel.EndInvoke(RemAr);
        }

        /// <summary>
        /// These nested delegates hide the base class's RemoteAsyncDelegate, so inside
        /// RemotingSession that name means this type.
        /// </summary>
        public delegate void RemoteAsyncDelegate(string sessionID, string name, object data);
        public delegate void RemoteAsyncRemove(string sessionID, string name);
        public delegate void RemoteAsyncRemoveAll(string sessionID);
        /// <summary>
        /// Hides the base callback; delegates built in this class bind to this one.
        /// </summary>
        [OneWay()]
        public void OurRemoteAsyncCallBack(IAsyncResult ar)
        {
        }        
        
    }

    /// <summary>
    /// Values are set explicitly, so the numeric form stays the same if members are reordered.
    /// </summary>
    internal enum ActionType
    {
        AT_ADD = 0,
        AT_UPDATE = 1,
        AT_DELETE = 2,
    }
}
