using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Microsoft.Xml.XMLGen;
using System.Security.Cryptography;



namespace EldaTo.DataBase
{
    public class CsXQL
    {
        protected DBPort Port;

        public IDbConnection DBConnection { get; private set; }
   
        public static byte AttributeTypeCount = (byte) AttributeType.BLOB + 1;

        public static byte xqlCommandNameCount = (byte) xqlCommandName.FETCH + 1;

        public static byte DistinctTypeCount = (byte)DistinctType.DISTINCT_ATTRIB + 1;
   
        public enum AttributeType { BOOLEAN, BIGINT, DATE, TIME, DATETIME, DOUBLE, STRING, BLOB }

        public enum DistinctType { NONE, DISTINCT_XML, DISTINCT_ATTRIB }
 
        public enum xqlCommandName { SELECT, DELETE, CREATE , INSERT, UPDATE, CLEARDATA, FETCH }
    
        public XmlImplementation xmlImplementation { get; set; }

        protected FetchCache cFetch;
        
        public CsXQL(IDbConnection DBConnection)
        {
            xmlImplementation = new XmlImplementation();
            this.DBConnection = DBConnection;
            Port = new DBPort(DBConnection);
            cFetch = new FetchCache();
        }

        public void CheckConnection()
        {
            Port.BeginTransaction(false);
            Port.Commit();
        }

        public void BeginTransaction( bool Write )
        {
            Port.BeginTransaction(Write);
        }

        public void Commit()
        {
            Port.Commit();
        }

        public void Rollback()
        {
            Port.Rollback();
        }
        

        public XmlDocument[] ScriptExecutive( string Script )
        {
            ScriptExplanatory se = new ScriptExplanatory(Script);
 
            se.Command.InsertRecordToDb = new ScriptExplanatory.xqlCommand.dlgInsertRecordToDb(InsertRecordToDb);

            XmlDocument[] Result = new XmlDocument[0];
            bool ExTransaction = Port.IsTransactionOpen;
            if (ExTransaction == false) Port.BeginTransaction( se.Command.NeedWriteTransaction) ;
            try
            {
                Result = se.Command.Run(this);
                if (ExTransaction == false) Port.Commit();
            }
            finally
            {
                if (ExTransaction == false) Port.Rollback();

            }

            foreach (XmlDocument xml in Result)
            {
                try
                {
                    if (xml.ChildNodes.Count == 1)
                    {
                        XmlDeclaration xmlDeclaration = xml.CreateXmlDeclaration("1.0", Encoding.UTF8.BodyName, null);
                        xml.InsertBefore(xmlDeclaration, xml.DocumentElement);
                    }
                }
                catch
                {

                }
                

            }
            
            return Result;
        }

        public XmlDocument[] ScriptExecutive(object Script)
        {
            return ScriptExecutive(Script.ToString());
        }

        public XmlDocument[] ScriptExecutive(string ScriptFormat, params object[] args)
        {
            return ScriptExecutive( string.Format(ScriptFormat, args));
        }

        protected virtual string InsertRecordToDb(string TableName, Queue<IDbDataParameter> qParams)
        {
            foreach (IDbDataParameter Param in qParams)
            {
                Param.ParameterName = "@" + Param.ParameterName;
                Param.Direction = ParameterDirection.Input;
            }
            IDbDataParameter dbpID = Port.CreateDataParameter();
            dbpID.ParameterName = "@ID";
            dbpID.DbType = DbType.Int32;
            dbpID.Direction = ParameterDirection.Output;
            qParams.Enqueue(dbpID);

            string Result = "";
            Port.ExecuteStoredProcedure("PR_INSERT_" + TableName, qParams);
            Result = dbpID.Value.ToString();
            return Result;
        }

        public string ObjectToXml(object O)
        {
            XmlSerializer SER = new XmlSerializer(O.GetType());
            StringBuilder SB = new StringBuilder("");
            SER.Serialize(new StringWriter(SB), O);
            return SB.ToString();
        }

        public object XmlToObject(string Xml, Type T)
        {
            XmlSerializer SER = new XmlSerializer(T);
            return SER.Deserialize(new StringReader(Xml));
        }

        protected class XSDStructCache
        {
            private DataTable dtE;
            private DataTable dtA;

            public XSDStructCache(DBPort Port, string XSDName)
            {
                string Script = string.Format("SELECT TE.ID, TE.ELEMENT_ID, TE.NAME, TE.PATH, 0 VALID FROM ELEMENT TE INNER JOIN XSD TXSD ON ( TE.XSD_ID = TXSD.ID and TXSD.NAME = '{0}') ORDER BY TE.NAME, TE.PATH ", XSDName);
                dtE = Port.ReadDataTable(Script);
                foreach (DataRow dr in dtE.Rows)
                {
                    dr["NAME"] = dr["NAME"].ToString().Replace("_","ZSZSZS");
                    dr["PATH"] = dr["PATH"].ToString().Replace("_", "ZSZSZS");
                }

                Script = string.Format("SELECT TE.ID, TE.ELEMENT_ID, TE.NAME, TE.PATH, TE.TIPUS, 0 VALID FROM ATTRIBUTE TE INNER JOIN XSD TXSD ON ( TE.XSD_ID = TXSD.ID and TXSD.NAME = '{0}') ORDER BY TE.NAME, TE.PATH ", XSDName);
                dtA = Port.ReadDataTable(Script);
                foreach (DataRow dr in dtA.Rows)
                {
                    dr["NAME"] = dr["NAME"].ToString().Replace("_", "ZSZSZS");
                    dr["PATH"] = dr["PATH"].ToString().Replace("_", "ZSZSZS");
                } 
            }

            public DataRow[] SelectFromElements(string FilterExpression)
            {
                return dtE.Select(FilterExpression);
            }

            public DataRow[] SelectFromAttributes(string FilterExpression)
            {
                return dtA.Select(FilterExpression);
            }

            public string FindElementAndUpdate(string Name, string Path)
            {
                int Lower = 0;
                int Upper = dtE.Rows.Count - 1;
                int i;
                DataRow dr;
                string S = Name.ToUpper() + "|" + Path.ToUpper();
                S = S.Replace("_", "ZSZSZS");
                string B = "";
                while (Upper-Lower > 1)
                {
                    i = (Upper - Lower)/2 + Lower;
                    dr = dtE.Rows[i];
                    B = string.Format("{1}|{0}", dr["PATH"], dr["NAME"]);
                    if (B.CompareTo(S) <= 0)
                    {
                        if (B == S)
                        {
                            dr["VALID"] = 1;
                            return dr["ID"].ToString();
                        }
                        Lower = i;
                    }
                    else Upper = i;
                }
                dr = dtE.Rows[Lower];
                B = string.Format("{1}|{0}", dr["PATH"], dr["NAME"]);
                if (B == S)
                {
                    dr["VALID"] = 1;
                    return dr["ID"].ToString();
                }
                dr = dtE.Rows[Upper];
                B = string.Format("{1}|{0}", dr["PATH"], dr["NAME"]);
                if (B == S)
                {
                    dr["VALID"] = 1;
                    return dr["ID"].ToString();
                }
                throw new Exception("Nem található az XSD ben a következő element: " + Path + "|" + Name);
            }

            public string DebugWrite()
            {
                StringBuilder Msg = new StringBuilder();
                int Count = 0;
                Msg.Append("<ROOT>");
                foreach (DataRow dr in dtE.Rows)
                {
                    if (dr["VALID"].ToString() == "0")
                        Msg.AppendFormat("<EDR No = \"{0}\" Path = \"{1}\" Name = \"{2}\" VALID = \"{3}\"/> ", Count.ToString("000"), dr["PATH"], dr["NAME"], dr["VALID"]);
                    Count++;
                }
                Count = 0;
                foreach (DataRow dr in dtA.Rows)
                {
                    if (dr["VALID"].ToString() == "0")
                        Msg.AppendFormat("<ADR No = \"{0}\" Path = \"{1}\" Name = \"{2}\" VALID = \"{3}\"/> ", Count.ToString("000"), dr["PATH"], dr["NAME"], dr["VALID"]);
                    Count++;
                }
                Msg.Append("</ROOT>");
                return Msg.ToString();
            }


            public DataRow FindAttributeAndUpdate(string Name, string Path)
            {
                int Lower = 0;
                int Upper = dtA.Rows.Count - 1;
                int i;
                DataRow dr;
                string S = (Name.ToUpper() + "|" + Path.ToUpper()).Replace("_", "ZSZSZS");
                string B = "";
                while (Upper - Lower > 1)
                {
                    i = (Upper - Lower) / 2 + Lower;
                    dr = dtA.Rows[i];
                    B = string.Format("{1}|{0}", dr["PATH"], dr["NAME"]);
                    if (B.CompareTo(S) <= 0)
                    {
                        if (B == S)
                        {
                            dr["VALID"] = 1;
                            return dr;
                        }
                        Lower = i;
                    }
                    else Upper = i;
                }
                dr = dtA.Rows[Lower];
                B = string.Format("{1}|{0}", dr["PATH"], dr["NAME"]);
                if (B == S)
                {
                    dr["VALID"] = 1;
                    return dr;
                }
                dr = dtA.Rows[Upper];
                B = string.Format("{1}|{0}", dr["PATH"], dr["NAME"]);
                if (B == S)
                {
                    dr["VALID"] = 1;
                    return dr;
                }
                throw new Exception("Nem található az XSD ben a következő Attribute: " + Path + "|" + Name);
            }
        }

        protected class FetchXMLList : List<XMLcache>
        {
            public string Name { get; private set; }
            public ScriptExplanatory.xqlSelect Command { get; private set; }

            public XMLcache FindXml(string ID)
            {
                foreach (XMLcache xml in this)
                {
                    if (xml.ID == ID)
                    {
                        return xml;
                    }
                }
                throw new Exception("Nem található az ID a listában!");
            }

            public string[] ToLimitedDataCloumns(string ColumnName)
            {
               FetchXMLList[] FLL = ToLimitedXMLlist(0,this.Count);
               Queue<string> Result = new Queue<string>();
               foreach (FetchXMLList L in FLL)
               {
                   StringBuilder Ids = new StringBuilder();
                   for (int i=0; i< L.Count; i++)
                   {
                       if (i == 0) Ids.Append(L[i].Data[ColumnName]);
                       else Ids.Append(", " + L[i].Data[ColumnName]);
                   }
                   Result.Enqueue(Ids.ToString());
               }
               return Result.ToArray();
            }

            public string[] ToLimitedIDList() {return ToLimitedIDList(0, this.Count);}

            public string[] ToLimitedIDList(object Start) 
            {int _Start;
                if (Start.ToString() == "") _Start = 0;
                else _Start = Convert.ToInt32(Start);
                return ToLimitedIDList(_Start, this.Count - _Start);
            }

            public string[] ToLimitedIDList(object Start, object Count)
            {
                FetchXMLList[] FLL = ToLimitedXMLlist(Start, Count);
                Queue<string> Result = new Queue<string>();
                foreach (FetchXMLList L in FLL)
                {
                    StringBuilder Ids = new StringBuilder();
                    for (int i = 0; i < L.Count; i++)
                    {
                        if (i == 0) Ids.Append(L[i].ID);
                        else Ids.Append(", " + L[i].ID);
                    }
                    Result.Enqueue(Ids.ToString());
                }
                return Result.ToArray();
            }

            public FetchXMLList[] ToLimitedXMLlist() { return ToLimitedXMLlist(0, this.Count); }

            public FetchXMLList[] ToLimitedXMLlist(object Start)
            {
                int _Start;
                if (Start.ToString() == "") _Start = 0;
                else _Start = Convert.ToInt32(Start);
                return ToLimitedXMLlist( _Start, this.Count - _Start);
            }


            public FetchXMLList[] ToLimitedXMLlist(object Start, object Count)
            {
                int _Start;
                if (Start.ToString() == "") _Start = 0;
                else _Start = Convert.ToInt32(Start);

                int _Count;
                if (Count.ToString() == "") _Count = this.Count;
                else _Count = Convert.ToInt32(Count);

                if (_Start >= this.Count || _Count == 0) return new FetchXMLList[0];
                if ((_Start + _Count) > this.Count) _Count = this.Count - _Start;
                Queue<FetchXMLList> Result = new Queue<FetchXMLList>();
                FetchXMLList XmlList = null;
                int MyCount = 0;
                for (int i = _Start; i < _Start + _Count; i++)
                {
                    if (MyCount == 0 || MyCount == 1000)
                    {
                        if (XmlList != null)
                            Result.Enqueue(XmlList);
                        XmlList = new FetchXMLList(Name, Command);
                        MyCount = 0;
                    }
                    XmlList.Add(this[i]);
                    MyCount++;
                }
                Result.Enqueue(XmlList);
                return Result.ToArray();
            }

            private bool HashEqual(byte[] A, byte[] B)
            {
                if (A.Length != B.Length) return false;
                for (int i = 0; i < A.Length; i++)
                {
                    if (A[i] != B[i]) return false;
                }
                return true;
            }

            public void AddDistinct( XMLcache Value)
            {

                if (this.Count != 0)
                {
                    bool EqualFound = false;
                    for (int i = 0; !EqualFound && i < this.Count; i++)
                    {
                        if (HashEqual(Value.Hash, this[i].Hash)) EqualFound = true;
                    }
                    if (!EqualFound) Add(Value);
                }
                else Add(Value);
            }

            public FetchXMLList(string Name, ScriptExplanatory.xqlSelect Command)
            {
                this.Name = Name;
                this.Command = Command;
            }
        }

        protected class XMLcache
        {
            private XmlDocument _XML;
            private byte[] _Hash;
            public string ID { get; private set; }
            public DataRow Data { get; private set; }
            public XmlDocument XML
            {
                get
                {
                    return _XML;
                }
                set
                {
                    _XML = value;
                    if (_Hash != null) _Hash = GenerateHash();
                }
            }
            public byte[] Hash
            {
                get
                {
                    if (_Hash == null) _Hash = GenerateHash();
                    return _Hash;
                }
            }
            
            public XMLcache(DataRow Data)
            {
                this.Data = Data;
                ID = Data["ID"].ToString();
            }

            public XMLcache(DataRow Data, XmlDocument XML)
            {
                this.Data = Data;
                ID = Data["ID"].ToString();
                this.XML = XML;
            }
            private byte[] GenerateHash()
            {
                if (_XML == null) return new byte[0];
                MD5 md5 = MD5.Create();
                StringWriter SW = new StringWriter();
                _XML.Save(SW);
                return md5.ComputeHash(Encoding.Default.GetBytes(SW.ToString()));                
            }

        }

        protected class FetchCache : List<FetchXMLList>
        {
            public FetchXMLList this[string Name]
            {
                get
                {
                    foreach (FetchXMLList CacheData in this)
                    {
                        if (CacheData.Name == Name) return CacheData;
                    }
                    return null;
                }
                
                
            }
        }

        private class BuildXMLFromDB
        {
            
            private DataTable dtE;
            private FetchXMLList XML_list ;
            private DBPort Port;
            private CsXQL csxql;
            private ScriptExplanatory.ClauseWhat cWhat;

            private string AddNumberCondition(ScriptExplanatory.xmlTag Tag)
            {
                if (Tag.IsIndexed)
                {
                    return string.Format(" and ( T1.NUMBER = {0})", Tag.Index);
                }
                else return "";

            }

