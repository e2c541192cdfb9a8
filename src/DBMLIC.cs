/*
 * Keeps one shared SQLite connection to a password-protected file next to the executable and reads
 * a licence record from its History1 table. Connection must run first: it builds the connection
 * and command, then opens, loads and closes to fill dt_Setuplic. ExecuteMethod and SelectMethod
 * report errors through DBM.Box_error instead of throwing, so a failed query leaves no effect or
 * returns an empty table. verify_lic requires exactly one row, copies its columns into DBM's
 * static fields, and ends the process when the row count is wrong or a step throws.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using System.Data.SQLite;


namespace ImageConverter
{
   public class DBMLIC
    {
        public static SQLiteConnection conlic                       = new SQLiteConnection();
        public static DataTable dt_Setuplic                         = new DataTable();
        public static SQLiteCommand scomlic                         = new SQLiteCommand();
        public static string ysko                                    = "Migra";
        public static long yiko                                      = 527;
        public static string Client_Server                           = "";
        public static DataView DV_user_Rights                        = new DataView();
        public static string cmplic = "";


        public static void Connection()
        {
            string computername = SystemInformation.ComputerName.Trim();
            // The path is tied to Application.StartupPath, so the file must sit in the program
            // folder, and the Password key makes System.Data.SQLite open it as an encrypted
            // database.
            conlic = new SQLiteConnection("data source=" + Application.StartupPath + @"\Alpha_Image_Resizer.dat" + ";Password=" + "<database-password>" + "");
            scomlic = new SQLiteCommand(conlic);
            Main_Open();
            dt_Setuplic = SelectMethod("select * from history1");
            Main_Close();
        }



        /// <summary>
        /// Opening and closing act only on the matching state, so repeated calls change nothing.
        /// </summary>
        public static void Main_Open()
        {
            if (conlic.State == ConnectionState.Closed)
            {
                conlic.Open();
            }
        }
        public static void Main_Close()
        {
            if (conlic.State == ConnectionState.Open)
            {
                conlic.Close();
            }
        }

        /// <summary>
        /// Opens the connection if needed, runs qry as a non-query and closes it again; an
        /// exception is shown as a dialog and is not rethrown.
        /// </summary>
        public static void ExecuteMethod(string qry)
        {
            try

            {
                Main_Open();
                scomlic = new SQLiteCommand(qry, conlic);
                scomlic.ExecuteNonQuery();
                Main_Close();

            }
            catch (Exception ex)
            {
                DBM.Box_error("System Error :" + ex.Message);
            }
        }

        /// <summary>
        /// SQLiteDataAdapter opens a closed connection for the fill and restores its state
        /// afterwards, so this works without Main_Open; on failure the returned table is empty
        /// rather than null.
        /// </summary>
        public static DataTable SelectMethod(string qry)
        {
            DataTable dt_Fetch_T = new DataTable();

            try
            {
                SQLiteDataAdapter adp = new SQLiteDataAdapter(qry, conlic);
                adp.Fill(dt_Fetch_T);

            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("no such table: History1"))
                    DBM.Box_error("DB002 Activation Problem");
                else
                    DBM.Box_error("DB002 " + ex.Message);
            }
            return dt_Fetch_T;
        }


        /// <summary>
        /// Returns one more than the largest value, found by sorting descending and reading the
        /// first row; e.g. values 3, 7 and 5 give 8, and an empty table gives 1.
        /// </summary>
        public static long GetLastID(string Tablename, string ColumnName)
        {
            long lastid = 1;
            DataTable dt = SelectMethod("select " + ColumnName + " from " + Tablename + " order by " + ColumnName + " desc");
            if (dt.Rows.Count > 0)
            {
                lastid = Convert.ToInt64(dt.Rows[0][0]) + 1;
            }
            return lastid;
        }

        public static void verify_lic()
        {
            try
            {
                Main_Open();
                dt_Setuplic = SelectMethod("Select * from History1");
                // Zero rows or several rows both count as invalid: the record is marked Fail and
                // the process exits.
                if (dt_Setuplic.Rows.Count != 1)
                {
                    DBM.Box_error("Error Ac 1\r\nPl. contact Support Team");
                    ExecuteMethod("update History1 set Status = 'Fail'");
                    Environment.Exit(0);

                }
                // The support text must parse with Convert.ToDateTime under the current culture; a
                // value that doesn't parse throws, and the catch then exits.
                DBM.crm_Service_dt = Convert.ToDateTime(dt_Setuplic.Rows[0]["support"].ToString().Trim());
                DBM.crm_Head = dt_Setuplic.Rows[0]["stoplic1"].ToString().Trim();
                DBM.crm_DealerName = dt_Setuplic.Rows[0]["dealername"].ToString().Trim();
                DBM.crm_DealerSales = dt_Setuplic.Rows[0]["dealersales"].ToString().Trim();
               
                DBM.crm_SupportDetail = dt_Setuplic.Rows[0]["supportdetail"].ToString().Trim();
                DBM.crm_cmpid = dt_Setuplic.Rows[0]["Crm_id1"].ToString().Trim();
                DBM.crm_Product = dt_Setuplic.Rows[0]["p1"].ToString().Trim();

            }
            catch 
            {
                // Any exception, such as a missing column, closes the connection and exits with
                // code 0 without showing a message.
                Main_Close();
                Environment.Exit(0);
            }
        }

     
        
    }
}
