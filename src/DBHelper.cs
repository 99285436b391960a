/*
 * Runs SQL against a database file through OLE DB and reports every outcome as a DataTable whose
 * TableName is "ok" or "error". Errors are returned as a one-row table holding the message and the
 * failing SQL rather than thrown, so callers must test TableName. WData fills a table from one
 * query, and WUpdate runs a batch of statements inside one transaction under a shared lock.
 * DTWData and DTUpdate take Base64 DES ciphertext, decrypt it with MYdes, pass it to those two
 * methods and return the table as XML text, which DeserializeDataTable turns back into a table.
 * execOriQuery wraps WData's result in a hand-built XML document instead.
 */
using System;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Xml.Serialization;

namespace countdown
{
    public class DBHelper
    {
        public DBHelper()
        {
        }

        /// <summary>
        /// Connection string for a database file under App_Data in the application base directory;
        /// the OleDb methods below connect with Bdatasource, not this one.
        /// </summary>
        private static String Sdatasource = "Data Source=" + AppDomain.CurrentDomain.BaseDirectory + @"App_Data\system.db;datetimeformat=JulianDay;useutf16encoding=True";
        /// <summary>
        /// Resolved against Application.StartupPath once, when the class is first used; each call
        /// then opens its own OleDbConnection with it.
        /// </summary>
        private static String Bdatasource = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Application.StartupPath + @"\app_data\zjk.mdb;Persist Security Info=True";
        /// <summary>
        /// Shared monitor that lets only one WUpdate batch run at a time across threads; WData does
        /// not take it.
        /// </summary>
        private static object thisLock = new object();       

        /// <summary>
        /// Fill opens and closes the connection itself, so no explicit Open is needed. Any
        /// exception, including from an empty or malformed query, becomes a one-row table named
        /// error with Error and ErrorSql columns.
        /// </summary>
        public static DataTable WData(string QueryString)
        {
            OleDbDataAdapter myda = null;
            OleDbCommand mycmd = null;
            OleDbConnection mycon = null;
            try
            {
                myda = new OleDbDataAdapter();
                mycmd = new OleDbCommand();
                mycon = new OleDbConnection();
                mycon.ConnectionString = Bdatasource;
                mycmd.CommandText = QueryString;
                mycmd.Connection = mycon;
                myda.SelectCommand = mycmd;
                DataTable dt = new DataTable();
                myda.Fill(dt);
                // Set only after Fill succeeds, so a failing Fill never yields a table marked ok.
                dt.TableName = "ok";
                return dt;
            }
            catch (Exception e)
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("Error");
                dt.Columns.Add("ErrorSql");
                DataRow dtr = dt.NewRow();
                dtr["Error"] = e.Message;
                dtr["ErrorSql"] = QueryString;
                dt.Rows.Add(dtr);
                dt.TableName = "error";
                return dt;
            }
            finally
            {
                // Runs on both paths; mycmd.Connection is the same object as mycon, so that
                // connection is closed here and disposed below.
                if (mycon != null)
                {
                    mycon.Close();
                }
                if (myda != null)
                {
                    myda.Dispose();
                }
                if (mycmd != null)
                {
                    mycmd.Connection.Dispose();
                    mycmd.Dispose();
                }
            }
        }

        /// <summary>
        /// Each non-blank element is one statement, run on one connection and transaction.
        /// Statements not starting with select (case-insensitive, leading whitespace ignored) run
        /// at once; a select is only kept as the adapter's command. Example: {"update t set a=1",
        /// "", " SELECT * FROM t"} runs the update, skips the blank and fills the select's rows. A
        /// select earlier in the batch returns nothing. Any failure rolls back the whole batch.
        /// </summary>
        public static DataTable WUpdate(string[] updateString)
        {
            lock (thisLock)
            {
                OleDbDataAdapter myda = null;
                OleDbCommand mycmd = null;
                OleDbConnection mycon = null;
                OleDbTransaction mytran = null;
                string Ustring = null;
                try
                {
                    myda = new OleDbDataAdapter();
                    mycmd = new OleDbCommand();
                    mycon = new OleDbConnection();
                    mycon.ConnectionString = Bdatasource;
                    mycon.Open();
                    mytran = mycon.BeginTransaction();
                    // With a transaction pending on the connection, OleDb commands must carry it,
                    // so it is attached before any statement runs, including the final select.
                    mycmd.Transaction = mytran;
                    for (int i = 0; i < updateString.Length; i++)
                    {
                        if (String.IsNullOrWhiteSpace(updateString[i])) continue;
                        Ustring = updateString[i];
                        if (Ustring != null)
                        {
                            mycmd.CommandText = Ustring;
                            mycmd.Connection = mycon;
                            if (Ustring.TrimStart().ToLower().StartsWith("select"))
                            {
                                myda.SelectCommand = mycmd;
                            }
                            if (!Ustring.TrimStart().ToLower().StartsWith("select"))
                            {
                                mycmd.ExecuteNonQuery();
                            }
                        }
                    }
                    DataTable ddt = new DataTable();
                    ddt.TableName = "ok";
                    // Ustring holds the last non-blank statement, so only the batch's final
                    // statement can produce rows; for an empty or all-blank array it stays null
                    // and an empty ok table is returned.
                    if (Ustring != null && Ustring.TrimStart().ToLower().StartsWith("select"))
                    {
                        myda.Fill(ddt);
                    }
                    // Commit follows the fill, so the select reads the batch's own uncommitted
                    // changes.
                    mytran.Commit();
                    return ddt;
                }
                catch (Exception upexp)
                {
                    if (mytran != null)
                    {
                        mytran.Rollback();
                    }
                    DataTable dt = new DataTable();
                    dt.Columns.Add("UPDATE");
                    dt.Columns.Add("ERRORSQL");
                    DataRow dtr = dt.NewRow();
                    // Unlike WData, this stores the full exception text, stack included, under the
                    // columns UPDATE and ERRORSQL.
                    dtr["UPDATE"] = upexp.ToString();
                    dtr["ERRORSQL"] = Ustring;
                    dt.Rows.Add(dtr);
                    dt.TableName = "error";
                    return dt;
                }
                finally
                {
                    if (mycon != null)
                    {
                        mycon.Close();
                    }
                    if (mytran != null)
                    {
                        mytran.Dispose();
                    }
                    if (myda != null)
                    {
                        myda.Dispose();
                    }
                    if (mycmd.Connection != null)
                    {
                        mycmd.Connection.Dispose();
                    }
                    if (mycmd != null)
                    {
                        mycmd.Dispose();

                    }
                }
            }
        }