            private void MakeWhere(StringBuilder WE, StringBuilder WA)
            {
                
                StringBuilder SQLWhereElement = new StringBuilder("$$$");
                StringBuilder SQLWhereElementNot = new StringBuilder("$$$");
                StringBuilder SQLWhereAttributeNot = new StringBuilder("$$$");
                StringBuilder SQLWhereAttribute = new StringBuilder("$$$");

                bool Sameindex = false;
                foreach (ScriptExplanatory.What W in cWhat.WhatList)
                {
                    if (W.NotMark)
                    {
                        if (W.Tag.FullName == W.Tag.FullNameWith(true, false))
                        {
                            if (W.Tag.IsAttribute)
                            {
                                SQLWhereAttributeNot.AppendFormat(" AND NOT ((T2.NAME = '{0}') and (T2.PATH = '{1}'))", W.Tag.Name, W.Tag.Path);

                            }
                            else
                            {
                                SQLWhereElementNot.AppendFormat(" AND (T2.PATH NOT LIKE '{0}%')", W.Tag.FullName);
                                if (W.Tag.Owner != null)
                                {
                                    SQLWhereElementNot.AppendFormat(" AND NOT ((T2.NAME = '{0}') and (T2.PATH = '{1}'))", W.Tag.Name, W.Tag.Path);
                                }
                                SQLWhereAttributeNot.AppendFormat(" AND (T2.PATH NOT LIKE '{0}%')", W.Tag.FullName);


                            }

                        }
                        else
                        {

                            foreach (ScriptExplanatory.xmlTag tag in W.Tag.ToArray())
                            {
                                if (tag.IsIndexed)
                                {
                                    SQLWhereElementNot.AppendFormat(" AND NOT ((T2.NAME = '{0}') and (T2.PATH = '{1}') {2})",
                                         tag.Name, tag.Path, AddNumberCondition(tag));
                                    
                                }
                            }
                        }
                    }
                    else
                    {
                        if (!cWhat.AllMark)
                        {
                            ScriptExplanatory.xmlTag tag = W.Tag;
                            



                            if (W.Tag.IsAttribute)
                            {
                                SQLWhereAttribute.AppendFormat(" OR ((T2.NAME = '{0}') and (T2.PATH = '{1}') {2})",
                                         tag.Name, tag.Path, AddNumberCondition(tag));
                                tag = tag.Owner;
                            }
                            else 
                            {
                                SQLWhereElement.AppendFormat(" OR (T2.PATH LIKE '{0}%')", tag.FullName);
                                SQLWhereAttribute.AppendFormat(" OR (T2.PATH LIKE '{0}%')", tag.FullName);
                                

                            }

                            while( tag != null )
                            {
                                if (tag.Owner != null)
                                {
                                    SQLWhereElement.AppendFormat(" OR ((T2.NAME = '{0}') and (T2.PATH = '{1}') {2})",
                                        tag.Name, tag.Path, AddNumberCondition(tag));
                                }
                                else if (!Sameindex)
                                {
                                    SQLWhereElement.AppendFormat(" OR ((T2.NAME = '{0}') and (T2.PATH = '') )",tag.Name);
                                    Sameindex = true;
                                }
                                tag = tag.Owner;
                            }

                        }
                    }
                }


                if (SQLWhereElement.ToString() == "$$$") SQLWhereElement.Replace("$$$", "1=1");
                else SQLWhereElement.Replace("$$$", "1=0");
                SQLWhereElementNot.Replace("$$$", "1=1");

                if (SQLWhereAttribute.ToString() == "$$$") SQLWhereAttribute.Replace("$$$", "1=1");
                else SQLWhereAttribute.Replace("$$$", "1=0");

                SQLWhereAttributeNot.Replace("$$$", "1=1");

                WE.AppendFormat(" ( ({0}) AND ({1}) )", SQLWhereElement, SQLWhereElementNot);
                WA.AppendFormat(" ( ({0}) AND ({1}) )", SQLWhereAttribute, SQLWhereAttributeNot);
            }

            private DataTable[] dtData = new DataTable[AttributeTypeCount];

            public BuildXMLFromDB(CsXQL csxql, FetchXMLList XML_list)
            {
                this.csxql = csxql;
                this.Port = csxql.Port;
                this.XML_list = XML_list;
                cWhat = (ScriptExplanatory.ClauseWhat)XML_list.Command[typeof(ScriptExplanatory.ClauseWhat)];
                foreach (ScriptExplanatory.What W in cWhat.WhatList)
                {
                    if (W.Expression != "")
                        throw new Exception("Nem megfelelő WHAT záradék! " + cWhat.Value);

                }
            }

            private void AppendElementToDoc( XmlDocument XML, XmlNode Node, DataRow dr )
            {
                XmlElement XEle = XML.CreateElement(dr["NAME"].ToString());
                Node.AppendChild(XEle);

                XmlAttribute XAtt;
                DataRow[][] DataRowAttrList = new DataRow[dtData.Length][];
                for (int i=0; i< dtData.Length; i++)
                {
                    DataRowAttrList[i] = dtData[i].Select("XML_ELEMENT_ID = " + dr["ID"].ToString());
                }
                DataRow SortSelPtr;
                int MinIndex = -1;
                int iTmp;
                int tmp,j;
                do
                {
                    SortSelPtr = null;
                    iTmp = int.MaxValue;
                    for (int i = 0; i < DataRowAttrList.Length; i++)
                    {
                        for (j = 0; j < DataRowAttrList[i].Length; j++)
                        {
                            tmp = Convert.ToInt32(DataRowAttrList[i][j]["NUMBER"]);
                            if (tmp < iTmp && tmp > MinIndex)
                            {
                                iTmp = Convert.ToInt32(DataRowAttrList[i][j]["NUMBER"]);
                                SortSelPtr = DataRowAttrList[i][j];
                            }
                        }
                    }
                    if (SortSelPtr != null)
                    {
                        MinIndex = Convert.ToInt32(SortSelPtr["NUMBER"]);
                        XAtt = XML.CreateAttribute(SortSelPtr["NAME"].ToString());
                        XAtt.Value = XMLSQLConvert.ToXMLData(
                            (EldaTo.DataBase.CsXQL.AttributeType)SortSelPtr["TIPUS"],
                            SortSelPtr["DATA"]);

                        XEle.Attributes.Append(XAtt);
                    }
                }
                while (SortSelPtr != null);

                DataRow[] drArr = dtE.Select("XML_ELEMENT_ID = " + dr["ID"].ToString());
                string LocalName = "";
                int NCount = 0;
                foreach (DataRow drE in drArr)
                {
                    if (drE["NAME"].ToString() == LocalName) NCount++;
                    else
                    {
                        NCount = 0;
                        LocalName = drE["NAME"].ToString();
                    }
                    for (int i = Convert.ToInt32(drE["XML_N"]); i > NCount; NCount++)
                    {
                        XmlElement XAdd = XML.CreateElement(LocalName);
                        XEle.AppendChild(XAdd);
                    }
                    AppendElementToDoc(XML, XEle, drE);
                }
            }

            private void BuildFromAttribList()
            {
                XmlDocument XML = csxql.xmlImplementation.CreateDocument();
                XmlNode Node;
                XmlElement XEle;
                XmlAttribute [] XAtt = new XmlAttribute[cWhat.WhatList.Length];
                int WID = 0;
                ScriptExplanatory.xmlTag Tag;
                foreach( ScriptExplanatory.What W in cWhat.WhatList)
                {
                    Node = XML;
                    Tag = W.Tag;
                    Tag = Tag.Root;
                    for(; Tag != null; Tag = Tag.Child )
                    {
                        if (Tag.IsAttribute)
                        {
                            XAtt[WID] = XML.CreateAttribute(Tag.Name);
                            Node.Attributes.Append(XAtt[WID]);
                            XAtt[WID].Value = "haliho";
                            
                        }
                        else
                        {
                            XEle = null;
                            foreach (XmlNode NN in Node.ChildNodes)
                            {
                                if (NN.Name == Tag.Name && NN.NodeType == XmlNodeType.Element) XEle = (XmlElement)NN;
                            }
                            if (XEle == null)
                            {
                                XEle = XML.CreateElement(Tag.Name);
                                Node.AppendChild(XEle);
                            }
                            Node = XEle;
                        }
                    }
                    WID++;
                }
                foreach( XMLcache xml in XML_list)
                {
                   if (xml.XML == null)
                    {
                        for (int i = 0; i < xml.Data.ItemArray.Length - 1; i++ )
                        {
                            XAtt[i].Value = xml.Data["D" + i.ToString("00")].ToString();
                        }
                        xml.XML = (XmlDocument)XML.Clone();
                    }
                    
                   
                }
                
                
            }

            private string CollectNullXmlID()
            {
                StringBuilder Ids = new StringBuilder();
                bool First = true;
                foreach (XMLcache xml in XML_list)
                {
                    if (xml.XML == null)
                    {
                        if (First)
                        {
                            Ids.Append(xml.ID);
                            First = false;
                        }
                        else
                        {
                            Ids.Append(", " + xml.ID);
                        }
                    }
                }
                return Ids.ToString();
            }

            public void GenerateXML()
            {
                if (cWhat.DistinctMark == DistinctType.DISTINCT_ATTRIB)
                {
                    BuildFromAttribList();
                    return;
                }
                
                StringBuilder SQLWhereElement = new StringBuilder();
                StringBuilder SQLWhereAttribute = new StringBuilder();

                MakeWhere(SQLWhereElement, SQLWhereAttribute);
                string Ids = CollectNullXmlID();

                if (Ids.Length == 0) return;
                

                
                string Script =
                    string.Format(
                    "SELECT T1.ID, T1.XML_ID, T2.NAME, T2.PATH, T1.XML_ELEMENT_ID, T1.NUMBER XML_N, T2.NUMBER XSD_N "
                    + "FROM XML_ELEMENT T1 "
                    + "INNER JOIN ELEMENT T2 ON (T1.ELEMENT_ID = T2.ID) "
                    + "WHERE (T1.XML_ID IN ({0})) "
                    + "AND (T1.VALID = 1) "
                    + "AND (({1}) OR (T1.XML_ELEMENT_ID is null)) "
                    + "ORDER BY T2.NUMBER, T1.NUMBER"
                    ,Ids
                    ,SQLWhereElement
                    );
                dtE = Port.ReadDataTable(Script);

                for (int i = 0; i < dtData.Length; i++)
                {

                    if (i == 0 || 1 == i)
                    {
                        Script =
                            string.Format(
                            "SELECT T1.ID, T2.NAME, T2.TIPUS, T1.DATA_ID DATA, T1.XML_ELEMENT_ID, T2.NUMBER "
                            + "FROM XML_ATTRIBUTE T1 " +
                                " INNER JOIN ATTRIBUTE T2 ON (T1.ATTRIBUTE_ID = T2.ID AND (T2.TIPUS = {2}) ) "
                            + " WHERE (T1.XML_ID IN ({0})) AND (T1.VALID = 1) AND {1} ORDER BY T2.NUMBER"
                            ,Ids, SQLWhereAttribute, i);
                    }
                    else
                    {
                        Script =
                            string.Format(
                            "SELECT T1.ID, T2.NAME, T2.TIPUS, T3.DATA, T1.XML_ELEMENT_ID, T2.NUMBER "
                            + "FROM XML_ATTRIBUTE T1 " +
                                " INNER JOIN ATTRIBUTE T2 ON (T1.ATTRIBUTE_ID = T2.ID) " +
                                " INNER JOIN ATT_{2} T3 ON (T1.DATA_ID = T3.ID AND T2.TIPUS = {3}) "
                            + " WHERE (T1.XML_ID IN ({0})) AND (T1.VALID = 1) AND {1} ORDER BY T2.NUMBER"
                            , Ids, SQLWhereAttribute, (AttributeType)i, i);
                    }
                    dtData[i] = Port.ReadDataTable(Script);
                }



                DataRow[] drArr = dtE.Select("PATH = ''");
                foreach (DataRow dr in drArr)
                {
                            XmlDocument XML = csxql.xmlImplementation.CreateDocument();
                               AppendElementToDoc(XML, XML,dr);
                                XMLcache XML_dr = XML_list.FindXml(dr["XML_ID"].ToString());
                                XML_dr.XML = XML;
      

                }


            }
        }




        protected class ScriptExplanatory
        {
            public static string ConvertToSimple(string Script)
            {
                string Upper = Script.ToUpper();
                bool Quote = false;
                int Bracket = 0;
                StringBuilder SB = new StringBuilder();

                for (int i = 0; i < Upper.Length; i++)
                {
                    if (Upper[i] == '\'') Quote = !Quote;
                    if (Quote) SB.Append('?');
                    else SB.Append(Upper[i]); 
                }
                Upper = SB.ToString();

                SB = new StringBuilder();

                for (int i = 0; i < Upper.Length; i++)
                {
                    if (Upper[i] == '(') Bracket++;
                    if (Upper[i] == ')') Bracket--;
                    if (Bracket != 0) SB.Append('*'); 
                    else SB.Append(Upper[i]); 
                }
                Upper = SB.ToString() + " ";
                return Upper.Replace("\n", " ").Replace("\r", " ").Replace("\t", " ");
            }

            public ScriptExplanatory(string XMLSQL)
            {
                string Xql = XMLSQL.Trim();
                string Command = "";
                if (Xql.IndexOf(' ') > 0)
                    Command = Xql.Substring(0, Xql.IndexOf(' ')).ToUpper();
                else 
                    Command = Xql.ToUpper();

                
                if ( Command == xqlCommandName.SELECT.ToString() )
                {
                    this.Command = new xqlSelect(Xql);
                }
                else if (Command == xqlCommandName.DELETE.ToString())
                {
                    this.Command = new xqlDelete(Xql);
                }
                else if (Command == xqlCommandName.CREATE.ToString())
                {
                    this.Command = new xqlCreate(Xql);
                }
                else if (Command == xqlCommandName.INSERT.ToString())
                {
                    this.Command = new xqlInsert(Xql);
                }
                else if (Command == xqlCommandName.UPDATE.ToString())
                {
                    this.Command = new xqlUpdate(Xql);
                }
                else if (Command == xqlCommandName.CLEARDATA.ToString())
                {
                    this.Command = new xqlClearData(Xql);
                }
                else if (Command == xqlCommandName.FETCH.ToString())
                {
                    this.Command = new xqlFetch(Xql);
                }
                else throw new Exception( "Ismeretlen utasítás: '" + Command + "'");

            }



            public xqlCommand Command { get; private set; }

            public class xmlTag
            {
                public xmlTag Owner { get; private set; }
                public xmlTag Child { get; private set; }

                public xmlTag Root { get { if (Owner == null) return this; else return Owner.Root; } }
                public void AddChild( xmlTag Child )
                {
                    this.Child = Child;
                    if (Child != null) Child.Owner = this;
                }

                public bool XorMark { get; private set; }
                public int Index { get; private set; }
                public bool IsIndexed { get; private set; }
                public string Name { get; private set; }
                
                public string NameWith(bool Index, bool XorMark)
                {
                    string S = "";
                    if (XorMark && this.XorMark) S = "^";
                    
                    S += Name;
                    if (Index && IsIndexed) S += "[" + this.Index + "]";
                    return S;
                }

                public string FullNameWith(bool Index, bool XorMark)
                {
                    if (this.Owner == null) return NameWith(Index, XorMark);
                    if (IsAttribute) return Owner.FullNameWith(Index, XorMark) + ':' + NameWith(Index, XorMark);
                    else return Owner.FullNameWith(Index, XorMark) + '|' + NameWith(Index, XorMark);
                }

                public string FullName
                {
                    get
                    {
                        if (this.Owner == null) return Name;
                        if (IsAttribute) return Owner.FullName + ':' + Name;
                        else return Owner.FullName + '|' + Name;
                    }
                }

                public string Path
                {
                    get
                    {
                        if (this.Owner == null) return "";
                        else return Owner.FullName;
                    }
                }

                public bool IsRoot
                {
                    get
                    {
                        return Owner == null;
                    }
                }

                public int Deep
                {
                    get
                    {
                        if (Owner == null) return 0;
                        else return Owner.Deep + 1;
                    }
                }

                public bool IsAttribute { get; private set; }

                private string _Script;

                public string Script
                {
                    get
                    {
                        return _Script;
                    }
                    set
                    {
                        ExpandScript(value);
                    }
                }
                public xmlTag(string Script)
                {
                    this.Script = Script;
                }

                public xmlTag this[int DeepIndex]
                {
                    get
                    {
                        if (DeepIndex > this.Deep) throw new Exception("Túl nagy mélység index lett megadva: " + this.Script + ", Index: " + DeepIndex);

                        xmlTag FIT = this;
                        for (int i = 0; i < DeepIndex; i++)
                            FIT = FIT.Owner;
                        return FIT;
                    }
                }

                public xmlTag[] ToArray()
                {
                    Queue<xmlTag> QTag = new Queue<xmlTag>();
                    for (xmlTag Tag = this; Tag != null; Tag = Tag.Owner)
                    {
                        QTag.Enqueue(Tag);
                    }
                    return QTag.ToArray();
                }

                
                
                private void ExpandScript(string Script)
                {
                    _Script = Script;
                    Owner = null;
                    Child = null;
                   
                    XorMark = false;
                    Index = 0;
                    Name = "";
                    IsIndexed = false;
                    IsAttribute = false;
               

                    int LastPos = Script.LastIndexOfAny("/|:".ToCharArray());
                    if (LastPos > 0)
                    {
                        Owner = new xmlTag(Script.Substring(0,LastPos));
                        Owner.AddChild(this);
                        if (Script[LastPos] == ':') IsAttribute = true;
                        Script = Script.Substring(LastPos+1);
                    }

                    if (Script.StartsWith("^"))
                    {
                        XorMark = true;
                        Script = Script.Substring(1);
                    }

                    int IndexPos = Script.IndexOf('[');
                    if (IndexPos > 0)
                    {
                        int Pos2 = Script.IndexOf(']', IndexPos + 1);
                        if (Pos2 < 0) throw new Exception("Hibás xml path szerkezet: " + Script);
                        IsIndexed = true;
                        Index = Convert.ToInt32(Script.Substring(IndexPos + 1, Pos2 - IndexPos - 1));
                        Script = Script.Substring(0, IndexPos);
                    }
                    
                    Name = Script.ToUpper();
                }
            }

