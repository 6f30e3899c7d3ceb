using System;
using System.Text;
using System.Runtime.Serialization;

namespace VelteRa3Host
{
    //Munkalap osztály
    [DataContract]
    public class Worksheet
    {
        #region Adattagok

        [DataMember]
        public string ID { get; private set; }
        [DataMember]
        public int Version { get; private set; }
        
        #endregion

        #region Konstruktor

        /// <param name="ID">Munkalap azonosító.</param>
        public Worksheet(string ID)
        {
            this.ID = ID;
            // A new worksheet always starts at version 0, and only IncrementVersion changes it.
            this.Version = 0;
        }

        #endregion

        #region Metódusok                                                 
        
        /// <summary>
        /// Növeli a munkalap verziószámát egyel.
        /// </summary>
        public void IncrementVersion()
        {
            this.Version++;
        }
        
        
        #endregion
    }


    //Munkalap listákhoz Worksheet osztály kiterjesztés
    public static class WorksheetArrayExtension
    {
        /// <summary>
        /// Worksheet objektumok tömbjéből az ID (Munkalap azonosító) értékeket aposztrófok közé téve,
        /// vesszővel elválasztva egy sztringbe fűzi.
        /// </summary>
        /// <param name="worksheets">Worksheet objektumok tömbje.</param>
        /// <returns>
        /// A Worksheet objektumok ID adattagjaiból képzett sztring, pl. '9886568', '9886569'.
        /// </returns>
        public static string IDlist(this Worksheet[] worksheets)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < worksheets.Length; i++)
            {
                // The separator goes before every element but the first, so { "1", "2" } gives
                // "'1', '2'" and an empty array gives "".
                sb.AppendFormat("{1}'{0}'", worksheets[i].ID, i == 0 ? "" : ", ");
            }
            return sb.ToString();
        }
    }

    
    //Adatbázis-kapcsolat adatai (adatbázis neve és forrása)
    [DataContract]
    public class DatabaseConnection
    {
        [DataMember]
        public string Database { get; set; }
        [DataMember]
        public string DataSource { get; set; }
    }

    [DataContract]
    public class Mutex
    {
        [DataMember]
        public string MutexName { get; set; }
        [DataMember]
        public string ClientName { get; set; }
        [DataMember]
        public bool IsAlive { get; set; }
        [DataMember]
        public bool IsYours { get; set; }

        /// <summary>
        /// Empty strings and false flags, so no member is null for a client that reads it.
        /// </summary>
        public Mutex()
        {
            this.MutexName = "";
            this.ClientName = "";
            this.IsAlive = false;
            this.IsYours = false;
        }

        public Mutex(string MutexName, string ClientName, bool IsAlive, bool IsYours)
        {
            this.MutexName=MutexName;
            this.ClientName=ClientName;
            this.IsAlive=IsAlive;
            this.IsYours=IsYours;
        }


    }
}
