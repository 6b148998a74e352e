/*
 * Builds chart data from graph definitions stored in the graph table on a caller-supplied, already
 * open connection. LoadGraphSettings lists the active definitions. The four chart methods each
 * look up a definition by title and take the SQL text from its fourth column. They replace
 * {startDate} and {endDate} with the escaped date strings, run that text on the same command, and
 * shape the rows. A connection allows one open reader at a time, so each reader is closed before
 * the command runs again, and again in finally. GetNedBankTable is separate: it lists transactions
 * and adds each one's infringement count.
 */
using Model;
using MySql.Data;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;

namespace Services
{
    public static class GraphService
    {
		/// <summary>
		/// Returns one Graph for each row with blnActive = 1, in the order the reader yields them,
		/// with strGraphData mapped to GraphQuery. When no row is active, the list is empty.
		/// </summary>
		public static List<Graph> LoadGraphSettings(MySqlConnection con)
		{
			MySqlDataReader dataReader = null;
			List<Graph> charts = new List<Graph>();
			string statement = "";
			try
			{
				statement = "SELECT * FROM graph WHERE blnActive = 1";
				using var cmd = new MySqlCommand();
				cmd.Connection = con;
				cmd.CommandText = statement;
				cmd.ExecuteNonQuery();
				dataReader = cmd.ExecuteReader();

				if (dataReader.HasRows)
				{
					while (dataReader.Read())
					{
						charts.Add(
								new Graph
								{
									GraphType = dataReader["strGraphType"].ToString(),
									GraphTitle = dataReader["strGraphTitle"].ToString(),
									GraphQuery = dataReader["strGraphData"].ToString(),
									GraphX = dataReader["strXColumn"].ToString(),
									GraphY = dataReader["strYColumn"].ToString()
								}
							      );
					}
				}
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				dataReader?.Close();
			}

			return charts;
		}

		/// <summary>
		/// Returns one ExpandoObject per row of the stored query for the title, with each column
		/// value turned into its string (DBNull becomes ""). If either date is missing, it returns
		/// an empty list without touching the database. An unknown title also yields an empty list,
		/// and invalid dates end in an InvalidDataException.
		/// </summary>
		public static List<object> GetPieChart(MySqlConnection con, string title, string startDate = null, string endDate = null)
		{
			string statement = "db::PieChart";
			MySqlDataReader dataReader = null;
			// A null from CleanInput becomes "", so the @title parameter below is never null.
			string cleanTitle = classes.Helper.CleanInput(title) ?? "";
			List<object> data = new List<object>();

			string argument = "";
			Dictionary<string, string> dataRow = new Dictionary<string, string>();
			Exception Ex = null;

			try
			{
				using var cmd = new MySqlCommand();
				if (!string.IsNullOrEmpty(startDate) && !string.IsNullOrEmpty(endDate))
				{
					var sd = classes.Helper.IsValidDate(startDate);
					var ed = classes.Helper.IsValidDate(endDate);

					if (sd && ed)
					{
						cmd.Connection = con;
						statement = "SELECT * FROM graph WHERE strGraphTitle = @title";
						cmd.CommandText = statement;
						cmd.Parameters.AddWithValue("@title", cleanTitle);
						cmd.ExecuteNonQuery();
						dataReader = cmd.ExecuteReader();

						if (dataReader.HasRows)
						{
							while (dataReader.Read())
							{
								// If several rows share the title, the last one read supplies the
								// query; ordinal 3 is the graph table's fourth column.
								argument = dataReader.GetString(3);
							}
							// These are plain text replacements, so the stored SQL must supply any
							// quotes around {startDate} and {endDate}. Only the date strings
							// themselves are escaped.
							argument = argument.Replace("{startDate}", MySqlHelper.EscapeString(startDate));
							argument = argument.Replace("{endDate}", MySqlHelper.EscapeString(endDate));
							// The lookup reader has to close before the command runs again.
							// Clearing the parameters makes the stored query run with none.
							dataReader.Close();
							cmd.Parameters.Clear();
							cmd.CommandText = argument;
							cmd.ExecuteNonQuery();
						}
					}
					else
					{
						// Nothing is thrown yet. Because cmd has no connection here, the
						// ExecuteReader below fails, and the catch block rethrows this exception
						// in its place.
						Ex = new InvalidDataException("Invalid Dates supplied");
					}
				}
				else
				{
					// Without both dates no query is set, so there are no rows.
					return data;
				}

				// Still open when no graph row matched the title.
				dataReader?.Close();
				// When the title matched, this runs the stored query. When it did not, CommandText
				// is still the title lookup with its parameter, which again returns no rows, so
				// data stays empty.
				dataReader = cmd.ExecuteReader();
				if (dataReader.HasRows)
				{
					var num = dataReader.FieldCount;
					while (dataReader.Read())
					{
						for (int i = 0; i < num; i++)
						{
							// Dictionary.Add throws if the result has two columns with the same
							// name, for example an id column selected from each of two joined
							// tables.
							dataRow.Add(
									dataReader.GetName(i),
									dataReader.GetValue(i).ToString()
								   );
						}
 
						// Each row becomes an ExpandoObject, so callers can read it as a dynamic
						// object with one property per column.
						IDictionary<string, object> dataRowObject = new ExpandoObject();
						foreach (var item in dataRow)
						{
							dataRowObject.Add(item.Key, item.Value);
						}

						// Clearing the dictionary here stops the next row's Add calls from hitting
						// keys left over from this row.
						dataRow.Clear();

						data.Add(dataRowObject);
						dataRowObject = null;
					}
				}
			}
			catch (Exception e)
			{
				// Ex is set only for invalid dates. In that case the failure caught here comes
				// from the connectionless command, and the date error replaces it.
				if (Ex != null)
				{
					throw Ex;
				}

				throw e;
			}
			finally
			{
				dataReader?.Close();
			}

			return data;
		}