            public class What
            {
                public xmlTag Tag { get; private set; }
                public string Expression { get; private set; }
                public bool NotMark { get; private set; } 
                public What(string Path, string Expression)
                {
                    if (Path.StartsWith("!"))
                    {
                        NotMark = true;
                        Tag = new xmlTag(Path.Substring(1));
                    }
                    else
                    {
                        NotMark = false;
                        Tag = new xmlTag(Path);
                    }

                    
                    Expression = Expression.Trim();
                    if (Expression.Length > 0)
                    {
                        if (Expression[0] != '=') throw new Exception("Hibás WHAT záradék!");
                        ScriptExplanatory.Clause.ClauseValue cv = new ScriptExplanatory.Clause.ClauseValue(Expression.Substring(1).Trim());
                        Expression = cv.WithoutBracket.LoadFromFile.WithoutApostrof.ToString();
                    }
                    this.Expression = Expression;
                }
            }


            public class Clause
            {
                public xqlCommand xqlOwner { get; private set; }
                public string Name { get; private set; }

                public bool Required { get; private set; }

                public bool IsFound { get; set; }

                public bool IsValueRequired { get; private set; }

                private string _Value;
                protected virtual void SetValue(string NewValue)
                {

                    if (NewValue != null) _Value = NewValue.Trim();
                    else _Value = "";
                }

                public string Value
                {
                    get
                    {
                        return _Value;
                    }
                    set
                    {
                        SetValue(value);
                    }
                }

                public Clause(string Name, bool Required, bool IsValueRequired, xqlCommand xqlOwner)
                {
                    this.Name = Name;
                    this.Required = Required;
                    this.IsValueRequired = IsValueRequired;
                    this.xqlOwner = xqlOwner;
                    this.Value = "";
                    IsFound = false;
                }

              
                public class ClauseValue
                {
                    private string Value;
                    public ClauseValue(string Value)
                    {
                        this.Value = Value;
                    }

                    public override string ToString()
                    {
                        return this.Value;
                    }

                    public ClauseValue WithoutBracket
                    {
                        get
                        {
                            if (Value == null) return this;
                            string tmp = Value.Trim();
                            if (tmp.StartsWith("(") && tmp.EndsWith(")") && tmp.Length > 1)
                            {
                                tmp = tmp.Substring(1, tmp.Length - 2);
                                return new ClauseValue(tmp);
                            }
                            else return this;

                        }
                    }

                    public ClauseValue WithoutApostrof
                    {
                        get
                        {
                            if (Value == null) return this;
                            string tmp = Value.Trim();
                            if (tmp.StartsWith("'") && tmp.EndsWith("'") && tmp.Length > 1)
                            {
                                tmp = tmp.Substring(1, tmp.Length - 2);
                                return new ClauseValue(tmp);
                            }
                            else return this;

                        }
                    }


                    public string FindFunctionParam(string Name, out string ValueWithoutFunction)
                    {
                        ValueWithoutFunction = "";
                        if (Value == null) return null;
                        ValueWithoutFunction = Value;
                        string Source = Value.Trim();
                        Name = Name.ToUpper() + "(";
                       if (! Source.ToUpper().StartsWith(Name))  return null;

                        int Pos = Name.Length;
                        int Bracket = 1;
                        while (Bracket != 0)
                        {
                            Pos++;
                            if (Pos >= Source.Length) return null;
                            if (Source[Pos] == '(') Bracket++;
                            if (Source[Pos] == ')') Bracket--;
                        }
                        if (Pos < Source.Length-1) ValueWithoutFunction = Source.Substring(Pos+1);
                        else ValueWithoutFunction = "";
                        return  Source.Substring(Name.Length, Pos - Name.Length);
                    }

                    public ClauseValue LoadFromFile
                    {
                        get
                        {
                            if (Value == null) return this;
                            
                            string ValueWOF;
                            string FN = FindFunctionParam("FILE", out  ValueWOF);
                            if (FN == null) return this;

                            FileInfo fi = new FileInfo(FN);
                            string FileString;
                            if (fi.Exists)
                            {
                                FileStream fs = new FileStream(FN, FileMode.Open, FileAccess.Read);
                                StreamReader SR = new StreamReader(fs);
                                FileString = SR.ReadToEnd();
                                fs.Close();
                            }
                            else throw new Exception( "Nem található a következő file: " + FN );
                            return new ClauseValue(FileString + ValueWOF);
                        }
                    }
                }
            }

            public class ClauseXsd : Clause
            {
                public ClauseXsd(string Name, bool Required, xqlCommand xqlOwner ) 
                    : base(Name, Required, true, xqlOwner)
                {
                   

                }

                protected override void SetValue(string NewValue)
                {
                    base.SetValue(new Clause.ClauseValue(NewValue).WithoutApostrof.ToString());
                }

                public string ConditionValue()
                {
                    if (Value.ToUpper().Trim().StartsWith("LIKE")) return Value;
                    else return "= '" + Value + "'"; 
                }

                public string GetXsdIDlist(DBPort Port)
                {
                    DataTable XsdIds = null;
                    try
                    {
                         XsdIds = Port.ReadDataTable("SELECT TX.ID FROM XSD TX where TX.\"NAME\" " + this.ConditionValue());
                    }
                    catch
                    {
                        throw new Exception("Nem található meg az adatbázisban a következő struktúra: " + Value);
                    }

                    StringBuilder SB = new StringBuilder();
                    int Count = 0;
                    foreach (DataRow dr in XsdIds.Rows)
                    {
                        if (Count++ == 0) SB.Append(dr["ID"]);
                        else SB.Append(", " + dr["ID"]);
                    }
                    return SB.ToString();
                }
            }

            public class ClauseXml : Clause
            {
                public ClauseXml(string Name, bool Required, xqlCommand xqlOwner)
                    : base(Name, Required, true, xqlOwner) { }
                protected override void SetValue(string NewValue)
                {
                    base.SetValue(new Clause.ClauseValue(NewValue).WithoutBracket.LoadFromFile.ToString());
                }
            }

            public class ClauseWhere : Clause
            {
                protected override void SetValue(string NewValue)
                {
                    base.SetValue(new Clause.ClauseValue(NewValue).WithoutBracket.ToString());
                }

                public ClauseWhere(string Name, bool Required, xqlCommand xqlOwner)
                    : base(Name, Required, true, xqlOwner) { }

                private int TwoPathConnect(Where WA, Where WB, StringBuilder SQLJOIN, StringBuilder SQLWHERE, int TableCount)
                {
                    int StepA = 0;
                    int StepB = 0;
                    int Equal = 1;
                    int i;
                    bool Connected = false;

                    xmlTag FA = WA.Tag.Root.Child;
                    xmlTag FB = WB.Tag.Root.Child;
                    while (FA != null && FB != null && Equal == 1)
                    {
                        if (FA.FullNameWith(true, false) == FB.FullNameWith(true, false))
                        {
                            FA = FA.Child;
                            FB = FB.Child;
                            Connected = true;
                        }
                        else Equal = 0;
                    }
                    if (!Connected) return TableCount;
                    StepA = WA.Tag.Deep - FA.Deep;
                    StepB = WB.Tag.Deep - FB.Deep;
                    int WS = WA.TableNumber[0];
                    int WE = 0;
                    for (i = 0; i < StepA; i++)
                    {
                        if (WA.TableNumber[i + 1] == 0)
                        {
                            SQLJOIN.AppendFormat("\n\r INNER JOIN XML_ELEMENT T{0} ON ( T{1}.XML_ELEMENT_ID = T{0}.ID)", ++TableCount, WS);
                            WA.TableNumber[i + 1] = TableCount;
                            WS = TableCount;
                        }
                        else WS = WA.TableNumber[i + 1];
                    }

                    WE = WB.TableNumber[0];
                    for (i = 0; i < StepB; i++)
                    {
                        if (WB.TableNumber[i + 1] == 0)
                        {
                            SQLJOIN.AppendFormat("\n\r INNER JOIN XML_ELEMENT T{0} ON ( T{1}.XML_ELEMENT_ID = T{0}.ID)", ++TableCount, WE);
                            WB.TableNumber[i + 1] = TableCount;
                            WE = TableCount;
                        }
                        else WE = WB.TableNumber[i + 1];
                    }

                    SQLWHERE.AppendFormat("\n\r ( ( T{0}.XML_ELEMENT_ID = T{1}.XML_ELEMENT_ID ) OR (T{0}.XML_ELEMENT_ID = 0) OR (T{1}.XML_ELEMENT_ID = 0) ) and"
                        , WS
                        , WE);
                    return TableCount;

                }

                private int IndexCondition(Where W, StringBuilder SQLJOIN, StringBuilder SQLWHERE, int TableCount)
                {

                    foreach (xmlTag tag in W.Tag.ToArray())
                    {
                        if (tag.IsIndexed)
                        {
                            int Step = W.Tag.Deep - tag.Deep;
                            int WS = W.TableNumber[0];
                            for (int i = 0; i < Step; i++)
                            {
                                if (W.TableNumber[i + 1] == 0)
                                {
                                    SQLJOIN.AppendFormat("\n\r INNER JOIN XML_ELEMENT T{0} ON ( T{1}.XML_ELEMENT_ID = T{0}.ID)", ++TableCount, WS);
                                    W.TableNumber[i + 1] = TableCount;
                                    WS = TableCount;
                                }
                                else WS = W.TableNumber[i + 1];
                            }


                            SQLWHERE.AppendFormat("\n\r ( T{0}.NUMBER = {1} ) and", WS, tag.Index);
                        }
                    }

                    return TableCount;
                }

                private string MakeSelect(DBPort Port)
                {
                    ClauseXsd XSD = (ClauseXsd)this.xqlOwner[typeof(ClauseXsd)];
                    ClauseWhere WHERE = (ClauseWhere)this.xqlOwner[typeof(ClauseWhere)];
                    ClauseWhat WHAT = (ClauseWhat)this.xqlOwner[typeof(ClauseWhat)];
                    Queue<Where> qWhere = new Queue<Where>();
                    string XSDValue = XSD.Value;
                    string Condition = WHERE.Value;
                    if (Condition == null) Condition = "";
                    if (XSDValue == null) XSDValue = "";
                    StringBuilder SQLFROM = new StringBuilder();
                    StringBuilder SQLSELECT = new StringBuilder();
                    if (WHAT.DistinctMark == DistinctType.DISTINCT_ATTRIB) SQLSELECT.Append("SELECT DISTINCT 0 ID");
                    else SQLSELECT.Append("SELECT DISTINCT TX.ID");
                    SQLFROM.Append(" FROM XML TX");
                    string XsdId = Port.ReadOneData("SELECT TX.ID FROM XSD TX WHERE TX.NAME = '" + XSDValue + "'");
                    if (XsdId == "") throw new Exception("Nem található meg az adatbázisban a következő struktúra: " + XSDValue);
                    StringBuilder SQLWHERE = new StringBuilder();
                    SQLWHERE.AppendFormat("\n\r WHERE\n\r ( TX.XSD_ID = {0} ) and ", XsdId);

                    int i = 0;
                    int Pos = 0;
                    string St;

                    bool ErrorBreak = false;

                    while (Condition.IndexOf('<', i) >= 0 && !ErrorBreak)
                    {
                        i = Condition.IndexOf('<', i) + 1;
                        Pos = Condition.IndexOf('>', i);
                        if (Pos > 0)
                        {
                            St = Condition.Substring(i, Pos - i);
                            if (St.IndexOf(' ') < 0 && St.Length > 0)
                            {
                                qWhere.Enqueue(new Where(St));
                                Condition = Condition.Replace('<' + St + '>', "###" + qWhere.Count.ToString("00"));
                            }
                        }
                        else ErrorBreak = true;
                    }

                    Pos = 0;
                    if (WHAT.DistinctMark == DistinctType.DISTINCT_ATTRIB)
                    {
                        Where Wptr;
                        foreach (ScriptExplanatory.What What in WHAT.WhatList)
                        {
                            Wptr = null;
                            foreach (Where Probe in qWhere.ToArray())
                            {
                                if (What.Tag.FullNameWith(true, true) == Probe.Tag.FullNameWith(true, true))
                                    Wptr = Probe;
                            }
                            if (Wptr == null)
                            {
                                Wptr = new Where(What.Tag.FullNameWith(true, true));
                                qWhere.Enqueue(Wptr);
                            }
                            Wptr.ToClauseWhat = Pos++;
                        }
                    }






                    Pos = 0;
                    int WIndex = 0;
                    foreach (Where W in qWhere.ToArray())
                    {
                        WIndex++;
                        if (!W.Tag.IsAttribute) throw new Exception("Invalid XML Path: " + W.Tag.Script);

                        string SQL =
                            string.Format("SELECT T1.ID, T1.TIPUS FROM ATTRIBUTE T1 "
                                             + " WHERE (T1.PATH = '{0}') AND (T1.NAME = '{1}' ) AND (T1.XSD_ID = {2})"
                                             , W.Tag.Path, W.Tag.Name, XsdId);
                        DataTable dt = Port.ReadDataTable(SQL);
                        if (dt.Rows.Count == 0) throw new Exception("Ismeretlen Attributum: " + W.Tag.FullName);
                        AttributeType DataType = (AttributeType)Convert.ToByte(dt.Rows[0]["TIPUS"]);
                        if (DataType == AttributeType.BIGINT || DataType == AttributeType.BOOLEAN)
                        {
                            SQLFROM.AppendFormat("\n\r\n\r INNER JOIN XML_ATTRIBUTE T{0} ON ( ( (T{0}.XML_ID = TX.ID) AND (T{0}.ATTRIBUTE_ID = {1}) ) " + (W.ToClauseWhat < 0 ? "OR (T{0}.ID = -1) )" : ")"), WIndex, dt.Rows[0]["ID"]);
                            W.DataColumn = string.Format("T{0}.DATA_ID", WIndex);
                        }
                        else
                        {
                            SQLFROM.AppendFormat("\n\r\n\r INNER JOIN XML_ATTRIBUTE T{0} ON ( ( (T{0}.XML_ID = TX.ID) AND (T{0}.ATTRIBUTE_ID = {1}) ) " + (W.ToClauseWhat < 0 ? "OR (T{0}.ID = 0) )" : ")"), WIndex, dt.Rows[0]["ID"]);
                            SQLFROM.AppendFormat("\n\r INNER JOIN ATT_{2} T{0} ON ( T{1}.DATA_ID = T{0}.ID )"
                                , WIndex + 1, WIndex, DataType);
                            W.DataColumn = string.Format("T{0}.DATA", WIndex + 1);
                        }

                        if (WHAT.DistinctMark == DistinctType.DISTINCT_ATTRIB && W.ToClauseWhat > -1)
                        {
                            SQLSELECT.AppendFormat(", {0} D{1:00}", W.DataColumn, W.ToClauseWhat);
                        }


                        Condition = Condition.Replace("###" + (++Pos).ToString("00"), W.DataColumn);
                        W.TableNumber[0] = WIndex;
                        WIndex += 2;
                    }

                    SQLFROM.Append("\n\r");

                    Where[] WArray = qWhere.ToArray();
                    Pos = 0;
                    for (; Pos < WArray.Length - 1; Pos++)
                    {
                        for (int i1 = Pos; i1 < WArray.Length; i1++)
                        {
                            if ((WArray[Pos].Tag.Path + "|").CompareTo(WArray[i1].Tag.Path + "|") > 0)
                            {
                                Where Dummy = WArray[Pos];
                                WArray[Pos] = WArray[i1];
                                WArray[i1] = Dummy;
                            }
                        }
                    }
                    Pos = 0;
                    for (; Pos < WArray.Length - 1; Pos++)
                    {
                        WIndex = TwoPathConnect(WArray[Pos], WArray[Pos + 1], SQLFROM, SQLWHERE, WIndex);
                    }

                    foreach (Where W in qWhere.ToArray())
                    {
                        WIndex = IndexCondition(W, SQLFROM, SQLWHERE, WIndex);
                    }

                    if (Condition.Trim() == "") Condition = "1=1";
                    SQLWHERE.AppendFormat("\n\r ( {0} )", Condition);
                    return SQLSELECT.ToString() + SQLFROM.ToString() + SQLWHERE.ToString();
                }

