using System.ServiceModel;

namespace VelteRa3Host
{
    [ServiceContract(Name = "CommonService", SessionMode = SessionMode.Required)]
    class Common
    {
        public Common()
        {
        }

        /// <summary>
        /// Az adatbázisból lekérdezi a FILES elemben eltárolt fájlok nevét és a CRC-ukat.
        /// CRC = Cyclic Redundancy Check: http://hu.wikipedia.org/wiki/Ciklikus_redundancia-ellen%C5%91rz%C5%91_%C3%B6sszeg
        /// </summary>
        /// <returns>A FILES elem xml szövegét adja vissza.</returns>
        [OperationContract]
        public string GetFileList()
        {
            // CreateBaseX returns null when the connection fails, so the query below then throws
            // NullReferenceException to the client instead of returning a file list.
            EldaTo.DataBase.IBaseX BaseX = DatabaseHost.CreateBaseX();
            try
            {
                // The query returns one FILES element per ROOT/FILES node, and only the first is
                // used. Each FILE keeps just FILENAME and CRC, leaving out the DATA payload.
                return BaseX.QueryToXml("for $a in ROOT/FILES return " +
                                        "<FILES>{for $f in $a/FILE " +
                                        "return <FILE>{$f/@FILENAME, $f/@CRC}</FILE>}</FILES>")[0].DocumentElement.OuterXml;
            }
            finally
            {
                if (BaseX != null)
                    BaseX.Close();
            }
        }

        /// <summary>
        /// Az adatbázisból lekérdezi egy adott névhez tartozó fájl DATA tartalmát.
        /// </summary>
        /// <param name="fileName">A keresett fájl neve az xml-ben.</param>
        [OperationContract]
        public string GetFile(string fileName)
        {
            EldaTo.DataBase.IBaseX BaseX = DatabaseHost.CreateBaseX();
            try
            {
                // QueryValue doubles single quotes so that a file name such as O'Neil stays inside
                // the quoted literal. If no file matches, the result may be empty and indexing [0]
                // then fails.
                return BaseX.QueryToStr("data(ROOT/FILES/FILE[@FILENAME = '{0}']/@DATA)", DatabaseHost.QueryValue(fileName))[0];
            }
            finally
            {
                if (BaseX != null)
                    BaseX.Close();
            }
        }

        [OperationContract]
        public string GetSupportFileVersion()
        {
            // Returns the static value held by frmMain. Every session sees the same value.
            return frmMain.supportFileVersion;
        }

        [OperationContract]
        public string GetSupportFilePath()
        {
            return frmMain.supportFilePath;
        }        
    }
}