        /// <summary>
        /// A Decrypt failure throws straight to the caller, since only WData's own failures are
        /// turned into error tables.
        /// </summary>
        public static string DTWData(string QueryString)
        {
            MYdes des = new MYdes();
            string DecryptedQuery = des.Decrypt(QueryString);
            return SerializeDataTableXml(WData(DecryptedQuery));
        }

        /// <summary>
        /// Splits on every semicolon, so "a;b;" becomes {"a","b",""}; the trailing empty element is
        /// skipped by WUpdate.
        /// </summary>
        public static string DTUpdate(string updateString)
        {
            MYdes des = new MYdes();
            string UpString = des.Decrypt(updateString);
            string[] updates = UpString.Split(new char[] { ';' });
            return SerializeDataTableXml(WUpdate(updates));
        }

        /// <summary>
        /// XmlSerializer writes the DataTable's schema together with its rows; because the writer
        /// targets a StringBuilder, the declaration it emits reports UTF-16.
        /// </summary>
        private static string SerializeDataTableXml(DataTable pDt)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(sb);
            XmlSerializer serializer = new XmlSerializer(typeof(DataTable));
            serializer.Serialize(writer, pDt);
            // Close flushes the writer into sb; reading sb before this could return partial XML.
            writer.Close();
            return sb.ToString();
        }

        /// <summary>
        /// Inverse of SerializeDataTableXml, turning its XML text back into a DataTable; malformed
        /// XML makes Deserialize throw.
        /// </summary>
        public static DataTable DeserializeDataTable(string pXml)
        {
            StringReader sr = new StringReader(pXml);
            XmlReader reader = XmlReader.Create(sr);
            XmlSerializer serializer = new XmlSerializer(typeof(DataTable));
            DataTable dt = serializer.Deserialize(reader) as DataTable;
            return dt;
        }

        /// <summary>
        /// The returned XML has an xml root holding ISSUCCESS (true or false from the table name),
        /// ERRORINFO (failing SQL, then "||", then message; empty on success) and RESULTSET/RESULT
        /// with one RESULTROW per data row. Example: columns ID and NAME with one row 1, A give
        /// &lt;RESULTROW&gt;&lt;ID&gt;1&lt;/ID&gt;&lt;NAME&gt;A&lt;/NAME&gt;&lt;/RESULTROW&gt;.
        /// </summary>
        public static string execOriQuery(string sqlStr, string logInfo)
        {
            DataTable dt = WData(sqlStr);
            XmlDocument myXmlDocument = new XmlDocument();
            XmlDeclaration xmldecl;
            XmlElement root;
            // InnerXml returns a string, so the declared encoding only labels the text until it is
            // written out as bytes.
            xmldecl = myXmlDocument.CreateXmlDeclaration("1.0", "gb2312", null);
            myXmlDocument.AppendChild(xmldecl);
            root = myXmlDocument.CreateElement("xml");
            myXmlDocument.AppendChild(root);
            XmlNode IsSuccess = myXmlDocument.CreateElement("ISSUCCESS");
            if (dt.TableName == "error")
            {
                IsSuccess.InnerText = "false";
            }
            else
            {
                IsSuccess.InnerText = "true";
            }
            root.AppendChild(IsSuccess);
            XmlElement errorinfo = myXmlDocument.CreateElement("ERRORINFO");
            if (dt.TableName == "error")
            {
                errorinfo.InnerText = dt.Rows[0]["ErrorSql"].ToString() + "||" + dt.Rows[0]["Error"].ToString();
            }
            root.AppendChild(errorinfo);
            XmlNode resultnode = myXmlDocument.CreateElement("RESULTSET");
            root.AppendChild(resultnode);
            XmlElement resultsets = myXmlDocument.CreateElement("RESULT");
            resultnode.AppendChild(resultsets);
            if (dt.TableName != "error")
            {
                foreach (DataRow dr in dt.Rows)
                {
                    XmlElement resultrow = myXmlDocument.CreateElement("RESULTROW");
                    resultsets.AppendChild(resultrow);
                    foreach (DataColumn dc in dt.Columns)
                    {
                        // Column names become element names, so a column name that is not a valid
                        // XML name makes CreateElement throw.
                        XmlElement xResult = myXmlDocument.CreateElement(dc.ColumnName);
                        xResult.InnerText = dr[dc].ToString();
                        resultrow.AppendChild(xResult);
                    }
                }
            }
            return myXmlDocument.InnerXml;
        }
    }
}