                public string GeneratedSQL(DBPort Port)
                {
                    return MakeSelect(Port);
                }

                private class Where
                {
                    public xmlTag Tag { get; private set; }
                    public int ToClauseWhat = -1;
                    public string DataColumn = "";

                    public int[] TableNumber;

                    public Where(string Script)
                    {
                        Tag = new xmlTag(Script);
                        TableNumber = new int[Tag.Deep+1];
                        for (int i=0; i< TableNumber.Length; i++) TableNumber[i] = 0;
                    }
                }
            }

            public class ClauseWhat : Clause
            {

                protected override void SetValue(string NewValue)
                {
                    
                    base.SetValue(NewValue);
                    if (Value != null) ExtractWhat();
                    else _WhatList.Clear();
                }

               

                public ClauseWhat(string Name, bool Required, bool IsValueRequired, xqlCommand xqlOwner)
                    : base(Name, Required, IsValueRequired, xqlOwner)
                {
                    AllMark = false;
                    XSDMark = false;
                    AllInOne = false;
                    DistinctMark = DistinctType.NONE;
                }

                public What[] WhatList { get { return this._WhatList.ToArray(); } }
                private Queue<What> _WhatList = new Queue<What>();

                public bool AllMark { get; private set; }

                public bool XSDMark { get; private set; }

                public bool AllInOne { get; private set; }

                public DistinctType DistinctMark { get; private set; }


                private Queue<What> ExtractWhat()
                {
                    _WhatList.Clear();
                    AllMark = false;
                    XSDMark = false;
                    AllInOne = false;
                    DistinctMark = DistinctType.NONE;

                    string Source = Value;
                    string Simple = ScriptExplanatory.ConvertToSimple(Source);
                    if (Source == "") return _WhatList;

                    int cpos;
                    int Pos = 0;
                    if (Simple.StartsWith("INONE "))
                    {
                        AllInOne = true;
                        Source = Source.Substring("INONE ".Length).Trim();
                        Simple = ScriptExplanatory.ConvertToSimple(Source);
                    }

                    for( int i=1; i< CsXQL.DistinctTypeCount; i++ )
                    {
                        string D = ((DistinctType)i).ToString() + " ";
                        if (Simple.StartsWith(D))
                        {
                            if (DistinctMark != DistinctType.NONE)
                                throw new Exception("Csak egy féle DISTINCT záradékot lehet megadni!");
                            DistinctMark = (DistinctType)i;
                            Pos = D.Length;
                            if (Pos >= Source.Length)
                                throw new Exception("What záradék megadása kötelező!");
                        }
                    }

                    do
                    {
                        cpos = Simple.IndexOf(',', Pos);
                        string ExPath, Path;
                        if (cpos > 0)
                        {
                            ExPath = Source.Substring(Pos, cpos - Pos).Trim();
                            Path = Simple.Substring(Pos, cpos - Pos).Trim();
                            Pos = cpos + 1;
                        }
                        else
                        {
                            ExPath = Source.Substring(Pos).Trim();
                            Path = Simple.Substring(Pos).Trim();

                        }


                        int Pos2 = Path.IndexOf('>');
                        if (Pos2 < 0)
                        {
                            if (Path == "*") AllMark = true;
                            else if (Path == "XSD") XSDMark = true;
                            else throw new Exception("Nem megfelelő WHAT záradék: " + ExPath);
                        }
                        else
                        {
                            string SubPath = Path.Substring(0, Pos2);
                            if (SubPath[0] != '<' || SubPath.IndexOf(' ') >= 0) throw new Exception("Nem megfelelő WHAT záradék: " + ExPath);
                            What What = new What(ExPath.Substring(1, Pos2 - 1), ExPath.Substring(Pos2 + 1).Trim());
                            if (DistinctMark == DistinctType.DISTINCT_ATTRIB) 
                            {
                                if (!What.Tag.IsAttribute || What.NotMark)
                                {
                                    throw new Exception("A " + DistinctMark.ToString() + " jelölő használatakor csak attributumot lehet megadni!");
                                }
                            }
                            _WhatList.Enqueue(What);
                        }
                    }
                    while (cpos > 0);
                    if (DistinctMark == DistinctType.DISTINCT_ATTRIB)
                    {
                        if (this.AllMark || this.XSDMark)
                        {
                            throw new Exception("A " + DistinctMark.ToString() + " használatakor csak attributumokat lehet megadni!");    
                        }
                    }

                    if (XSDMark && _WhatList.Count > 0) throw new Exception("XSD jelölő használatakor nem lehet egyéb kifejezést használni!");
                    return _WhatList;
                }
            }

            public abstract class xqlCommand
            {
                protected Queue<Clause> _qClause;
                protected CsXQL DB;

                public string Script { get; private set; }

                public abstract string Name { get; }

                public override string ToString()
                {
                    return GetType().Name;
                }

                public abstract bool NeedWriteTransaction { get; }

                protected abstract void CreateClauses();


                public delegate string dlgInsertRecordToDb(string TableName, Queue<IDbDataParameter> qParams);

                public dlgInsertRecordToDb InsertRecordToDb { get; set; }


                private void FindClauses(int Start, string _UScript)
                {

                    if (Start < 0) Start = 0;
                    if (this.ClauseList.Length == 0) return;
                    Clause CPtr = ClauseList[0];
                    if (Script.Substring(Start).Trim() != "") CPtr.IsFound = true;
                  
                    int Pos;
                    string ClauseName;
                    for (int i = 1; i < this.ClauseList.Length; i++)
                    {
                        ClauseName = " " + ClauseList[i].Name + " ";
                        Pos = (_UScript + " ").IndexOf( ClauseName, Start);
                        if (Pos >= 0)
                        {
                            CPtr.Value = Script.Substring(Start, Pos - Start).Trim();
                            Start = Pos + ClauseName.Length -1 ;
                            CPtr = ClauseList[i];
                            CPtr.IsFound = true;
                        }
                    }
                    if (Start > 0) CPtr.Value = Script.Substring(Start).Trim();
                }
                protected Clause GetClause(string ClauseName)
                {
                    ClauseName = ClauseName.ToUpper();
                    foreach (Clause C in _qClause)
                    {
                        if (C.Name == ClauseName) return C;
                    }
                    throw new Exception("A(z) " + this.Name + " utasításnak nincs " + ClauseName + " záradéka!");
                }

                protected Clause GetClause(Type ClauseType)
                {
                    foreach (Clause C in _qClause)
                    {
                        if (C.GetType() == ClauseType) return C;
                    }
                    throw new Exception("A(z) " + this.Name + " utasításnak nincs " + ClauseType.ToString() + " típusú záradéka!");
                }

                public Clause this[string ClauseName]
                {
                    get
                    {
                        return GetClause(ClauseName);
                    }
                }

                public Clause this[Type ClauseType]
                {
                    get
                    {
                        return GetClause(ClauseType);
                    }
                }

                public Clause[] ClauseList
                {
                    get
                    {
                        return _qClause.ToArray();
                    }
                }


                public xqlCommand(string Script)
                {
                    _qClause = new Queue<Clause>();
                    DB = null;
                    this.Script = Script.Trim();
                    CreateClauses();
                    string simple = ScriptExplanatory.ConvertToSimple(Script);
                    string command = simple.Substring(0, simple.IndexOf(' '));
                    if (command != Name) throw new Exception("Nem értelmezhető " + Name + " utasításként!");
 
                    
                    FindClauses(command.Length, simple );

                    foreach (Clause C in ClauseList)
                    {
                        if (C.Required && !C.IsFound)
                            throw new Exception(string.Format("{0} utasításban {1} záradék megadása kötelező!", Name, C.Name));

                        if (C.IsFound)
                        {
                            if (C.IsValueRequired && C.Value == "")
                                throw new Exception(string.Format("{0} utasításban {1} záradék megadása kötelező!", Name, C.Name));
                            if( !C.IsValueRequired && C.Value != "")
                                throw new Exception(string.Format("{0} utasításban {1} záradéknak nem lehet értéket megadni!", Name, C.Name)); 
                        }

                    }
                }

                public virtual XmlDocument[] Run( CsXQL DB)
                {
                    this.DB = DB;
                    return null;
                }

                protected void ChangeWriteFlag(string XML_ID_List)
                {

                    string Script = string.Format("UPDATE XML SET WRITING = 1 - WRITING "
                                                  + " WHERE ID in ( {0} )", XML_ID_List);

                    DB.Port.ExecuteCommand(Script);
                }
                                                                                                     
                protected FetchXMLList CollectIDsOfWhat(ScriptExplanatory.xmlTag WTag, string XML_IDs, bool WithNull)
                {
                    StringBuilder SB = new StringBuilder();
                    string TableName;
                    string ColumnsName;
                    ScriptExplanatory.xmlTag XTag = WTag;
                    if (WTag.IsRoot) WithNull = false;
                    string OrderNumberCollum = "";
                    if (WithNull)
                    {
                        OrderNumberCollum = "TXW.ID";
                        ColumnsName =
                            "T1.XML_ID ID, TXW.ID WHAT_ID, T1.ID OWNER_ID";
                        if (XTag.IsAttribute) ColumnsName += ", 0 NUMBER";
                        else ColumnsName += ", TXW.NUMBER NUMBER";
                        XTag = XTag.Owner;
                    }
                    else
                    {
                        OrderNumberCollum = "T1.ID";
                        ColumnsName =
                            "T1.XML_ID ID, T1.ID WHAT_ID, T1.ID OWNER_ID, 0 NUMBER";
                    }

                    if (XTag.IsAttribute) TableName = "ATTRIBUTE";
                    else TableName = "ELEMENT";
                    
                    SB.AppendFormat(
                        "SELECT {3} FROM XML_{0} T1 "
                        + "\nINNER JOIN {0} T2 ON ( ( T1.{0}_ID = T2.ID ) AND (T2.PATH = '{1}') AND (T2.NAME = '{2}')",
                        TableName, XTag.Path, XTag.Name, ColumnsName
                    );
                    if (XTag.IsIndexed) SB.AppendFormat(" AND T1.NUMBER = {0} ) ",XTag.Index);
                    else SB.AppendFormat(" ) ");

                    int Skalar = 2;
                    int Owner = 1;
                    XTag = XTag.Owner;
                    for (; XTag != null; XTag = XTag.Owner)
                    {
                        if (XTag.FullName != XTag.FullNameWith(true, false))
                        {
                            Skalar++;
                            SB.AppendFormat("\nINNER JOIN XML_ELEMENT T{0} ON ( ( T{1}.XML_ELEMENT_ID = T{0}.ID )", Skalar, Owner);
                            if (XTag.IsIndexed) SB.AppendFormat(" AND T{0}.NUMBER = {1} ) ",Skalar,XTag.Index);
                            else SB.AppendFormat(" ) ");
                            Owner = Skalar;
                        }
                    }

                    

                    
                    if (WithNull)
                    {
                        if (WTag.IsAttribute) TableName = "ATTRIBUTE";
                        else TableName = "ELEMENT";
                        SB.AppendFormat( "\n\rINNER JOIN XML_{0} TXW ON (TXW.XML_ELEMENT_ID = T1.ID OR TXW.ID = 0 ) " +
                                         "\n\rINNER JOIN {0} TSW ON ( (TXW.{0}_ID = TSW.ID) AND ( ( TSW.NAME = '{1}' ) OR ( TXW.ID = 0) ))"
                            , TableName, WTag.Name );
                    }
                    SB.AppendFormat("\n\rWHERE ( T1.VALID = 1) AND T1.XML_ID in ( {0} )", XML_IDs);

                    SB.AppendFormat("\n\rORDER BY T1.ID, {0} DESC", OrderNumberCollum);
                    
                    FetchXMLList Result = new FetchXMLList(null, null);
                    DataTable dt = DB.Port.ReadDataTable(SB.ToString());
                    foreach (DataRow dr in dt.Rows)
                    {
                        Result.Add(new XMLcache(dr));
                    }
                    return Result;
                }

                protected void UpdateRecordInDb(string TableName, Queue<IDbDataParameter> qParams, string Where)
                {
                    StringBuilder SB = new StringBuilder();
                    SB.AppendFormat("UPDATE {0} SET ",TableName);
                    bool First = true;
                    foreach (IDbDataParameter Param in qParams)
                    {
                        if (First) First = false;
                        else SB.Append(", ");
                        
                        SB.AppendFormat("{0} = @{0}",Param.ParameterName);

                        Param.ParameterName = "@" + Param.ParameterName;
                        Param.Direction = ParameterDirection.Input;
              
                    }
                    SB.AppendFormat(" \n\rWHERE {0}",Where);
                    DB.Port.ExecuteCommand(SB.ToString(),qParams);
                }

                protected string InsertAttributeDataToDB(object O, AttributeType AttribType)
                {
                    if (AttribType == AttributeType.BIGINT || AttribType == AttributeType.BOOLEAN )
                    {
                        return XMLSQLConvert.ToSQLData(AttribType, O).ToString();
                    }


                    Queue<IDbDataParameter> qParams = new Queue<IDbDataParameter>();
                    DbType dbType;
                    qParams.Enqueue(DB.Port.CreateDataParameter("DATA", XMLSQLConvert.ToSQLData(AttribType, O.ToString(), out dbType),dbType));
                    string ID = InsertRecordToDb.Invoke("ATT_" + AttribType.ToString(), qParams);
                    if (ID == "") throw new Exception("nem sikerült a következő attribútumot beszúrni: " + O.ToString()
                                                      + ", " + AttribType);
                    return ID;
                }

                protected void WriteXMLAttributeToDB(DataRow drA, string Value, string XML_ID, string XML_Element_ID)
                {
                    if (Value == null || Value == "") return;
                    Queue<IDbDataParameter> qParams = new Queue<IDbDataParameter>();
                    qParams.Enqueue(DB.Port.CreateDataParameter("XML_ID", XML_ID));
                    if (Value == null) qParams.Enqueue(DB.Port.CreateDataParameter("DATA_ID", 0));
                    else qParams.Enqueue(DB.Port.CreateDataParameter("DATA_ID", InsertAttributeDataToDB(Value, (AttributeType)drA["TIPUS"])));
                    qParams.Enqueue(DB.Port.CreateDataParameter("ATTRIBUTE_ID", drA["ID"]));
                    qParams.Enqueue(DB.Port.CreateDataParameter("XML_ELEMENT_ID", XML_Element_ID));
                    if (Value == null) qParams.Enqueue(DB.Port.CreateDataParameter("VALID", 0));
                    else qParams.Enqueue(DB.Port.CreateDataParameter("VALID", 1));
                    InsertRecordToDb.Invoke("XML_ATTRIBUTE", qParams);

                }

                protected string WriteXMLElementToDB(XmlNode Node, string XML_ID, XSDStructCache XSDCache, string Path, string XML_ELEMENT_ID, bool MustInsertRoot)
                {
                    string MyXML_ELEMENT_ID;
                    if (MustInsertRoot)
                    {
                        string ELEMENT_ID = XSDCache.FindElementAndUpdate(Node.LocalName, Path);
                        Queue<IDbDataParameter> qParams = new Queue<IDbDataParameter>();
                        qParams.Enqueue(DB.Port.CreateDataParameter("XML_ID", XML_ID));
                        qParams.Enqueue(DB.Port.CreateDataParameter("ELEMENT_ID", ELEMENT_ID));
                        qParams.Enqueue(DB.Port.CreateDataParameter("XML_ELEMENT_ID", XML_ELEMENT_ID));
                        qParams.Enqueue(DB.Port.CreateDataParameter("VALID", 1));

                        MyXML_ELEMENT_ID = InsertRecordToDb.Invoke("XML_ELEMENT", qParams);
                        if (Path == "") Path = Node.LocalName;
                        else Path = Path + "|" + Node.LocalName;
                    }
                    else
                        MyXML_ELEMENT_ID = XML_ELEMENT_ID;


                    foreach (XmlAttribute Attrib in Node.Attributes)
                    {
                        if (Attrib.Prefix == "")
                        {
                            DataRow dr = XSDCache.FindAttributeAndUpdate(Attrib.LocalName, Path);
                            WriteXMLAttributeToDB(dr, Attrib.Value, XML_ID, MyXML_ELEMENT_ID);
                        }
                    }


                    foreach (XmlNode n in Node.ChildNodes)
                    {
                        WriteXMLElementToDB(n, XML_ID, XSDCache, Path, MyXML_ELEMENT_ID, true);
                    }


                    return MyXML_ELEMENT_ID;

                }

