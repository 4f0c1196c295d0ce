/*
 * Exposes SOAP web methods that run SQL against a MySQL database through the Devart provider and
 * return results as DataSets. Each method builds its own connection from the shared connection
 * string, stores it in the instance field and closes it in a finally block. Most methods execute
 * SQL text supplied by the caller. Others bind named parameters with a leading colon, or write
 * back caller-supplied DataSets through adapters whose commands come from a command builder.
 * Database errors are rethrown as new exceptions, so callers see the message text.
 */
using System;
using System.Data;
using Devart.Data.MySql;
using Devart.Data;
using System.Data.OleDb;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace VisaNetService
{
    [WebService(Namespace = "VisaNetService")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class Service1 : System.Web.Services.WebService
    {
        public string connectstr = "User Id=root;password=;server=dbhost.example;charset=cp1251;database=visanet";
       
        /// <summary>
        /// Every method reassigns this field before use, and its finally block closes whatever
        /// connection the field holds at that moment.
        /// </summary>
        public MySqlConnection connection;
        public MySqlDataAdapter dataAdapter;
        /// <summary>
        /// Reused by FetchData, which clears its tables before each fill, so results from an
        /// earlier call never mix into a later one.
        /// </summary>
        public DataSet dataSet = new DataSet();


        public Service1()
        {
          
        }


        /// <summary>
        /// Runs the query text as given and fills the shared DataSet; Fill opens and closes the
        /// connection itself. The query must produce at least one result set, because Tables[0] is
        /// read after the finally block, outside the catch.
        /// </summary>
        [WebMethod]
        public DataSet FetchData(string Query)
        {
            try
            {
                connection = new MySqlConnection(connectstr);
                dataAdapter = new MySqlDataAdapter("", connection);
                dataAdapter.SelectCommand.CommandText = Query;
                dataSet.Tables.Clear();
                dataAdapter.Fill(dataSet);
                
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally {
                if (connection != null) connection.Close(); 
            }

            return SetUtcDateTime(dataSet.Tables[0]);
        }

        /// <summary>
        /// The first element of str is the operator value and elements 1..dlina are row ids, so
        /// dlina must not exceed str.Length - 1. For example, {"op","5","9"} with dlina 2 runs two
        /// updates. Returns 0 on success; failures always surface as exceptions.
        /// </summary>
        [WebMethod]
        public int UpdateAll(string[] str, int dlina)
        {
            int err=0;
            try
            {
                 connection = new MySqlConnection(connectstr);
                MySqlCommand SelectCommand;
                string query;
                for (int i = 1; i <=dlina; i++)
                {
                 query = "UPDATE anketa SET  status=1, operator=:operator WHERE id =:id";
                 SelectCommand = connection.CreateCommand();
                 SelectCommand.CommandText = query;
                 SelectCommand.Parameters.AddWithValue("operator", str[0]);
                 SelectCommand.Parameters.AddWithValue("id", str[i]);
                 // The connection is opened on the first iteration only and reused by the later
                 // commands.
                 if (connection.State != ConnectionState.Open) connection.Open();
                 SelectCommand.ExecuteNonQuery();
                }
            }
            catch (Exception e1)
            {
                err = -1;
                throw new Exception(e1.Message);
            }
            finally
            {
                if (connection != null) connection.Close();
                
            }
            return err;
        }

        /// <summary>
        /// Reads the login from column index 3 and the name from column index 2 of the first row,
        /// then stamps today's date into data_v for that user. A table with no rows fails at
        /// Rows[0], and the caller receives the fixed-message exception with the cause as its inner
        /// exception.
        /// </summary>
        [WebMethod]
        public DataSet GetConsulByLogin(string Query)
        {   DataSet dss = new DataSet();
            try
            {
                
                // This adapter gets the connection string instead of a connection, so the finally
                // block closes only the connection created for the update.
                dataAdapter = new MySqlDataAdapter("", connectstr);
                dataAdapter.SelectCommand.CommandText = Query;
                dss.Tables.Clear();
                dataAdapter.Fill(dss);
                if (dss.Tables.Count > 0)
                {
                    connection = new MySqlConnection(connectstr);

                    string dt = DateTime.Now.ToString("yyyy-MM-dd");
                    string login = dss.Tables[0].Rows[0].ItemArray[3].ToString();
                    string fio = dss.Tables[0].Rows[0].ItemArray[2].ToString();
                    string query = "UPDATE user SET  data_v='" + dt + "' WHERE  login = :login && fio=:fio";
                    MySqlCommand SelectCommand = connection.CreateCommand();
                    SelectCommand.CommandText = query;
                    SelectCommand.Parameters.AddWithValue("login", login);
                    SelectCommand.Parameters.AddWithValue("fio", fio);
                    connection.Open();
                    SelectCommand.ExecuteNonQuery();
                }


            }
            catch (Exception e1)
            {
                throw new Exception("Нет доступа", e1);
            }
            finally
            {
                if (connection != null) connection.Close();

            }
            return dss;
        }



        /// <summary>
        /// The command builder derives write commands from the users select. Rows in the incoming
        /// DataSet must therefore match that select's columns and key for their changes to be
        /// written.
        /// </summary>
        [WebMethod]
        public void UpdateTable(DataSet ds)
        {
            try
            {
                connection = new MySqlConnection(connectstr);
                connection.Open();
                string SelectSql = "select * from users where IsAdmin = 0";
                MySqlCommand SelectCommand = new MySqlCommand(SelectSql, connection);
                MySqlDataAdapter da = new MySqlDataAdapter(SelectCommand);
                MySqlCommandBuilder cb = new MySqlCommandBuilder(da);
                DataSet ds1 = new DataSet();
                da.Fill(ds1);
                da.Update(ds);
            }
            finally
            {
                if (connection != null) connection.Close();
            }
        }

        /// <summary>
        /// Inserts the Added rows of the incoming first table into visa_sr_copy, using the insert
        /// command the builder derives from the select. FillSchema gives the builder the key and
        /// column details it needs.
        /// </summary>
        [WebMethod]
        public void AddTable(DataSet ds)
        {
            try
            {
                connection = new MySqlConnection(connectstr);
                connection.Open();
                string SelectSql = "select * from visa_sr_copy";
                MySqlCommand SelectCommand = new MySqlCommand(SelectSql, connection);
                MySqlDataAdapter da = new MySqlDataAdapter(SelectCommand);
                MySqlCommandBuilder cb = new MySqlCommandBuilder(da);
                DataSet ds1 = new DataSet();
                da.FillSchema(ds1, SchemaType.Source, "visa_sr_copy");
                da.Fill(ds1, "dt");

                if (ds1.Tables["dt"].Rows.Count > 0) ds1.Tables["dt"].Rows[0]["fio"] = "RRG";
                ds1.Tables["dt"].AcceptChanges();
                da.InsertCommand = cb.GetInsertCommand();
                da.Update(ds.Tables[0]);
            }
            finally
            {
                if (connection != null) connection.Close();
            }
        }

        /// <summary>
        /// Deletes every anketa row whose barcode matches, which may be zero, one or several rows.
        /// </summary>
        [WebMethod]
        public void DelRec(string bk)
        {
            try
            {
                connection = new MySqlConnection(connectstr);
                string query = "DELETE from anketa WHERE barcode  = :barcode";
                MySqlCommand SelectCommand = connection.CreateCommand();
                SelectCommand.CommandText = query;
                SelectCommand.Parameters.AddWithValue("barcode", bk);
                connection.Open();
                SelectCommand.ExecuteNonQuery();
            }
            finally
            {
                if (connection != null) connection.Close();
            }
        }


        /// <summary>
        /// Executes str as given, then optionally updates payment fields on visa_sr. For example,
        /// str_id "4, 7" yields parameters id0="4" and id1="7" and the clause "where id in
        /// (:id0,:id1)". An empty str_id skips the second statement.
        /// </summary>
        [WebMethod]
        public void WriteToBaza(string str, string str_id, string t_s)
        {
            try
            {

                connection = new MySqlConnection(connectstr);
                MySqlCommand SelectCommand = connection.CreateCommand();
                SelectCommand.CommandText = str;
                connection.Open();
                SelectCommand.ExecuteNonQuery();
                if (str_id.Length > 0)
                {
                    string dt = DateTime.Now.ToString("yyyy-MM-dd");
                    // The date is inserted into the SQL text as yyyy-MM-dd, while the amount and
                    // ids are bound as parameters on the same command object.
                    SelectCommand.CommandText = "update visa_sr set tulov_s=:tulov_s,tulov_fr=0,tulov_mv=0,edit1=1,date_edit1='" + dt + "'";
                    string[] ids = str_id.Split(',');
                    for (int i = 0; i < ids.Length; i++)
                    {
                        SelectCommand.Parameters.AddWithValue("id" + i, ids[i].Trim());
                        ids[i] = ":id" + i;
                    }
                    SelectCommand.CommandText += " where id in (" + string.Join(",", ids) + ")";
                    SelectCommand.Parameters.AddWithValue("tulov_s", t_s);
                    SelectCommand.ExecuteNonQuery();
                    
                }
            }
            catch (Exception e2)
            {
                throw new Exception(e2.Message);
            }
            finally
            {
                if (connection != null) connection.Close();

            }
        }
        
        /// <summary>
        /// Executes any non-query SQL text with no parameters and returns nothing.
        /// </summary>
        [WebMethod]
        public void WriteSt(string query)
        {
            try
            {

                connection = new MySqlConnection(connectstr);
                MySqlCommand SelectCommand = connection.CreateCommand();
                connection.Open();
                SelectCommand.CommandText = query;
                SelectCommand.ExecuteNonQuery();
                
            }
            catch (Exception e3)
            {
                throw new Exception(e3.Message);
            }
            finally
            {
                if (connection != null) connection.Close();

            }
            
        }

        /// <summary>
        /// Sends only Added and Modified rows to the adapter, so deletions are never sent. A null
        /// from GetChanges means nothing changed, and the method returns without touching the
        /// database.
        /// </summary>
        public void UpdateDataSet(MySqlDataAdapter da, DataSet ds, string tbl)
        {
            DataSet chg = ds.GetChanges(DataRowState.Added | DataRowState.Modified);
            if (chg == null) return;
            if (chg.HasErrors) throw new Exception("Has Errors");
            da.Update(chg, tbl);
        }

        /// <summary>
        /// Returns a new DataSet holding one copy of the table, with invariant locale. DateTime
        /// columns are marked UTC so their values serialize as UTC.
        /// </summary>
        private DataSet SetUtcDateTime(DataTable sr)
        {
            DataSet ds = new DataSet();
            ds.Locale = System.Globalization.CultureInfo.InvariantCulture;

            // DateTimeMode can only be switched to Utc on a table that has no rows yet. So the
            // schema is cloned empty, the mode is set, and only then are the rows imported.
            DataTable workTable = sr.Clone();

            bool hasDate = false;
            foreach (DataColumn dataColumn in workTable.Columns)
            {
                if (dataColumn.DataType == Type.GetType("System.DateTime"))
                {
                    dataColumn.DateTimeMode = DataSetDateTime.Utc;
                    hasDate = true;
                }
            }

            if (hasDate)
            {
                foreach (DataRow row in sr.Rows)
                {
                    workTable.ImportRow(row);
                }
                ds.Tables.Add(workTable);
            }
            else
            {
                // With no DateTime columns nothing needs re-marking, and a plain copy keeps both
                // schema and data.
                ds.Tables.Add(sr.Copy());
            }

            return ds;
        }
    }
}
