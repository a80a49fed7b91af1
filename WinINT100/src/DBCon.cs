/*
 * Runs single SQL statements against SQL Server, and each call opens its own connection from the
 * stored connection string and closes it before returning. Reads come back as a scalar string or a
 * DataTable. Inserts, deletes and updates run inside a local transaction that commits on success
 * and rolls back on error. UpdateValue builds its statement through Util.Update_Data from a
 * Hashtable of column values, while the other methods take finished SQL text.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

namespace WinINT100
{
	/// <summary>
	/// Summary description for DBCon.
	/// </summary>
	public class DBCon	
	{
		/// <summary>
		/// The constructor sets this connection string once, and every method uses it to create a
		/// fresh connection, so no connection stays open between calls.
		/// </summary>
		private string Connstr = string.Empty;
		
		public DBCon(string Connstring)
		{
			Connstr = Connstring;
		}

		//######################Returning String Value#############################

		public string Getstringvalue(string Query)
		{
			string strresult="";
			SqlConnection sqlConn=new SqlConnection(Connstr);
			using (sqlConn)
			{
				SqlCommand cmd = new SqlCommand();
				using (cmd)
				{
					//open connection
					sqlConn.Open();

					// 1.  create a command object 
					cmd.Connection = sqlConn;
					cmd.CommandText = Query;
					// Convert.ToString turns both a null result (no rows) and DBNull into an empty
					// string, so callers cannot tell an empty result from a missing one.
					strresult=Convert.ToString (cmd.ExecuteScalar());
					cmd.Dispose();
					sqlConn.Close();
				}
			}
			return strresult;
		}
		
		//######################Returning Datatable#############################
		public DataTable GetDatatable(string Query)
		{
			DataTable dttable=new DataTable();
			SqlConnection sqlConn=new SqlConnection(Connstr);
			using (sqlConn)
			{
				SqlCommand cmd = new SqlCommand();
				using (cmd)
				{
					//open connection
					sqlConn.Open();
					
					// 1.  create a command object
					cmd.Connection = sqlConn;
					cmd.CommandText = Query;
					SqlDataReader drreader=cmd.ExecuteReader();
					// Load reads every row and the column schema from the reader into the table,
					// so the table stays usable after the connection closes.
					dttable.Load(drreader);
					cmd.Dispose();
					sqlConn.Close();
				}
			}
			return dttable;
		}
		
		
		//######################Returning Query Status#############################
		public string InsertValue(string Query)
		{
			int Qrystatus=0;
			SqlConnection sqlConn=new SqlConnection(Connstr);
			using (sqlConn)
			{
				SqlCommand cmd = new SqlCommand();
				using (cmd)
				{
					//open connection
					sqlConn.Open();
					
					// 1.  create a command object
					cmd.Connection = sqlConn;
					// The transaction must be assigned to the command because the connection now
					// has a pending local transaction, and executing the command without it
					// throws.
					SqlTransaction transaction=sqlConn.BeginTransaction();
					cmd.Transaction=transaction;
					
					try		
						
					{
							cmd.CommandText=Query;
						Qrystatus =cmd.ExecuteNonQuery();
							transaction.Commit();
						cmd.Dispose();
						sqlConn.Close();

					}
						
					catch (Exception SqlExec)
					{
						transaction.Rollback();
						cmd.Dispose();
						sqlConn.Close();
						// Errors come back as exception text instead of a count, so a caller must
						// check whether the returned string is numeric; a one-row insert returns
						// "1".
						return SqlExec.ToString();
					}

				}
			}
			return Convert.ToString(Qrystatus);
		}

		//######################Returning Query Status#############################
		public string DeleteValue(string Query)
		{
			int Qrystatus=0;
			SqlConnection sqlConn=new SqlConnection(Connstr);
			using (sqlConn)
			{
				SqlCommand cmd = new SqlCommand();
				using (cmd)
				{
					//open connection
					sqlConn.Open();
					
					// 1.  create a command object
					cmd.Connection = sqlConn;
					SqlTransaction transaction=sqlConn.BeginTransaction();
					cmd.Transaction=transaction;
					
					try		
						
					{
						cmd.CommandText=Query;
						Qrystatus =cmd.ExecuteNonQuery();
						transaction.Commit();
						cmd.Dispose();
						sqlConn.Close();

					}
						
					catch (Exception SqlExec)
					{
						transaction.Rollback();
						cmd.Dispose();
						sqlConn.Close();
						return SqlExec.ToString();
					}

				}
			}
			return Convert.ToString(Qrystatus);
		}


		
		//######################Update Query #############################
		public string UpdateValue(string tableNm,Hashtable hstable,string where)
		{
			int iRetVal=0;
			string strQry="";
			SqlConnection sqlConn=new SqlConnection(Connstr);
			using (sqlConn)
			{
				SqlCommand cmd = new SqlCommand();
				using (cmd)
				{
					//open connection
					sqlConn.Open();
					
					// 1.  create a command object
					cmd.Connection = sqlConn;
					SqlTransaction transaction=sqlConn.BeginTransaction();
					cmd.Transaction=transaction;
					
					try		
						
					{
						// The SET list comes from the Hashtable, where keys starting with # are
						// written unquoted, and the where text is appended exactly as given.
						strQry=Util.Update_Data(tableNm,hstable,where);
						cmd.CommandText=strQry;
						iRetVal=cmd.ExecuteNonQuery();
						transaction.Commit();
						cmd.Dispose();
						sqlConn.Close();

					}
						
					catch (Exception goofed)
					{
						transaction.Rollback();
						cmd.Dispose();
						sqlConn.Close();
						// Unlike InsertValue and DeleteValue, this method rethrows failures after
						// the rollback instead of returning them as text.
						throw goofed;
					}

				}
			}
			return Convert.ToString(iRetVal);
		}
	}
	
}