                protected class XSDStructBuild
                {
                    private bool OnlyUpdate;
                    private ScriptExplanatory.xqlCommand Owner;
                    private dlgInsertRecordToDb InsertRecordToDb { get; set; }
                    private CsXQL DB;
                    private XSDStructCache XSDCache;
                    public XSDStructBuild(ScriptExplanatory.xqlCommand OwnerCommand)
                    {
                        this.Owner = OwnerCommand;
                        InsertRecordToDb = Owner.InsertRecordToDb;
                        DB = Owner.DB;
                    }

                    public void CreateXSD(string XSD_Name, string XSD)
                    {
                        OnlyUpdate = false;
                        string XSD_ID = WriteXSDtoDB(XSD_Name, XSD);
                        XmlDocument XMLSample = GenerateSampleXml(XSD);
                        WriteElementToDB(XMLSample.DocumentElement, XSD_ID, "", "", 0);
                    }

                    private XmlDocument GenerateSampleXml(string XSD)
                    {
                        MemoryStream MS = new MemoryStream();
                        XmlTextWriter writer = new XmlTextWriter(MS, null);
                        writer.Formatting = Formatting.Indented;

                        XmlSchemaSet Xschemas = new XmlSchemaSet();
                        XmlTextReader RL = new XmlTextReader(new StringReader(XSD));
                        RL.XmlResolver = null;
                        Xschemas.Add(null, RL);
                        XmlQualifiedName root = XmlQualifiedName.Empty;
                        XmlSampleGenerator xsgen = new XmlSampleGenerator(Xschemas, root);
                        xsgen.ListLength = 3;
                        xsgen.MaxThreshold = 1;
                        
                        xsgen.WriteXml(writer);

                        writer.Flush();
                        XmlDocument Sample = new XmlDocument();
                        MS.Seek(0, SeekOrigin.Begin);
                        Sample.Load(MS);
                        Sample.Schemas.Add(Xschemas);
                        MS.Seek(0,SeekOrigin.Begin);
                        try
                        {
                            Sample.Validate(null);
                        }
                        catch (Exception e)
                        {
                            throw new Exception("Minta xml generálási hiba: " + e.Message);
                        }
                        return Sample;

                    }

                    public void UpdateXSD(string XSD_Name, string XSD)
                    {
                        OnlyUpdate = true;
                        XSDCache = new XSDStructCache(DB.Port, XSD_Name );
                    
                        
                        string XSD_ID = WriteXSDtoDB(XSD_Name, XSD);
                        XmlDocument XMLSample = GenerateSampleXml(XSD);
                        WriteElementToDB(XMLSample.DocumentElement, XSD_ID, "", "", 0);

                        FetchXMLList ELEMENT_ids = new FetchXMLList("", null);
                        string Script;
                        foreach (DataRow dr in XSDCache.SelectFromElements("VALID = '0'"))
                        {
                            ELEMENT_ids.Add(new XMLcache(dr));
                        }

                        foreach (string Ids in ELEMENT_ids.ToLimitedIDList())
                        {
                            Script =
                                   string.Format(
                                    "DELETE FROM ELEMENT WHERE ID in ( {0} )"
                                    , Ids
                                    );

                            DB.Port.ExecuteCommand(Script);
                        }

                        ELEMENT_ids = new FetchXMLList("", null);
                        foreach (DataRow dr in XSDCache.SelectFromAttributes("VALID = '0'"))
                        {
                            ELEMENT_ids.Add(new XMLcache(dr));
                        }

                        foreach (string Ids in ELEMENT_ids.ToLimitedIDList())
                        {
                            Script =
                                   string.Format(
                                    "DELETE FROM ATTRIBUTE WHERE ID in ( {0} )"
                                    , Ids
                                    );

                            DB.Port.ExecuteCommand(Script);
                        }
                    }

                    private void WriteAttributeToDB(XmlNode AttributeNode, string XSD_ID, string OwnerName, string Owner_ID,int Number)
                    {
                        object[,] AttribType = 
                            {
                                {XmlTypeCode.Boolean,AttributeType.BOOLEAN},
                                {XmlTypeCode.Date, AttributeType.DATE},
                                {XmlTypeCode.Time, AttributeType.TIME},
                                {XmlTypeCode.DateTime, AttributeType.DATETIME},
                                {XmlTypeCode.Byte, AttributeType.BIGINT},
                                {XmlTypeCode.Short, AttributeType.BIGINT},
                                {XmlTypeCode.Int, AttributeType.BIGINT},
                                {XmlTypeCode.Integer, AttributeType.BIGINT},
                                {XmlTypeCode.NegativeInteger, AttributeType.BIGINT},
                                {XmlTypeCode.NonNegativeInteger, AttributeType.BIGINT},
                                {XmlTypeCode.NonPositiveInteger, AttributeType.BIGINT},
                                {XmlTypeCode.PositiveInteger, AttributeType.BIGINT},
                                {XmlTypeCode.UnsignedByte, AttributeType.BIGINT},
                                {XmlTypeCode.UnsignedInt, AttributeType.BIGINT},
                                {XmlTypeCode.UnsignedLong, AttributeType.BIGINT},
                                {XmlTypeCode.UnsignedShort, AttributeType.BIGINT},
                                {XmlTypeCode.Long, AttributeType.BIGINT},
                                {XmlTypeCode.Double, AttributeType.DOUBLE},
                                {XmlTypeCode.Float, AttributeType.DOUBLE},
                                {XmlTypeCode.String, AttributeType.STRING},
                                {XmlTypeCode.NormalizedString, AttributeType.BLOB}
                            };
                        
                        EldaTo.Xml.SchemaInfo SI = new EldaTo.Xml.SchemaInfo(AttributeNode);
                        AttributeType AType = AttributeType.STRING;
                        
                        for (int i = 0; i < AttribType.GetLength(0); i++)
                        {
                            if (SI.TypeCode == (XmlTypeCode)AttribType[i, 0]) AType = (AttributeType)AttribType[i, 1];
                        }
                        int max = int.MaxValue;
                        int EnumMax = -1;
                            
                        foreach (XmlSchemaFacet Facet in SI.GetFacets())
                        {
                            if (Facet.GetType() == typeof(XmlSchemaNumericFacet) || Facet.GetType() == typeof(XmlSchemaMaxLengthFacet))
                            {
                                if (max > int.Parse(Facet.Value)) max = int.Parse(Facet.Value);
                            }
                            else if (Facet.GetType() == typeof(XmlSchemaEnumerationFacet))
                            {
                                if (EnumMax < Facet.Value.Length) 
                                {
                                    EnumMax = Facet.Value.Length;
                                    max = 0;
                                }
                            }
                            else if (Facet.GetType() == typeof(XmlSchemaMaxInclusiveFacet) || Facet.GetType() == typeof(XmlSchemaMaxInclusiveFacet))
                            {
                                if (max > 250) max = 250;
                            }
                        }

                        if (AType == AttributeType.STRING)
                        {
                            if (EnumMax > 250 || max > 250) AType = AttributeType.BLOB;
                        }

                        string ID = "";


                        if (OnlyUpdate)
                        {
                            DataRow dr = null;
                            try
                            {
                                dr = XSDCache.FindAttributeAndUpdate(AttributeNode.LocalName.ToUpper(), OwnerName.ToUpper());
                                ID = dr["ID"].ToString();
                            }
                            catch
                            {
                                ID = "";
                            }

                            if (ID != "")
                            {
                                
                                if (byte.Parse(dr["TIPUS"].ToString()) != (byte)AType)
                                {
                                    string Script =
                                        string.Format(
                                        "DELETE FROM ATTRIBUTE T1 WHERE T1.ID = {0}"
                                        , ID
                                        );
                                    DB.Port.ExecuteCommand(Script);
                                    ID = "";    
                                }
                                else
                                {
                                    Queue<IDbDataParameter> qParams = new Queue<IDbDataParameter>();
                                    qParams.Enqueue(DB.Port.CreateDataParameter("NUMBER", Number));
                                    Owner.UpdateRecordInDb("ATTRIBUTE", qParams, "ID = " + ID);
                                    
                                }
                            }
                        }




                        if (ID == "")
                        {
                            string Format = "";

                            Queue<IDbDataParameter> qParams = new Queue<IDbDataParameter>();
                            qParams.Enqueue(DB.Port.CreateDataParameter("ELEMENT_ID", Owner_ID));
                            qParams.Enqueue(DB.Port.CreateDataParameter("XSD_ID", XSD_ID));
                            qParams.Enqueue(DB.Port.CreateDataParameter("TIPUS", (byte)AType));
                            qParams.Enqueue(DB.Port.CreateDataParameter("FORMAT_STRING", Format));
                            qParams.Enqueue(DB.Port.CreateDataParameter("NAME", AttributeNode.LocalName.ToUpper()));
                            qParams.Enqueue(DB.Port.CreateDataParameter("PATH", OwnerName.ToUpper()));
                            qParams.Enqueue(DB.Port.CreateDataParameter("NUMBER", Number));
                            InsertRecordToDb.Invoke("ATTRIBUTE", qParams);


                        }


                    }

                    private void WriteElementToDB(XmlNode ElementNode, string XSD_ID, string OwnerName, string Owner_ID, int Number)
                    {

                        string MyName;
                        if (OwnerName.Length == 0) MyName = ElementNode.LocalName;
                        else MyName = OwnerName + "|" + ElementNode.LocalName;

                        string ID = "";
                        if (OnlyUpdate)
                        {
                            try
                            {
                                ID = XSDCache.FindElementAndUpdate(ElementNode.LocalName.ToUpper(), OwnerName.ToUpper());
                            }
                            catch
                            {
                                ID = "";
                            }

                            if (ID != "")
                            {
                                Queue<IDbDataParameter> qParams = new Queue<IDbDataParameter>();
                                qParams.Enqueue(DB.Port.CreateDataParameter("NUMBER", Number));
                                Owner.UpdateRecordInDb("ELEMENT", qParams, "ID = " + ID);
                            }
                        }


                        if (ID == "")
                        {
                            Queue<IDbDataParameter> qParams = new Queue<IDbDataParameter>();
                            if (Owner_ID == "") qParams.Enqueue(DB.Port.CreateDataParameter("ELEMENT_ID", null));
                            else qParams.Enqueue(DB.Port.CreateDataParameter("ELEMENT_ID", Owner_ID));
                            qParams.Enqueue(DB.Port.CreateDataParameter("XSD_ID", XSD_ID));
                            qParams.Enqueue(DB.Port.CreateDataParameter("NAME", ElementNode.LocalName.ToUpper()));
                            qParams.Enqueue(DB.Port.CreateDataParameter("PATH", OwnerName.ToUpper()));
                            qParams.Enqueue(DB.Port.CreateDataParameter("NUMBER", Number));
                            ID = InsertRecordToDb.Invoke("ELEMENT", qParams);
                            if (ID == "") throw new Exception("Nem sikerült a következő elementet beszúrni az adatbázisba: " + ElementNode.LocalName);
                        }

                        int i = 0;
                        foreach (XmlNode SubNode in ElementNode.ChildNodes)
                        {
                            WriteElementToDB(SubNode, XSD_ID, MyName, ID, i++);
                        }

                        i = 0;
                        foreach (XmlNode Attribute in ElementNode.Attributes)
                        {
                            WriteAttributeToDB(Attribute, XSD_ID, MyName, ID, i++);
                        }

                    }

                    private string WriteXSDtoDB(string Name, string XSD)
                    {
                        string XsdId;
                        string Script = "SELECT ID FROM XSD WHERE \"NAME\"= '" + Name + "'";
                        XsdId = DB.Port.ReadOneData(Script);
                        if (OnlyUpdate)
                        {
                            if (XsdId == "") throw new Exception("A " + Name + " nevű struktúra nem létezik!");

                            Queue<IDbDataParameter> qParams = new Queue<IDbDataParameter>();
                            qParams.Enqueue(DB.Port.CreateDataParameter("XSD", XSD));
                            Owner.UpdateRecordInDb("XSD", qParams, "ID = " + XsdId);    

                        }
                        else
                        {
                            if (XsdId != "") throw new Exception("A " + Name + " nevű struktúra már létezik!");

                            Queue<IDbDataParameter> qParams = new Queue<IDbDataParameter>();
                            qParams.Enqueue(DB.Port.CreateDataParameter("NAME", Name));
                            IDbDataParameter XsdParam = DB.Port.CreateDataParameter("XSD", XSD);
                            XsdParam.DbType = DbType.Binary;
                            qParams.Enqueue(XsdParam);
                        
                            XsdId = InsertRecordToDb.Invoke("XSD", qParams);
                            if (XsdId == "") throw new Exception("Nem sikerült tárolni a következő XSD-t az adatbázisba: " + Name);  
                        }
                        return XsdId;
                    }

               
                }

                protected class XSDStructBuild_old
                {
                    private bool OnlyUpdate;
                    private class refXsd
                    {
                        public string Name;
                        public string Xsd;
                        public refXsd(string Name, string Xsd)
                        {
                            this.Name = Name;
                            this.Xsd = Xsd;
                        }
                    }
                    

                    private ScriptExplanatory.xqlCommand Owner;
                    private dlgInsertRecordToDb InsertRecordToDb { get; set; }
                    private CsXQL DB;
                    private XSDStructCache XSDCache;
                    public XSDStructBuild_old(ScriptExplanatory.xqlCommand OwnerCommand)
                    {
                        this.Owner = OwnerCommand;
                        InsertRecordToDb = Owner.InsertRecordToDb;
                        DB = Owner.DB;
                    }

                    public void CreateXSD(string XSD_Name, string XSD)
                    {
                        OnlyUpdate = false;
                        Queue<refXsd> QSubXSD = new Queue<refXsd>();
                        ReadSubXSD(new StringReader(XSD), QSubXSD);
                        

                        string XSD_ID = WriteXSDtoDB(XSD_Name, XSD);
                       

                        XmlTextReader reader = new XmlTextReader(new StringReader(XSD));
                        bool ElementProcessed = false;
                        while (!reader.EOF && !ElementProcessed)
                        {
                            reader.Read();
                            if (reader.LocalName == "element")
                            {
                                WriteElementToDB(reader.ReadSubtree(), XSD_ID, "", "", QSubXSD, 0);
                                ElementProcessed = true;
                            }
                        }

                    }



                    public void UpdateXSD(string XSD_Name, string XSD)
                    {
                        OnlyUpdate = true;
                        XSDCache = new XSDStructCache(DB.Port, XSD_Name );
                    
                        Queue<refXsd> QSubXSD = new Queue<refXsd>();
                        ReadSubXSD(new StringReader(XSD), QSubXSD);
                        

                        string XSD_ID = WriteXSDtoDB(XSD_Name, XSD);

                        XmlTextReader reader = new XmlTextReader(new StringReader(XSD));
                        bool ElementProcessed = false;
                        while (!reader.EOF && !ElementProcessed)
                        {
                            reader.Read();
                            if (reader.LocalName == "element")
                            {
                                WriteElementToDB(reader.ReadSubtree(), XSD_ID, "", "", QSubXSD, 0);
                                ElementProcessed = true;
                            }
                        }

                        FetchXMLList ELEMENT_ids = new FetchXMLList("", null);
                        string Script;
                        foreach (DataRow dr in XSDCache.SelectFromElements("VALID = '0'"))
                        {
                            ELEMENT_ids.Add(new XMLcache(dr));
                        }

                        foreach (string Ids in ELEMENT_ids.ToLimitedIDList())
                        {
                            Script =
                                   string.Format(
                                    "DELETE FROM ELEMENT WHERE ID in ( {0} )"
                                    , Ids
                                    );

                            DB.Port.ExecuteCommand(Script);
                        }

                        ELEMENT_ids = new FetchXMLList("", null);
                        foreach (DataRow dr in XSDCache.SelectFromAttributes("VALID = '0'"))
                        {
                            ELEMENT_ids.Add(new XMLcache(dr));
                        }

                        foreach (string Ids in ELEMENT_ids.ToLimitedIDList())
                        {
                            Script =
                                   string.Format(
                                    "DELETE FROM ATTRIBUTE WHERE ID in ( {0} )"
                                    , Ids
                                    );

                            DB.Port.ExecuteCommand(Script);
                        }
           
                    

                    }

