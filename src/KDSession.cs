/*
 * Keeps values in two levels, session ID to a per-session table of name to value, and runs every
 * read and write under one lock on the outer table, so inner tables are never touched unlocked.
 */
using System.Collections;

namespace SeddionC
{
    /// <summary>
    /// Values kept by SessionID and name on this web server; safe for several request threads.
    /// </summary>
    public class KDSession
    {
        /// <summary>
        /// Also the lock object for every method.
        /// </summary>
        private Hashtable sessions = new Hashtable();

        public void SetData(string sessionID, string name, object data)
        {
            lock (sessions)
            {
                Hashtable values = (Hashtable)sessions[sessionID];
                // A session's inner table is made on its first SetData.
                if (values == null)
                    sessions[sessionID] = values = new Hashtable();
                values[name] = data;
            }
        }

        public object GetData(string sessionID, string name)
        {
            lock (sessions)
            {
                Hashtable values = (Hashtable)sessions[sessionID];
                // Null for an unknown session or name.
                return values == null ? null : values[name];
            }
        }

        public void Remove(string sessionID, string name)
        {
            lock (sessions)
            {
                Hashtable values = (Hashtable)sessions[sessionID];
                if (values != null)
                    values.Remove(name);
            }
        }

        public void RemoveAll(string sessionID)
        {
            lock (sessions)
            {
                // Drops the session's inner table whole.
                sessions.Remove(sessionID);
            }
        }
    }
}
