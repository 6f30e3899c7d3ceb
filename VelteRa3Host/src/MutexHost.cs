/*
 * Keeps named locks in memory for remote callers, each owned by a pair of workstation ID and
 * client ID. It releases all locks of a workstation that has made no call for more than ten
 * seconds. Every lock, unlock and listing call first records its workstation as alive through
 * CheckCliens, so those calls act as the heartbeat. A one-second timer runs the same check with no
 * workstation, which only expires idle ones. Service calls and the timer thread share the two
 * dictionaries, so every read and write of them happens under lockThis.
 */
using System;
using System.ServiceModel;
using System.Collections.Generic;
using VelteRa3Host;
using System.Threading;
using EldaTo.Xml;
using EldaTo.Toolbox;
using EldaTo.Log;

namespace VelteRa3Host
{
	/// <summary>
	/// One instance serves every caller, so the two dictionaries are the single shared state for
	/// all clients. The timer thread still runs alongside the calls, which is why lockThis is
	/// needed.
	/// </summary>
	[ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Single, InstanceContextMode = InstanceContextMode.Single)]
	public class MutexHost : IMutexHost
	{
		Timer TimeOutPolling;
		/// <summary>
		/// Maps a mutex name to its owner; a name is present only while it is locked.
		/// </summary>
		Dictionary<string, Cliens> MutexList = new Dictionary<string, Cliens>();
		/// <summary>
		/// Maps a workstation ID to the time its last call came in.
		/// </summary>
		Dictionary<string, DateTime> CliensTimeOut = new Dictionary<string, DateTime>();
        TimeSpan TimeOut = new TimeSpan(0, 0, 10);

        object lockThis = new object();

        public MutexHost()
	    {
            // The first check runs after one second, then once every second.
            TimeOutPolling = new Timer(TimeOutPolling_Tick, null, 1000, 1000);
        }

        void TimeOutPolling_Tick(object o)
        {
            CheckCliens(null);
        }

		public void Connect(string ClientName)
		{
		}

		public void Disconnect()
		{
		}

		public bool AddMutex(string MutexName)
		{
			return false;
		}

		public bool DeleteMutex(string MutexName)
		{
			return false;
		}

		public Mutex[] MutexArray()
		{
			Mutex[] ms = new Mutex[0];
			return ms;
		}

		public Mutex GetMutex(string MutexName)
		{
			Mutex m = null;
			return m;
		}

        public string MutexXml(string WorkstationID)
	    {
            CheckCliens(WorkstationID);
            
            XmlExtendedDocument CA = new XmlExtendedDocument();
            CA.AddNodeWithPath("wcfMutex");

            lock (lockThis)
            {
                foreach (KeyValuePair<string, Cliens> kv in MutexList)
                {
                    CA.AddNodeWithPath("wcfMutex/Mutex[new()]/@Name", kv.Key);
                    CA.AddNodeWithPath("wcfMutex/Mutex[last()]/@WorkstationID", kv.Value.WorkstationID);
                    CA.AddNodeWithPath("wcfMutex/Mutex[last()]/@CliensID", kv.Value.ID);
                }
            }
            return CA.DocumentElement.OuterXml;
	    }

        /// <summary>
        /// Returns true when the name was free and is now taken, or when the same workstation and
        /// client already hold it. Locks are not counted: if A/1 locks X twice, one unlock frees
        /// it, and B/2 asking for X meanwhile gets false.
        /// </summary>
        public bool LockMutex(string MutexName, string WorkstationID, string CliensID)
		{
            CheckCliens(WorkstationID);

            lock (lockThis)
            {
		        if (MutexList.ContainsKey(MutexName))
		        {
                    // The owner is compared by workstation ID and client ID separately.
                    return (MutexList[MutexName].WorkstationID == WorkstationID && MutexList[MutexName].ID == CliensID);
                }

                MutexList.Add(MutexName, new Cliens(WorkstationID, CliensID));
		        Log.Add("Lock {0} Kliens: {1} CliensCount: {2} MutexCount: {3}", MutexName, WorkstationID, CliensTimeOut.Count, MutexList.Count);
                return true;
            }
		}

        public bool UnlockMutex(string MutexName, string WorkstationID, string CliensID)
		{
            CheckCliens(WorkstationID);

            lock (lockThis)
            {
                // An unknown name counts as already free and reports success. A holder with a
                // different workstation or client ID gets false, and the lock stays.
                if (!MutexList.ContainsKey(MutexName))
                {
                    return true;
                }
                
                if (MutexList[MutexName].WorkstationID != WorkstationID || MutexList[MutexName].ID != CliensID)
                {
                    return false;
                }

                MutexList.Remove(MutexName);
                Log.Add("Unlock {0} Kliens: {1} CliensCount: {2} MutexCount: {3}", MutexName, WorkstationID, CliensTimeOut.Count, MutexList.Count);
                return true;
            }
		}

        void CheckCliens(string WorkstationID)
        {
            lock (lockThis)
            {
                // Gép frissítése ha ismert
                if (WorkstationID != null)
                {
                    if (!CliensTimeOut.ContainsKey(WorkstationID))
                    {
                        CliensTimeOut.Add(WorkstationID, DateTime.Now);
                    }
                    CliensTimeOut[WorkstationID] = DateTime.Now;
                }

                // Timeout-os gépek törlése és a list-ában lévő mutex-ek eltávolítása
                string[] keys = new string[CliensTimeOut.Count];
                // The keys are copied first because removing entries from a Dictionary while
                // enumerating it throws.
                CliensTimeOut.Keys.CopyTo(keys, 0);
                foreach (string ws in keys)
                {
                    // A workstation last seen 10.5 seconds ago exceeds the 10-second TimeOut and
                    // is dropped; at exactly 10 seconds it stays.
                    if (DateTime.Now - CliensTimeOut[ws] > TimeOut)
                    {
                        Log.Add("TimeOut and Remove Cliens: {0} CliensCount: {1} MutexCount: {2}", ws, CliensTimeOut.Count, MutexList.Count);
                        CliensTimeOut.Remove(ws);
                        string[] mutexs = new string[MutexList.Count];
                        MutexList.Keys.CopyTo(mutexs, 0);
                        foreach (string m in mutexs)
                        {
                            // Every mutex of the expired workstation is removed, whatever client
                            // ID holds it.
                            if (MutexList[m].WorkstationID == ws)
                            {
                                Log.Add("Remove Mutex: {0} CliensCount: {1} MutexCount: {2}", m, CliensTimeOut.Count, MutexList.Count);
                                MutexList.Remove(m);
                            }
                        }
                    }
                }
            }
        }

        class Cliens
        {
            public string WorkstationID = "";
            public string ID = "";

            public Cliens(string WorkstationID, string ID)
            {
                this.WorkstationID = WorkstationID;
                this.ID = ID;
            }

            public override string ToString()
            {
                // Joins the two IDs with no separator.
                return WorkstationID + ID;
            }
        }
	}
}