                    private void WriteAttributeToDB(XmlReader Reader, string XSD_ID, string OwnerName, string Owner_ID, Queue<refXsd> QSubXSD, int Number)
                    {
                        string Name = "";
                        string type = "";
                        string max = "";
                        Queue<string> qEnum = new Queue<string>();
                        object[,] AttribType = 
                            {
                                {"xs:boolean", AttributeType.BOOLEAN},
                                {"xs:date", AttributeType.DATE},
                                {"xs:time", AttributeType.TIME},
                                {"xs:dateTime", AttributeType.DATETIME},
                                {"xs:byte", AttributeType.BIGINT},
                                {"xs:short", AttributeType.BIGINT},
                                {"xs:int", AttributeType.BIGINT},
                                {"xs:integer", AttributeType.BIGINT},
                                {"xs:negativeInteger", AttributeType.BIGINT},
                                {"xs:nonNegativeInteger", AttributeType.BIGINT},
                                {"xs:nonPositiveInteger", AttributeType.BIGINT},
                                {"xs:positiveInteger", AttributeType.BIGINT},
                                {"xs:unsignedByte", AttributeType.BIGINT},
                                {"xs:unsignedInt", AttributeType.BIGINT},
                                {"xs:unsignedLong", AttributeType.BIGINT},
                                {"xs:unsignedShort", AttributeType.BIGINT},
                                {"xs:long", AttributeType.BIGINT},
                                {"xs:double", AttributeType.DOUBLE},
                                {"xs:float", AttributeType.DOUBLE},
                                {"xs:string", AttributeType.STRING},
                                {"xs:normalizedString", AttributeType.BLOB}
                            };
                        
                        Reader.Read();
                        while (Reader.MoveToNextAttribute())
                        {
                            if (Reader.LocalName == "name") Name = Reader.Value;
                            if (Reader.LocalName == "type") type = Reader.Value;
                        }

                        if (type != "")
                        {
                            foreach (refXsd RXsd in QSubXSD)
                            {
                                if (RXsd.Name == type)
                                {
                                    Reader = new XmlTextReader(new StringReader(RXsd.Xsd));
                                }
                            }
                        }

                        int EnumMax = 0;
                        while (!Reader.EOF)
                        {
                            Reader.Read();
                            if (Reader.NodeType == XmlNodeType.Element)
                            {
                                if (Reader.LocalName == "restriction")
                                {
                                    while (Reader.MoveToNextAttribute())
                                    {
                                        if (Reader.LocalName == "base") type = Reader.Value;
                                    }
                                }

                                if (Reader.LocalName == "maxLength")
                                {
                                    while (Reader.MoveToNextAttribute())
                                    {
                                        if (Reader.LocalName == "value") max = Reader.Value;
                                    }
                                }

                                if (Reader.LocalName == "enumeration")
                                {
                                    while (Reader.MoveToNextAttribute())
                                    {
                                        if (Reader.LocalName == "value")
                                        {
                                            qEnum.Enqueue(Reader.Value);
                                            if (Reader.Value.Length > EnumMax) EnumMax = Reader.Value.Length;
                                        }
                                    }
                                }

                                if (Reader.LocalName == "totalDigits")
                                {
                                    while (Reader.MoveToNextAttribute())
                                    {
                                        if (Reader.LocalName == "value")
                                        {
                                            string totalDigits = Reader.Value;
                                        }
                                    }
                                }

                                if (Reader.LocalName == "fractionDigits")
                                {
                                    while (Reader.MoveToNextAttribute())
                                    {
                                        if (Reader.LocalName == "value")
                                        {
                                            string totalDigits = Reader.Value;
                                        }
                                    }
                                }
                            }
                        }

                        if (Name == "") throw new Exception("Invalid Attribute structure!");

                        AttributeType AType = AttributeType.STRING;
                        for (int i = 0; i < AttribType.GetLength(0); i++)
                        {
                            if (type == AttribType[i, 0].ToString()) AType = (AttributeType)AttribType[i, 1];
                        }
                        if (EnumMax == 0)
                        {
                            try
                            {
                                EnumMax = Convert.ToInt32(max);
                            }
                            catch
                            {
                                EnumMax = 300;
                            }
                        }
                        if (AType == AttributeType.STRING)
                        {
                            if (EnumMax > 250) AType = AttributeType.BLOB;
                        }

                        string ID = "";


                        if (OnlyUpdate)
                        {
                            DataRow dr = null;
                            try
                            {
                                dr = XSDCache.FindAttributeAndUpdate(Name.ToUpper(), OwnerName.ToUpper());
                                ID = dr["ID"].ToString();
                            }
                            catch
                            {
                                ID = "";
                            }

                            if (ID != "")
                            {
                                
                                if (byte.Parse(dr["TIPUS"].ToString()) != (byte)AType)
                                {
                                    string Script =
                                        string.Format(
                                        "DELETE FROM ATTRIBUTE T1 WHERE T1.ID = {0}"
                                        , ID
                                        );
                                    DB.Port.ExecuteCommand(Script);
                                    ID = "";    
                                }
                                else
                                {
                                    Queue<IDbDataParameter> qParams = new Queue<IDbDataParameter>();
                                    qParams.Enqueue(DB.Port.CreateDataParameter("NUMBER", Number));
                                    Owner.UpdateRecordInDb("ATTRIBUTE", qParams, "ID = " + ID);
                                    
                                }
                            }
                        }




                        if (ID == "")
                        {
                            string Format = "";

                            Queue<IDbDataParameter> qParams = new Queue<IDbDataParameter>();
                            qParams.Enqueue(DB.Port.CreateDataParameter("ELEMENT_ID", Owner_ID));
                            qParams.Enqueue(DB.Port.CreateDataParameter("XSD_ID", XSD_ID));
                            qParams.Enqueue(DB.Port.CreateDataParameter("TIPUS", (byte)AType));
                            qParams.Enqueue(DB.Port.CreateDataParameter("FORMAT_STRING", Format));
                            qParams.Enqueue(DB.Port.CreateDataParameter("NAME", Name.ToUpper()));
                            qParams.Enqueue(DB.Port.CreateDataParameter("PATH", OwnerName.ToUpper()));
                            qParams.Enqueue(DB.Port.CreateDataParameter("NUMBER", Number));
                            InsertRecordToDb.Invoke("ATTRIBUTE", qParams);


                        }


                    }

                    private void WriteElementToDB(XmlReader Reader, string XSD_ID, string OwnerName, string Owner_ID, Queue<refXsd> QSubXSD, int Number)
                    {
                        string Name = "";
                        bool IsRef = false;
                        Reader.Read();
                        while (Reader.MoveToNextAttribute())
                        {
                            if (Reader.LocalName == "ref")
                            {
                                Name = Reader.Value;
                                IsRef = true;
                            }
                            if (Reader.LocalName == "name") Name = Reader.Value;

                        }

                        if (Name == "") throw new Exception("Error in CreateTableFromXSD function! Element Name is null!");


                        string MyName;
                        if (OwnerName.Length == 0) MyName = Name;
                        else MyName = OwnerName + "|" + Name;

                        if (IsRef)
                        {
                            string St = "";
                            foreach (refXsd QRef in QSubXSD)
                            {
                                if (QRef.Name == Name) St = QRef.Xsd;
                            }
                            if (St.Length != 0)
                            {
                                XmlTextReader RL = new XmlTextReader(new StringReader(St));
                                WriteElementToDB( RL, XSD_ID, OwnerName, Owner_ID, QSubXSD, Number);
                            }
                            return;
                        }

                        string ID = "";


                        if (OnlyUpdate)
                        {
                            try
                            {
                                ID = XSDCache.FindElementAndUpdate(Name.ToUpper(), OwnerName.ToUpper());
                            }
                            catch
                            {
                                ID = "";
                            }

                            if (ID != "")
                            {
                                Queue<IDbDataParameter> qParams = new Queue<IDbDataParameter>();
                                qParams.Enqueue(DB.Port.CreateDataParameter("NUMBER", Number));
                                Owner.UpdateRecordInDb("ELEMENT", qParams, "ID = " + ID);
                            }
                        }


                        if (ID == "")
                        {
                            Queue<IDbDataParameter> qParams = new Queue<IDbDataParameter>();
                            if (Owner_ID == "") qParams.Enqueue(DB.Port.CreateDataParameter("ELEMENT_ID", null));
                            else qParams.Enqueue(DB.Port.CreateDataParameter("ELEMENT_ID", Owner_ID));
                            qParams.Enqueue(DB.Port.CreateDataParameter("XSD_ID", XSD_ID));
                            qParams.Enqueue(DB.Port.CreateDataParameter("NAME", Name.ToUpper()));
                            qParams.Enqueue(DB.Port.CreateDataParameter("PATH", OwnerName.ToUpper()));
                            qParams.Enqueue(DB.Port.CreateDataParameter("NUMBER", Number));
                            ID = InsertRecordToDb.Invoke("ELEMENT", qParams);
                            if (ID == "" ) throw new Exception("Nem sikerült a következő elementet beszúrni az adatbázisba: " + Name);
                        }
                            
                        int NumberOfElement = 0;
                        int NumberOfAttribute = 0;
                        while (!Reader.EOF)
                        {
                            Reader.Read();
                            if (Reader.NodeType == XmlNodeType.Element)
                            {
                                if (Reader.LocalName == "element")
                                    WriteElementToDB(Reader.ReadSubtree(), XSD_ID, MyName, ID, QSubXSD, NumberOfElement++);
                                if (Reader.LocalName == "attribute")
                                    WriteAttributeToDB(Reader.ReadSubtree(), XSD_ID, MyName, ID, QSubXSD, NumberOfAttribute++);

                            }

                        }


                        

                        
                    }


                    private void ReadSubXSD(TextReader XSD, Queue<refXsd> QSubXSD )
                    {
                        XmlTextReader reader = new XmlTextReader(XSD);
                        while (!reader.EOF)
                        {
                            reader.Read();
                            if (reader.NodeType == XmlNodeType.Element && reader.LocalName != "schema")
                            {
                                string St = reader.ReadOuterXml();
                                XmlTextReader RL = new XmlTextReader(new StringReader(St));
                                RL.Read();
                                string Name = "";
                                while (RL.MoveToNextAttribute())
                                {
                                    if (RL.LocalName == "name") Name = RL.Value;
                                }

                                if (Name != "") QSubXSD.Enqueue(new refXsd(Name, St));
                            }
                        }
                    }
  

                    private string WriteXSDtoDB(string Name, string XSD)
                    {
                        string XsdId;
                        string Script = "SELECT ID FROM XSD WHERE \"NAME\"= '" + Name + "'";
                        XsdId = DB.Port.ReadOneData(Script);
                        if (OnlyUpdate)
                        {
                            if (XsdId == "") throw new Exception("A " + Name + " nevű struktúra nem létezik!");

                            Queue<IDbDataParameter> qParams = new Queue<IDbDataParameter>();
                            qParams.Enqueue(DB.Port.CreateDataParameter("XSD", XSD));
                            Owner.UpdateRecordInDb("XSD", qParams, "ID = " + XsdId);    

                        }
                        else
                        {
                            if (XsdId != "") throw new Exception("A " + Name + " nevű struktúra már létezik!");

                            Queue<IDbDataParameter> qParams = new Queue<IDbDataParameter>();
                            qParams.Enqueue(DB.Port.CreateDataParameter("NAME", Name));
                            qParams.Enqueue(DB.Port.CreateDataParameter("XSD", XSD));
                            qParams.Peek().DbType = DbType.Binary;
                        
                            XsdId = InsertRecordToDb.Invoke("XSD", qParams);
                            if (XsdId == "") throw new Exception("Nem sikerült tárolni a következő XSD-t az adatbázisba: " + Name);  
                        }
                        return XsdId;

               
                    }


                }

            }

        
            #region class xqlSelect : xqlCommand

            public class xqlSelect : ScriptExplanatory.xqlCommand
            {
             
                public override string Name { get { return xqlCommandName.SELECT.ToString(); } }

                public override bool NeedWriteTransaction
                {
                    get { return false; }
                }


                protected override void CreateClauses()
                {
                    _qClause.Enqueue(new ScriptExplanatory.ClauseWhat(

                        "WHAT", true, true, this));

                    _qClause.Enqueue(new ScriptExplanatory.ClauseXsd(
                        "FROM", true, this));

                    _qClause.Enqueue(new ScriptExplanatory.ClauseWhere(
                        "WHERE", false, this));

                    _qClause.Enqueue(new ScriptExplanatory.Clause(
                        "FETCH", false,true, this));
       
                }

                public xqlSelect(string Script)
                    : base(Script)
                {

                }

                public override XmlDocument[] Run(CsXQL DB)
                {
                    base.Run(DB);

                    string SQL;
                    Queue<XmlDocument> qResult = new Queue<XmlDocument>();

                    ScriptExplanatory.ClauseWhat cWhat = (ScriptExplanatory.ClauseWhat)GetClause(typeof(ScriptExplanatory.ClauseWhat));
                    foreach (ScriptExplanatory.What W in cWhat.WhatList)
                    {
                        if (W.Expression != "") throw new Exception(Name + " utasítás WHAT záradékában nem használható az értékadás!");
                    }


                    if (cWhat.XSDMark)
                    {
                        if (GetClause(typeof(ScriptExplanatory.ClauseWhere)).IsFound)
                            throw new Exception("Nem lehet " + GetClause(typeof(ScriptExplanatory.ClauseWhere)).Name + " záradékot megadni xsd lekérdezésekor!");

                        if (GetClause(typeof(ScriptExplanatory.ClauseXsd)).Value == "$SYSTEM$")
                        {
                            DataTable dt = DB.Port.ReadDataTable("SELECT T1.NAME FROM XSD T1 WHERE T1.ID > 0");
                            SYSTEM Sys = new SYSTEM();
                            Queue<XSD> qXsd = new Queue<XSD>();
                            foreach (DataRow Row in dt.Rows)
                            {
                                XSD Xsd = new XSD();
                                Xsd.Name = Row["NAME"].ToString();
                                qXsd.Enqueue(Xsd);
                            }
                            Sys.XSD = qXsd.ToArray();
                            XmlDocument xml = this.DB.xmlImplementation.CreateDocument();
                            xml.LoadXml(DB.ObjectToXml(Sys));
                            qResult.Enqueue(xml);
                            return qResult.ToArray();
                        }



                        SQL = string.Format("SELECT T1.XSD FROM XSD T1 WHERE T1.NAME = '{0}'", GetClause(typeof(ScriptExplanatory.ClauseXsd)).Value);
                        string XSD = DB.Port.ReadOneData(SQL);
                        XmlDocument xml1 = this.DB.xmlImplementation.CreateDocument();
                        xml1.LoadXml(XSD);
                        qResult.Enqueue(xml1);
                        return qResult.ToArray();
                    }

                    SQL = ((ScriptExplanatory.ClauseWhere)GetClause(typeof(ScriptExplanatory.ClauseWhere))).GeneratedSQL(DB.Port);

                    DataTable Result = DB.Port.ReadDataTable(SQL);
                    FetchXMLList RList;

                    if (GetClause("FETCH").Value != "")
                    {
                        RList = new FetchXMLList(GetClause("FETCH").Value, this);
                    }
                    else RList = new FetchXMLList("",this);

                   
                    foreach (DataRow dr in Result.Rows)
                    {
                        RList.Add(new XMLcache(dr));
                    }


                    if (cWhat.DistinctMark == DistinctType.DISTINCT_XML)
                    {
                        FetchXMLList FilteredList = new FetchXMLList(RList.Name, this);
                        foreach (FetchXMLList FL in RList.ToLimitedXMLlist())
                        {
                            CsXQL.BuildXMLFromDB FromDB = new CsXQL.BuildXMLFromDB(DB, FL);
                            FromDB.GenerateXML();
                            foreach (XMLcache XC in FL)
                            {
                                FilteredList.AddDistinct(XC);
                            }
                        }

                        RList = FilteredList;
                    }

                    if (RList.Name != "")
                    {
                        if (DB.cFetch[RList.Name] != null) DB.cFetch.Remove(DB.cFetch[RList.Name]);
                        DB.cFetch.Add(RList);
                        SYSTEM sys = new SYSTEM();
                        sys.FETCH = new FETCH();
                        sys.FETCH.Count = Convert.ToUInt32(RList.Count);
                        XmlDocument xml1 = this.DB.xmlImplementation.CreateDocument();
                        xml1.LoadXml(DB.ObjectToXml(sys));
                        qResult.Enqueue(xml1);
                        return qResult.ToArray();
                    }

                    foreach (FetchXMLList FL in RList.ToLimitedXMLlist())
                    {
                        CsXQL.BuildXMLFromDB FromDB = new CsXQL.BuildXMLFromDB(DB, FL);
                        FromDB.GenerateXML();
                        foreach (XMLcache XC in FL)
                        {
                            qResult.Enqueue(XC.XML);
                        }
                    }

                    if (qResult.Count > 0 && cWhat.AllInOne)
                    {
                        StringBuilder SB = new StringBuilder("<ROOT>");
                        foreach (XmlDocument XML in qResult.ToArray())
                        {
                            SB.Append("\n" + XML.OuterXml);
                        }
                        SB.Append("\n</ROOT>");
                        XmlDocument xm = this.DB.xmlImplementation.CreateDocument();
                        xm.LoadXml(SB.ToString());
                        qResult.Clear();
                        qResult.Enqueue(xm);   
                        
                    }

                    return qResult.ToArray();
                }


            }
            #endregion class xqlSelect : xqlCommand