		/// <summary>
		/// Shapes rows the same way as GetPieChart, with three differences. Missing or invalid
		/// dates both return an empty list without querying, and the title is used without
		/// CleanInput. Any failure is replaced by a plain Exception naming the graph title, and the
		/// original is not attached as its inner exception.
		/// </summary>
		public static List<object> GetTable(MySqlConnection con, string graphTitle, string startDate = null, string endDate = null)
		{
			string statement = "db::TablePayments ";
			MySqlDataReader dataReader = null;
			string argument = "";
			List<object> data = new List<object>();
			Dictionary<string, string> dataRow = new Dictionary<string, string>();

			try
			{
				using var cmd = new MySqlCommand();

				if (!string.IsNullOrEmpty(startDate) &&
					!string.IsNullOrEmpty(endDate) &&
					classes.Helper.IsValidDate(startDate) &&
					classes.Helper.IsValidDate(endDate))
				{
					cmd.Connection = con;
					statement = "SELECT * FROM graph WHERE strGraphTitle = @title";
					cmd.CommandText = statement;
					cmd.Parameters.AddWithValue("@title", graphTitle);
					cmd.ExecuteNonQuery();
					dataReader = cmd.ExecuteReader();

					if (dataReader.HasRows)
					{
						while (dataReader.Read())
						{
							argument = dataReader.GetString(3);
						}
						argument = argument.Replace("{startDate}", MySqlHelper.EscapeString(startDate));
						argument = argument.Replace("{endDate}", MySqlHelper.EscapeString(endDate));
						dataReader.Close();
						cmd.Parameters.Clear();
						cmd.CommandText = argument;
						cmd.ExecuteNonQuery();
					}

					// Still open when no graph row matched the title.
					dataReader.Close();
					// Runs the stored query, or reruns the unmatched title lookup, which returns
					// no rows.
					dataReader = cmd.ExecuteReader();
					if (dataReader.HasRows)
					{
						var num = dataReader.FieldCount;
						while (dataReader.Read())
						{
							for(int i = 0; i < num; i++)
							{
								dataRow.Add(
										dataReader.GetName(i),
										dataReader.GetValue(i).ToString()
									   );
							}

							IDictionary<string, object> dataRowObject = new ExpandoObject();
							foreach (var item in dataRow)
							{
								dataRowObject.Add(item.Key, item.Value);
							}

							dataRow.Clear();

							data.Add(dataRowObject);
							dataRowObject = null;
						}
					}
				}

				return data;
			}
			catch (Exception)
			{
				throw new Exception("Error occurred while generating " + graphTitle);
			}
			finally
			{
				dataReader?.Close();
			}
		}

		/// <summary>
		/// Builds the same list of ExpandoObjects as GetPieChart, using graph.GraphTitle after
		/// CleanInput. The return type is object, but the value returned is always that list.
		/// Missing dates give an empty list, and invalid dates throw "Invalid dates entered"
		/// straight away.
		/// </summary>
		public static object BarGraphFamily(MySqlConnection con, Model.Graph graph, string startDate = null, string endDate = null)
		{
			string statement = "db::BarGraphFamily";
			MySqlDataReader dataReader = null;

			string cleanTitle = classes.Helper.CleanInput(graph.GraphTitle) ?? "";
			List<object> data = new List<object>();
			Exception Ex = null;
			string argument = "";
			Dictionary<string, string> dataRow = new Dictionary<string, string>();

			try
			{
				using var cmd = new MySqlCommand();
				if (!string.IsNullOrEmpty(startDate) && !string.IsNullOrEmpty(endDate))
				{
					var sd = classes.Helper.IsValidDate(startDate);
					var ed = classes.Helper.IsValidDate(endDate);

					if (sd && ed)
					{
						cmd.Connection = con;
						statement = "SELECT * FROM graph WHERE strGraphTitle = @title";
						cmd.CommandText = statement;
						cmd.Parameters.AddWithValue("@title", cleanTitle);
						cmd.ExecuteNonQuery();
						dataReader = cmd.ExecuteReader();

						if (dataReader.HasRows)
						{
							while (dataReader.Read())
							{
								argument = dataReader.GetString(3);
							}
							argument = argument.Replace("{startDate}", MySqlHelper.EscapeString(startDate));
							argument = argument.Replace("{endDate}", MySqlHelper.EscapeString(endDate));
							dataReader.Close();
							cmd.Parameters.Clear();
							cmd.CommandText = argument;
							cmd.ExecuteNonQuery();
						}

						// Still open when no graph row matched the title.
						dataReader.Close();
						dataReader = cmd.ExecuteReader();

						if (dataReader.HasRows)
						{
							while (dataReader.Read())
							{
								// FieldCount is read on every row here, but it stays the same for
								// all rows of one result.
								var num = dataReader.FieldCount;
								for (int i = 0; i < num; i++)
								{
									dataRow.Add(
										dataReader.GetName(i),
										dataReader.GetValue(i).ToString()
									   );
								}

								IDictionary<string, object> dataRowObject = new ExpandoObject();
								foreach (var item in dataRow)
								{
									dataRowObject.Add(item.Key, item.Value);
								}

								dataRow.Clear();

								data.Add(dataRowObject);
								dataRowObject = null;
							}
						}

					}
					else
					{
						// Raised here and rethrown as it is from the catch block.
						Ex = new Exception("Invalid dates entered");
						throw Ex;
					}
				}

				return data;
			}
			catch (Exception e)
			{
				if (Ex != null)
				{
					throw Ex;
				}

				throw e;
			}
			finally
			{
				dataReader?.Close();
			}
		}

		/// <summary>
		/// Returns either an int or a Dictionary&lt;string,string&gt;, so callers must check which
		/// one they got. With a one-column result it returns the last row's first column, so a
		/// stored COUNT yielding 17 returns 17. With more columns, each row maps its second
		/// column's text to its first column's: rows (5, Paid) and (3, Failed) give {Paid: "5",
		/// Failed: "3"}. Missing dates or an empty result give 0.
		/// </summary>
		public static object TotalCounter(MySqlConnection con, string title, string startDate = null, string endDate = null)
		{
			string statement = "";
			Exception ex = null;
			MySqlDataReader dataReader = null;
			int intValue = 0;
			string cleanTitle = classes.Helper.CleanInput(title);
			Dictionary<string, string> dataRow = new Dictionary<string, string>();
			string argument = "";