            #region class xqlDelete : xqlCommand
            public class xqlDelete : ScriptExplanatory.xqlCommand
            {
                public override string Name { get { return xqlCommandName.DELETE.ToString(); } }

                public override bool NeedWriteTransaction
                {
                    get { return true; }
                }


                protected override void CreateClauses()
                {
                    _qClause.Enqueue(new ScriptExplanatory.ClauseWhat(
                        "WHAT", true, true, this));

                    _qClause.Enqueue(new ScriptExplanatory.ClauseXsd(
                        "FROM", true, this));

                    _qClause.Enqueue(new ScriptExplanatory.ClauseWhere(
                        "WHERE", false, this));
                }

                public xqlDelete(string Script)
                    : base(Script)
                {

                }
                public override XmlDocument[] Run(CsXQL DB)
                {
                    base.Run(DB);

                    XmlDocument[] Result = new XmlDocument[0];
                    string SQL="";

                    ScriptExplanatory.ClauseWhat cWhat = (ScriptExplanatory.ClauseWhat)GetClause(typeof(ScriptExplanatory.ClauseWhat));
                    if (cWhat.DistinctMark != DistinctType.NONE)
                        throw new Exception("Nem lehet distinct-et megadni a DELETE parancsban!");

                    if (cWhat.AllInOne) throw new Exception("DELETE utasításban nem használható INONE jelölő!");
                    foreach (ScriptExplanatory.What W in cWhat.WhatList)
                    {
                        if (W.Expression != "") throw new Exception(Name + " utasítás WHAT záradékában nem használható az értékadás!");
                    }



                    if (cWhat.XSDMark)
                    {
                        if (GetClause(typeof(ScriptExplanatory.ClauseWhere)).IsFound)
                            throw new Exception("Nem lehet " + GetClause(typeof(ScriptExplanatory.ClauseWhere)).Name + " záradékot megadni xsd törlésekor!");
                        
                        SQL = "DELETE FROM XSD WHERE \"NAME\" = '" + GetClause(typeof(ScriptExplanatory.ClauseXsd)).Value + "'";
                        DB.Port.ExecuteCommand(SQL);
                        return Result;
                    }

                    ScriptExplanatory.ClauseWhere cWhere = (ScriptExplanatory.ClauseWhere)GetClause(typeof(ScriptExplanatory.ClauseWhere));
                    SQL = cWhere.GeneratedSQL(DB.Port);

                    DataTable dt = DB.Port.ReadDataTable(SQL);
                    FetchXMLList XmlList = new FetchXMLList("", null);
                    foreach (DataRow dr in dt.Rows)
                    {
                        XmlList.Add(new XMLcache(dr));
                    }
                    
                    foreach (string ID_List in XmlList.ToLimitedIDList())
                    {
                        Delete(cWhat, ID_List);
                    }

                    
                    return Result;
                }
         
                private void Delete(ScriptExplanatory.ClauseWhat CW, string XML_IDs)
                {

                    ChangeWriteFlag(XML_IDs);
                    foreach (ScriptExplanatory.What W in CW.WhatList)
                    {
                        if (W.NotMark)
                            throw new Exception("DELETE utasításban jelenleg nem használható a '!' jelölő! ");

                    }

                    if (CW.AllMark)
                    {
                        string Script =
                            string.Format(
                            "DELETE FROM XML T1 WHERE T1.ID in ( {0} )"
                            , XML_IDs
                            );
                        DB.Port.ExecuteCommand(Script);
                        return;
                    }

                    foreach (ScriptExplanatory.What W in CW.WhatList)
                    {
                        DeleteWhatFromDB(W, XML_IDs);
                    }
                    


                }

                private void DeleteWhatFromDB(ScriptExplanatory.What W, string XML_IDs)
                {
                    string SQL;
                    foreach(string Ids in CollectIDsOfWhat(W.Tag,XML_IDs,false).ToLimitedDataCloumns("WHAT_ID"))
                    {
                        SQL =
                            string.Format(
                            "DELETE FROM XML_{0} T1 WHERE T1.ID IN ( {1} )"
                            , W.Tag.IsAttribute ? "ATTRIBUTE" : "ELEMENT"
                            , Ids
                            );

                        DB.Port.ExecuteCommand(SQL);
                    }                  
                }
            }
            #endregion class xqlDelete : xqlCommand

            #region class xqlCreate : xqlCommand
            public class xqlCreate : ScriptExplanatory.xqlCommand
            {
            
                public override string Name { get { return xqlCommandName.CREATE.ToString(); } }

                public override bool NeedWriteTransaction
                {
                    get { return true; }
                }

                protected override void CreateClauses()
                {
                    _qClause.Enqueue(new ScriptExplanatory.ClauseWhat(
                        "WHAT", false, false, this));

                    _qClause.Enqueue(new ScriptExplanatory.ClauseXsd(
                         "XSD", true, this));

                    _qClause.Enqueue(new ScriptExplanatory.ClauseXml(
                           "SCHEMA", true, this));
                }

                public xqlCreate(string Script)
                    : base(Script)
                {

                }
                public override XmlDocument[] Run(CsXQL DB)
                {
                    base.Run(DB);
                    XmlDocument[] Result = new XmlDocument[0];

                    xqlCommand.XSDStructBuild XB = new xqlCommand.XSDStructBuild(this);
                    XB.CreateXSD(GetClause(typeof(ScriptExplanatory.ClauseXsd)).Value,
                                 GetClause(typeof(ScriptExplanatory.ClauseXml)).Value);





                    return Result;
                }


            }
            #endregion class xqlCreate : xqlCommand

            #region class xqlInsert : xqlCommand
            public class xqlInsert : ScriptExplanatory.xqlCommand
            {
           
                public override string Name { get { return xqlCommandName.INSERT.ToString(); } }

                public override bool NeedWriteTransaction
                {
                    get { return true; }
                }

                protected override void CreateClauses()
                {
                    _qClause.Enqueue(new ScriptExplanatory.ClauseWhat(
                        "WHAT", false, false, this));

                    _qClause.Enqueue(new ScriptExplanatory.ClauseXsd(
                         "INTO", true, this));

                    _qClause.Enqueue(new ScriptExplanatory.ClauseXml(
                           "XML", true, this));
                }

                public xqlInsert(string Script)
                    : base(Script)
                {

                }

                public override XmlDocument[] Run(CsXQL DB)
                {
                    base.Run(DB);

                    string xmlPath = GetClause(typeof(ScriptExplanatory.ClauseXml)).Value;
                    string xsdName = GetClause(typeof(ScriptExplanatory.ClauseXsd)).Value;
      

                    XmlDocument[] Result = new XmlDocument[0];

                    string SQL;
                    string XsdId = "";
                    SQL = "SELECT ID FROM XSD WHERE \"NAME\"= '" + xsdName + "'";
                    XsdId = DB.Port.ReadOneData(SQL);
                    if (XsdId == "") throw new Exception("Nem található meg az adatbázisban a következő XSD: " + xsdName);

                    Queue<IDbDataParameter> qParams = new Queue<IDbDataParameter>();
                    qParams.Enqueue(DB.Port.CreateDataParameter("XSD_ID", XsdId));
                    qParams.Enqueue(DB.Port.CreateDataParameter("NAME", ""));
                    string Id = InsertRecordToDb.Invoke("XML", qParams);
                    if (Id == "" ) throw new Exception("A megadott XML-t nem sikerült beszúrni az adatbázisba.");

                    XmlDocument xml = this.DB.xmlImplementation.CreateDocument(); 
                    xml.XmlResolver = null;
                    xml.Load(new StringReader(xmlPath));
                    bool ChildFound = false;
                    foreach (XmlNode XNode in xml.ChildNodes)
                    {
                        if (XNode.NodeType == XmlNodeType.Element)
                        {
                            XSDStructCache XSDCache = new XSDStructCache(DB.Port, xsdName);
                            WriteXMLElementToDB(XNode, Id, XSDCache, "", null, true);
                            ChildFound = true;    
                        }
                    }
                   
                    if ( ! ChildFound ) throw new Exception("Nem található ROOT element az xml-ben!");


                    return Result;
                }

         
            }
            #endregion class xqlInsert : xqlCommand

            #region class xqlUpdate : xqlCommand
            public class xqlUpdate : ScriptExplanatory.xqlCommand
            {
                public override string Name { get { return xqlCommandName.UPDATE.ToString(); } }

                public override bool NeedWriteTransaction
                {
                    get { return true; }
                }

                protected override void CreateClauses()
                {
                    _qClause.Enqueue(new ScriptExplanatory.ClauseWhat(
                        "WHAT", true, true, this));

                    _qClause.Enqueue(new ScriptExplanatory.ClauseXsd(
                         "IN", true, this));

                   

      

                    _qClause.Enqueue(new ScriptExplanatory.ClauseWhere(
                        "WHERE", false, this));

                    _qClause.Enqueue(new ScriptExplanatory.ClauseXml(
                           "SCHEMA", false, this));
                }

                public xqlUpdate(string Script)
                    : base(Script)
                {

                }

                public override XmlDocument[] Run(CsXQL DB)
                {
                    base.Run(DB);

                    XmlDocument[] Result = new XmlDocument[0];

                    string SQL;





                    ScriptExplanatory.ClauseWhat cWhat = (ScriptExplanatory.ClauseWhat)GetClause(typeof(ScriptExplanatory.ClauseWhat));
                    if (cWhat.AllInOne || cWhat.AllMark || cWhat.DistinctMark != DistinctType.NONE)
                        throw new Exception("UPDATE utasítás WHAT záradékában nem használhatók a speciális jelölők!");


                    ScriptExplanatory.ClauseXsd cXsd = (ScriptExplanatory.ClauseXsd)GetClause(typeof(ScriptExplanatory.ClauseXsd));
                    SQL = "SELECT ID FROM XSD WHERE \"NAME\"= '" + cXsd.Value + "'";
                    if (DB.Port.ReadOneData(SQL) == "") throw new Exception("Nem található meg az adatbázisban a következő XSD: " + cXsd.Value);



                    if (cWhat.XSDMark)
                    {
                        if (GetClause(typeof(ScriptExplanatory.ClauseWhere)).IsFound)
                            throw new Exception("XSD módosításakor nem adható meg WHERE záradék!");

                        if (!GetClause(typeof(ScriptExplanatory.ClauseXml)).IsFound)
                        throw new Exception ("XSD módosításakor SCHEMA záradék megadása kötelező!"); 
                        
                        ScriptExplanatory.ClauseXml cXml = (ScriptExplanatory.ClauseXml)GetClause(typeof(ScriptExplanatory.ClauseXml));

                        xqlCommand.XSDStructBuild XB = new xqlCommand.XSDStructBuild(this);
                        XB.UpdateXSD(cXsd.Value, cXml.Value);
                        return Result;
                    }

                    if (GetClause(typeof(ScriptExplanatory.ClauseXml)).IsFound)
                        throw new Exception("SCHEMA záradék csak az XSD módosításakor adható meg!");
     
                    ScriptExplanatory.ClauseWhere cWhere = (ScriptExplanatory.ClauseWhere)GetClause(typeof(ScriptExplanatory.ClauseWhere));

                    SQL = cWhere.GeneratedSQL(DB.Port);
                    DataTable dt = DB.Port.ReadDataTable(SQL);

                    if (dt.Rows.Count == 0) return Result;
                    
                    FetchXMLList XML_ID = new FetchXMLList("TEMP", null);
                    foreach (DataRow dr in dt.Rows)
                    {
                        XML_ID.Add(new XMLcache(dr));
                    }
                    foreach( string XML_ID_List in XML_ID.ToLimitedIDList())
                    {
                        ChangeWriteFlag(XML_ID_List);

                        foreach (ScriptExplanatory.What W in cWhat.WhatList)
                        {
                            UpdateOneWHAT(XML_ID_List, W,cXsd);
                        }
                    }
                    

                    return Result;
                }

                private DataRow ReadXmlTagType( ScriptExplanatory.xmlTag Tag)
                {
                    string TableName;
                    if (Tag.IsAttribute) TableName = "ATTRIBUTE";
                    else TableName = "ELEMENT";
                    ScriptExplanatory.ClauseXsd cXsd = (ScriptExplanatory.ClauseXsd)GetClause(typeof(ScriptExplanatory.ClauseXsd));

                    string SQL = string.Format( 
                        "SELECT T1.* FROM {3} T1 INNER JOIN XSD T2 ON ( T1.XSD_ID = T2.ID) WHERE T2.NAME = '{0}' AND T1.NAME = '{1}' AND T1.PATH = '{2}'"
                        , cXsd.Value, Tag.Name, Tag.Path, TableName );
                    DataTable dt = DB.Port.ReadDataTable(SQL);
                    if (dt.Rows.Count < 1)
                    {
                        throw new Exception("A következő Tag nem található az adatbázisban: " + Tag.Script);
                    }
                        
                    return dt.Rows[0];
     
                }
                private void UpdateOneWHAT(string XML_ID_List, ScriptExplanatory.What W, ScriptExplanatory.ClauseXsd XSD)
                {
                   string SQL;
                   string Value = "NULL";
                   if (W.Expression.Length != 0) Value = W.Expression;

                    FetchXMLList XPath = CollectIDsOfWhat(W.Tag, XML_ID_List, true);
                
                    //közös tulajdonságok kikeresése

                    DataRow DTag =  ReadXmlTagType(W.Tag);
                    XSDStructCache XSDCache = null;

                    if (!W.Tag.IsAttribute)
                    {
                        XSDCache = new XSDStructCache(DB.Port, XSD.Value);
                    }
                  
                
                    // szabály: először meg kell kell keresni, és ha nem létezik beszúrni
                    // csak ezután módosítani, vagy törölni, elkerüli a végtelen ciklust
                    {
                        XMLcache XMPptr;
                        string RefID = "";
                        int RefNumber = -1;
                        int Number;
                        for (int i = 0; i < XPath.Count; i++)
                        {
                            if (i == 0) RefID = "";
                            else RefID = XPath[i - 1].Data["OWNER_ID"].ToString();
                            XMPptr = XPath[i];
                            if (XMPptr.Data["WHAT_ID"].ToString() == "0") // ha nem létezik beszúr
                            {
                                if (Value.ToUpper() == "NULL")
                                {
                                    XPath.Remove(XMPptr);
                                    i--;
                                }
                                else if (XMPptr.Data["OWNER_ID"].ToString() == RefID)
                                {
                                    XPath.Remove(XMPptr);
                                    i--;
                                }
                                else if (W.Tag.IsAttribute)
                                {
                                    Queue<IDbDataParameter> qParams = new Queue<IDbDataParameter>();
                                    qParams.Enqueue(DB.Port.CreateDataParameter("XML_ID", XMPptr.ID));
                                    qParams.Enqueue(DB.Port.CreateDataParameter("DATA_ID", 0));
                                    qParams.Enqueue(DB.Port.CreateDataParameter("ATTRIBUTE_ID", DTag["ID"]));
                                    qParams.Enqueue(DB.Port.CreateDataParameter("XML_ELEMENT_ID", XMPptr.Data["OWNER_ID"].ToString()));
                                    qParams.Enqueue(DB.Port.CreateDataParameter("VALID", 1));
                                    XMPptr.Data["WHAT_ID"] = InsertRecordToDb.Invoke("XML_ATTRIBUTE", qParams);
                                }
                                else
                                {
                                    XmlDocument XML = DB.xmlImplementation.CreateDocument();
                                    string ss = string.Format("<{0}/>",W.Tag.Name);
                                    XML.Load(new StringReader(ss));

                                    XmlNode XN = XML.DocumentElement;

                                    int Count = 1;
                                    if (W.Tag.IsIndexed) Count = W.Tag.Index - RefNumber;

                                    for (int j = 0; j < Count; j++)
                                    {
                                        XMPptr.Data["WHAT_ID"] = WriteXMLElementToDB(XN, XMPptr.ID, XSDCache, W.Tag.Path, XMPptr.Data["OWNER_ID"].ToString(), true);
                                    
                                    }
     
                                }
                                RefNumber = -1;
                            }
                            else // ha létezik, és indexelve van
                            {
                                Number = int.Parse(XMPptr.Data["NUMBER"].ToString());
                                if (W.Tag.IsIndexed && W.Tag.Index != Number) 
                                {
                                    XPath.Remove(XMPptr);
                                    i--;
                                    if (Number > RefNumber) RefNumber = Number;
                                }
      
                            }

                            RefID = XMPptr.Data["OWNER_ID"].ToString();
                        }
                    }
                   
                    // ha mégis directoy a value, akkor értékadás
                    // különben törlés
                    FetchXMLList[] Chunks = XPath.ToLimitedXMLlist();
                    int ChunkIndex = 0;
                    foreach (string SubID in XPath.ToLimitedDataCloumns("WHAT_ID"))
                    {
                        FetchXMLList Chunk = Chunks[ChunkIndex++];
                        if (W.Tag.IsAttribute)
                        {
                            if (Value.ToUpper() == "NULL")
                            {
                                SQL = string.Format("DELETE FROM XML_ATTRIBUTE T1 WHERE T1.ID IN ( {0} )", SubID);
                            }
                            else
                            {
                                string AttributeIDData = InsertAttributeDataToDB(Value, (AttributeType)Convert.ToByte(DTag["TIPUS"]));
                                SQL =
                                    string.Format(
                                    "UPDATE XML_ATTRIBUTE T1 SET T1.DATA_ID = '{0}' "
                                    + "\n\r WHERE T1.ID IN ( {1} )"
                                    , AttributeIDData
                                    , SubID
                                    );
                            }
                            DB.Port.ExecuteCommand(SQL);
                        }
                        else
                        {
                            if (Value.ToUpper() == "NULL")
                            {
                                SQL =
                                    string.Format(
                                    "DELETE FROM XML_ELEMENT T1 WHERE T1.ID IN ( {0} )"
                                    , SubID
                                    );
                                DB.Port.ExecuteCommand(SQL);
                            }
                            else
                            {
                                SQL =
                                    string.Format(
                                    "DELETE FROM XML_ELEMENT T1 WHERE T1.XML_ELEMENT_ID IN ( {0} )"
                                    , SubID
                                    );
                                DB.Port.ExecuteCommand(SQL);

                                SQL =
                                    string.Format(
                                    "DELETE FROM XML_ATTRIBUTE T1 WHERE T1.XML_ELEMENT_ID IN ( {0} )"
                                    , SubID
                                    );
                                DB.Port.ExecuteCommand(SQL);

                                XmlDocument XML = DB.xmlImplementation.CreateDocument();
                                XML.XmlResolver = null;
                                XML.Load(new StringReader(Value));

                                XmlNode XN = XML.DocumentElement;

                                foreach (XMLcache XC in Chunk)
                                {
                                    WriteXMLElementToDB(XN, XC.ID, XSDCache, W.Tag.FullName, XC.Data["WHAT_ID"].ToString(), false);
                                }
                            }
                        }
                    }


                }

            }
            #endregion class xqlUpdate : xqlCommand