			try
			{
				using var cmd = new MySqlCommand();
				if (!string.IsNullOrEmpty(startDate) && !string.IsNullOrEmpty(endDate))
				{
					// Only this method passes the dates through CleanInput before validating them,
					// so the cleaned strings are the ones escaped into the query.
					startDate = classes.Helper.CleanInput(startDate);
					endDate = classes.Helper.CleanInput(endDate);
					var sd = classes.Helper.IsValidDate(startDate);
					var ed = classes.Helper.IsValidDate(endDate);

					if (sd && ed)
					{
						cmd.Connection = con;
						statement = "SELECT * FROM graph WHERE strGraphTitle = @title";
						cmd.CommandText = statement;
						cmd.Parameters.AddWithValue("@title", cleanTitle);
						cmd.ExecuteNonQuery();
						dataReader = cmd.ExecuteReader();

						if (dataReader.HasRows)
						{
							while (dataReader.Read())
							{
								argument = dataReader.GetString(3);
							}
							argument = argument.Replace("{startDate}", MySqlHelper.EscapeString(startDate));
							argument = argument.Replace("{endDate}", MySqlHelper.EscapeString(endDate));
							dataReader.Close();
							cmd.Parameters.Clear();
							cmd.CommandText = argument;
							cmd.ExecuteNonQuery();
						}
					}
					else
					{
						// As in GetPieChart, the connectionless ExecuteReader below fails, and the
						// catch block rethrows this exception.
						ex = new Exception("Invalid dates entered");
					}
				}
				else
				{
					// Without both dates no query is set, so there are no rows.
					return intValue;
				}

				// Still open when no graph row matched the title.
				dataReader?.Close();
				dataReader = cmd.ExecuteReader();
				var num = dataReader.FieldCount;
				if (dataReader.HasRows)
				{
					while (dataReader.Read())
					{
						// This runs on every row, even when there are several columns, so the
						// first column must always be readable as an int. intValue ends up holding
						// the last row's value.
						intValue = dataReader.GetInt32(0);

						if (num > 1)
						{
							// A label repeated in the second column makes Add throw.
							dataRow.Add(dataReader.GetValue(1).ToString(),
								dataReader.GetValue(0).ToString()
								);
						}
					}

					if (dataRow.Count > 0)
					{
						return dataRow;
					}
				}

			}
			catch (Exception e)
			{
				if (ex != null)
				{
					throw ex;
				}
				
				throw e;
			}
			finally
			{
				dataReader?.Close();
			}

			return intValue;
		}

		/// <summary>
		/// Lists every transaction row with strAmount converted to double and both dates as the
		/// text of their column values. It then counts each transaction's infringement rows, using
		/// one extra query per transaction. An empty table gives an empty list.
		/// </summary>
		public static List<NedbankTransaction> GetNedBankTable(MySqlConnection con)
		{
			string statement = "";
			MySqlDataReader dataReader = null;
			List<NedbankTransaction> Transactions = new List<NedbankTransaction>();

			try
			{
				statement = @"SELECT transaction.TransactionID, transaction.refPaymentProviderID, transaction.strAmount, transaction.strRecieptNumber, transaction.strStatus, transaction.dtPaid, " +
					" transaction.dtLastEdit FROM transaction";
				using var cmd = new MySqlCommand();
				cmd.Connection = con;
				cmd.CommandText = statement;
				cmd.ExecuteNonQuery();
				dataReader = cmd.ExecuteReader();

				if (dataReader.HasRows)
				{
					while (dataReader.Read())
					{
						Transactions.Add(new NedbankTransaction
						{
							TransactionID = Convert.ToInt32(dataReader["TransactionID"]),
							iVeri_TX_ID = dataReader["refPaymentProviderID"].ToString(),
							Amount = Convert.ToDouble(dataReader["strAmount"]),
							Receipt_Number = dataReader["strRecieptNumber"].ToString(),
							Status = dataReader["strStatus"].ToString(),
							Date_Received = dataReader["dtPaid"].ToString(),
							Date_Response = dataReader["dtLastEdit"].ToString(),
							Number_of_Infringements = Convert.ToInt32(dataReader["TransactionID"])
						});
					}
					// This reader must close before the count queries start, because the
					// connection holds only one open reader at a time.
					dataReader.Close();

					foreach (var transaction in Transactions)
					{
						// COUNT with no GROUP BY always returns exactly one row, so every
						// transaction gets a count, 0 when it has no infringements.
						statement = string.Format("SELECT COUNT(InfringementID) from infringement WHERE refTrasactionID = {0}", transaction.TransactionID);
						cmd.CommandText = statement;
						cmd.ExecuteNonQuery();

						dataReader = cmd.ExecuteReader();
						if (dataReader.HasRows)
						{
							while (dataReader.Read())
							{
								transaction.Number_of_Infringements = dataReader.GetInt32(0);
							}
							dataReader.Close();
						}
					}

					return Transactions;
				}
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				dataReader?.Close();
			}

			return Transactions;
		}
	}
}