            #region class xqlClearData : xqlCommand
            public class xqlClearData : ScriptExplanatory.xqlCommand
            {
                public override string Name { get { return xqlCommandName.CLEARDATA.ToString(); } }

                public override bool NeedWriteTransaction
                {
                    get { return true; }
                }

                protected override void CreateClauses()
                {
                    _qClause.Enqueue(new ScriptExplanatory.Clause(
                        "NONE", false, false, this));
                }

                public xqlClearData(string Script)
                    : base(Script)
                {

                }

                public override XmlDocument[] Run(CsXQL DB)
                {
                    base.Run(DB);

                    string SQL0 = "DELETE FROM ATT_{0} T1 WHERE (T1.ID > 0) AND ( SELECT COUNT(T2.ID) FROM ATT_{0} T2 INNER JOIN XML_ATTRIBUTE T3 ON ( T3.DATA_ID = T2.ID ) INNER JOIN ATTRIBUTE T4 ON ( T4.TIPUS = {1} AND  T3.ATTRIBUTE_ID = T4.ID) WHERE T2.ID = T1.ID) = 0";
                    for (AttributeType AType = AttributeType.BOOLEAN; AType <= AttributeType.BLOB; AType++)
                    {
                        if (AType != AttributeType.BIGINT && AType != AttributeType.BOOLEAN)
                        {
                            string SQLValues = string.Format(SQL0, AType, (byte)AType);
                            DB.Port.ExecuteCommand(SQLValues);
                        }
                    }
                    return new XmlDocument[0];
                }
            }
            #endregion class xqlClearData : xqlCommand

            #region class xqlFetch : xqlCommand
            public class xqlFetch : ScriptExplanatory.xqlCommand
            {
                public override string Name { get { return xqlCommandName.FETCH.ToString(); } }

                public override bool NeedWriteTransaction
                {
                    get { return false; }
                }

                protected override void CreateClauses()
                {
                    _qClause.Enqueue(new ScriptExplanatory.ClauseWhat(
                        "WHAT", false, false, this));

                    _qClause.Enqueue(new ScriptExplanatory.Clause(
                        "FROM", false,true, this));

                    _qClause.Enqueue(new ScriptExplanatory.Clause(
                        "DROP", false, true, this));

                    _qClause.Enqueue(new ScriptExplanatory.Clause(
                        "START", false,true, this));

                    _qClause.Enqueue(new ScriptExplanatory.Clause(
                        "COUNT", false,true, this));


                }

                public xqlFetch(string Script)
                    : base(Script)
                {

                }

                public override XmlDocument[] Run(CsXQL DB)
                {
                    base.Run(DB);
                    if (GetClause("FROM").IsFound && GetClause("DROP").IsFound)
                        throw new Exception("Nem lehet egyszerre DROP es FROM záradékot megadni!");
                    ScriptExplanatory.Clause C;
                    if (GetClause("DROP").Value != "")
                    {
                        C = GetClause("DROP");
                        if (C.Value == "ALL") DB.cFetch.Clear();
                        else DB.cFetch.Remove(DB.cFetch[C.Value]);
                        return new XmlDocument[0];
                    }

                    Queue<XmlDocument> qResult = new Queue<XmlDocument>();

                    FetchXMLList XmlList = DB.cFetch[GetClause("FROM").Value];
                    if (XmlList == null) throw new Exception("A(z) " + GetClause("FROM").Value + " nevű fetchcache nem létezik!");
                    if (!GetClause("START").IsFound && GetClause("COUNT").IsFound)
                        throw new Exception("Ha COUNT záradék meg van adva, akkor START záradék megadása is kötelező!");

                    FetchXMLList[] XmlListArr;

                    XmlListArr = XmlList.ToLimitedXMLlist( GetClause("START").Value, GetClause("COUNT").Value );
                    foreach (FetchXMLList FL in XmlListArr)
                    {
                        CsXQL.BuildXMLFromDB FromDB = new CsXQL.BuildXMLFromDB(DB, FL);
                        FromDB.GenerateXML();
                        foreach (XMLcache XC in FL)
                        {
                            qResult.Enqueue(XC.XML);
                        }
                    }

                    if (qResult.Count > 0 && ((ScriptExplanatory.ClauseWhat)XmlList.Command[typeof(ScriptExplanatory.ClauseWhat)]).AllInOne)
                    {
                        StringBuilder SB = new StringBuilder("<ROOT>");
                        foreach (XmlDocument XML in qResult.ToArray())
                        {
                            SB.Append("\n" + XML.OuterXml);
                        }
                        SB.Append("\n</ROOT>");
                        XmlDocument xm = this.DB.xmlImplementation.CreateDocument();
                        xm.LoadXml(SB.ToString());
                        qResult.Clear();
                        qResult.Enqueue(xm);

                    }

                    return qResult.ToArray();
                }


            }
            #endregion class xqlFetch : xqlCommand

        }

       

        #region Convert.ToXMLData(AttributeValues, ObjectValue)
        /// <summary>
        /// This class converts the values from the database
        /// </summary>
        public class XMLSQLConvert
        {
            private static XMLSQLData Create(AttributeType AttribType)
            {
                
                switch (AttribType)
                {
                    case (AttributeType.BOOLEAN) : { return new BOOLEAN(); }
                    case (AttributeType.BIGINT) : { return new BIGINT(); }
                    case (AttributeType.DOUBLE) : { return new DOUBLE(); }
                    case (AttributeType.DATE) : { return new DATE(); }
                    case (AttributeType.TIME) : { return new TIME(); }
                    case (AttributeType.DATETIME) : { return new DATETIME(); }
                    case (AttributeType.STRING) : { return new STRING(); }
                    case (AttributeType.BLOB) : { return new STRING(); }

                }
                throw new Exception( "Ismeretlen Adattípus: " + AttribType);
                    
                
            }
           

            public abstract class XMLSQLData
            {
                [XmlIgnore]
                public abstract object SQLData { get; set;}

                [XmlIgnore]
                public abstract DbType SQLDataType { get; }

     
                public override string ToString()
                {
                    return this.GetType().ToString();
                }

                [XmlIgnore]
                public string XMLData
                {
                    get
                    {
                        XmlSerializer SER = new XmlSerializer(this.GetType());
                        StringBuilder SB = new StringBuilder("");
                        SER.Serialize(new StringWriter(SB), this);
                        XmlTextReader RL = new XmlTextReader(new StringReader(SB.ToString()));
                        while (RL.Read())
                        {
                            RL.MoveToAttribute("Value");
                            if (RL.LocalName == "Value") return RL.Value;
                        }
                        throw new Exception(string.Format("Data conversion to XMLData error! Type: {0}, Data: {1}", this.GetType(), this.ToString()));
                        
                    }
                    set
                    {
                        if (value != null && value != "")
                        {
                            string St = this.GetType().ToString();
                            St = St.Substring(St.LastIndexOf('+')+1);
                            

                            string[,] Entities ={
                               {"&" ,"&amp;"  }
                              ,{"'" ,"&apos;" }
                              ,{">" ,"&gt;"   }
                              ,{"<" ,"&lt;"   }
                              ,{"\"","&quot;" }                      
                                      };
                            int i;
                            for (i = 0; i < Entities.GetLength(0); i++)
                            {
                                value = value.Replace(Entities[i, 0], Entities[i, 1]);
                            }
                            

                            St = string.Format("<{0} Value = \"{1}\" />", St, value);
                            XmlSerializer SER = new XmlSerializer(this.GetType());
                            XMLSQLData XValue = (XMLSQLData)SER.Deserialize(new StringReader(St));
                            this.ToData(XValue);
                            return;
                        }
                        throw new Exception("Attributum értékét kötelező megadni!");


                    }
                }

                protected abstract void ToData(XMLSQLData Data);


            }

            public class BOOLEAN : XMLSQLData
            {
                [XmlAttribute]
                public bool Value;
                public override string ToString()
                {
                    return Value.ToString();
                }

                protected override void ToData(XMLSQLData Data)
                {
                    this.Value = ((BOOLEAN)Data).Value;
                }
                [XmlIgnore]
                public override object SQLData
                {
                    get
                    {
                        if (Value) return "1";
                        else return "0";
                    }
                    set
                    {
                        if (value.ToString() == "0") Value = false;
                        else Value = true;
                    }
                }

                [XmlIgnore]
                public override DbType SQLDataType
                {
                    get
                    {
                        return DbType.String;
                    }
                }
            }

            public class BIGINT : XMLSQLData
            {
                [XmlAttribute]
                public Int64 Value;
                public override string ToString()
                {
                    return Value.ToString();
                }

                protected override void ToData(XMLSQLData Data)
                {
                    this.Value = ((BIGINT)Data).Value;
                }
                [XmlIgnore]
                public override object SQLData
                {
                    get
                    {
                        return this.Value;
                    }
                    set
                    {
                        this.Value = Convert.ToInt64(value);
                    }
                }

                [XmlIgnore]
                public override DbType SQLDataType
                {
                    get
                    {
                        return DbType.Int64;
                    }
                }
            }

            public class DOUBLE : XMLSQLData
            {
                [XmlAttribute]
                public double Value;
                public override string ToString()
                {
                    return Value.ToString();
                }

                protected override void ToData(XMLSQLData Data)
                {
                    this.Value = ((DOUBLE)Data).Value;
                }
                [XmlIgnore]
                public override object SQLData
                {
                    get
                    {
                        return this.Value;
                    }
                    set
                    {
                        this.Value = Convert.ToDouble(value);
                    }
                }

                [XmlIgnore]
                public override System.Data.DbType SQLDataType
                {
                    get { return System.Data.DbType.Double; }
                }


            }

            public class DATE : XMLSQLData
            {
                [XmlAttribute(DataType = "date")]
                public DateTime Value;
                public override string ToString()
                {
                    return Value.ToString("yyyy.MM.dd");
                }

                protected override void ToData(XMLSQLData Data)
                {
                    this.Value = ((DATE)Data).Value;
                }
                [XmlIgnore]
                public override object SQLData
                {
                    get
                    {
                        return this.Value.ToString("yyyy.MM.dd");
                    }
                    set
                    {
                        this.Value = Convert.ToDateTime(value);
                    }
                }

                [XmlIgnore]
                public override System.Data.DbType SQLDataType
                {
                    get { return System.Data.DbType.String; }
                }
            }

            public class TIME : XMLSQLData
            {
                [XmlAttribute(DataType = "time")]
                public DateTime Value;
                public override string ToString()
                {
                    return Value.ToString("HH:mm:ss.ffff");
                }

                protected override void ToData(XMLSQLData Data)
                {
                    this.Value = ((TIME)Data).Value;
                }
                [XmlIgnore]
                public override object SQLData
                {
                    get
                    {
                        return this.Value.ToString("HH:mm:ss.ffff");
                    }
                    set
                    {
                        this.Value = Convert.ToDateTime(value);
                    }
                }

                [XmlIgnore]
                public override System.Data.DbType SQLDataType
                {
                    get { return System.Data.DbType.String; }
                }
            }

            public class DATETIME : XMLSQLData
            {
                [XmlAttribute]
                public DateTime Value;
                public override string ToString()
                {
                    return Value.ToString();
                }

                protected override void ToData(XMLSQLData Data)
                {
                    this.Value = ((DATETIME)Data).Value;
                }
                [XmlIgnore]
                public override object SQLData
                {
                    get
                    {
                        return this.Value.ToString("yyyy.MM.dd.HH:mm:ss.ffff");
                    }
                    set
                    {
                        this.Value = Convert.ToDateTime(value);
                    }
                }

                [XmlIgnore]
                public override System.Data.DbType SQLDataType
                {
                    get { return System.Data.DbType.String; }
                }
            }

            public class STRING : XMLSQLData
            {
                [XmlAttribute]
                public string Value;
                public override string ToString()
                {
                    return Value;
                }

                protected override void ToData(XMLSQLData Data)
                {
                    this.Value = ((STRING)Data).Value;
                }
                [XmlIgnore]
                public override object SQLData
                {
                    get
                    {
                        return this.Value;
                    }
                    set
                    {
                        this.Value = value.ToString();
                    }
                }

                [XmlIgnore]
                public override System.Data.DbType SQLDataType
                {
                    get { return System.Data.DbType.String; }
                }
            }
            
            

            public static object ToSQLData(AttributeType AttribType, object XMLData)
            {
                XMLSQLData Value = Create(AttribType);
                Value.XMLData = XMLData.ToString();
                return Value.SQLData;
            }

            public static object ToSQLData(AttributeType AttribType, object XMLData, out DbType dbType)
            {
                XMLSQLData Value = Create(AttribType);
                Value.XMLData = XMLData.ToString();
                dbType = Value.SQLDataType;
                return Value.SQLData;
            }

            public static string ToXMLData(AttributeType AttribType, string SQLData)
            {
                XMLSQLData Value = Create(AttribType);
                Value.SQLData = SQLData;
                return Value.XMLData;
            }

            public static string ToXMLData(AttributeType AttribType, object SQLData)
            {
                return ToXMLData(AttribType, SQLData.ToString());
            }
            


        }
        #endregion Convert.ToXMLData(AttributeValues, ObjectValue)

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
        [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
        public class SYSTEM {
            
            private FETCH fETCHField;
            
            private XSD[] xSDField;
            
            public FETCH FETCH {
                get {
                    return this.fETCHField;
                }
                set {
                    this.fETCHField = value;
                }
            }
            
            [System.Xml.Serialization.XmlElementAttribute("XSD")]
            public XSD[] XSD {
                get {
                    return this.xSDField;
                }
                set {
                    this.xSDField = value;
                }
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
        [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
        public class FETCH {
            
            private ulong countField;
            
            [System.Xml.Serialization.XmlAttributeAttribute()]
            public ulong Count {
                get {
                    return this.countField;
                }
                set {
                    this.countField = value;
                }
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
        [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
        public class XSD {
            
            private string nameField;
            
            [System.Xml.Serialization.XmlAttributeAttribute()]
            public string Name {
                get {
                    return this.nameField;
                }
                set {
                    this.nameField = value;
                }
            }
        }

    }
}
