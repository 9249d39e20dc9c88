/*
 * Records the search terms users enter and returns earlier terms that start with a typed prefix,
 * all through one qi_SearchedTerms table scoped by a function module ID. SaveTerm counts the rows
 * that match the exact term and module, then either bumps the search count and last-search date of
 * those rows or inserts a new row whose Stem column holds the term's Czech aggressive-stemmer
 * tokens. GetTerms reads the same table by prefix, most-searched first. Each query opens and
 * closes its own connection from PortalController.Settings.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Czech;
using System.IO;
using Lucene.Net.Analysis.TokenAttributes;

namespace FENDANIA.Portal
{
    public class Autocomplete
    {
         /// <summary>
         /// Upserts a term per module: the count query decides between update and insert, and each
         /// step runs on its own connection.
         /// </summary>
         public void SaveTerm(string keywords, int functionModule)
        {
            bool exist = false;

            using (SqlConnection con = new SqlConnection(PortalController.Settings.ConnectionString))
            {
                // The schema setting is glued straight onto the table name, so it must hold its
                // own trailing separator (for example "dbo.") or be empty.
                string sqlQuery = String.Format("SELECT COUNT(*) FROM {0}qi_SearchedTerms WHERE Term = @Term AND FunctionModuleID = {1} ", PortalController.Settings.DBSchema, functionModule);
                using (SqlCommand com = new SqlCommand(sqlQuery, con))
                {
                    com.Parameters.AddWithValue("@Term", keywords ?? "");

                    con.Open();

                    int queryResult = (int)com.ExecuteScalar();

                    if (queryResult > 0)
                    {
                        exist = true;
                    }

                    if (queryResult < 0)
                        Console.WriteLine("Error occured during reading from Database!");
                }
            }

            // A count above zero means the term already has a row for this module, so only its
            // counters change and the stored Stem is kept.
            if (exist) // record with term already exist, update searchcount
            {
                using (SqlConnection con = new SqlConnection(PortalController.Settings.ConnectionString))
                {
                    string sqlQuery = "UPDATE " + PortalController.Settings.DBSchema + "qi_SearchedTerms SET SearchCount = SearchCount + 1, LastSearchDate = GETDATE() " +
                    String.Format("WHERE Term = @Term AND FunctionModuleID = {0} ", functionModule);

                    using (SqlCommand com = new SqlCommand(sqlQuery, con))
                    {
                        com.Parameters.AddWithValue("@Term", keywords ?? "");

                        con.Open();

                        int queryResult = com.ExecuteNonQuery();

                        if (queryResult < 0)
                            Console.WriteLine("Error occured during reading from Database!");
                    }
                }
            }
            else
            {
                // Stemming runs only on first insert, because later searches of the same term
                // reuse the existing row.
                List<string> stem = new List<string>();

                var analyzer = new CzechAnalyzer();
                analyzer.UseAgressiveStemmer = true;
               
                // Unlike the two lookups, which map null to an empty string, this path hands
                // keywords to StringReader, which throws on null.
                TokenStream tokenStream = analyzer.GetTokenStream(null, new StringReader(keywords));
                tokenStream.Reset(); // must be called

                while (tokenStream.IncrementToken())
                {
                    try 
                    {                  
                        // A token whose text cannot be read is skipped by the empty catch, so Stem
                        // may hold fewer tokens than the analyzer produced.
                        string stemmed = tokenStream.GetAttribute<ICharTermAttribute>().ToString();
                        stem.Add(stemmed);
                    }
                    catch { }
                }

                // Tokens are stored comma-joined; a term that yields two tokens a and b becomes
                // "a,b", and one that yields none becomes an empty string.
                string stemToStirng = String.Join(",", stem);

                using (SqlConnection con = new SqlConnection(PortalController.Settings.ConnectionString))
                {
                    string sqlQuery = "INSERT INTO " + PortalController.Settings.DBSchema + "qi_SearchedTerms (Term, Stem, SearchCount, FunctionModuleID, LastSearchDate) VALUES (@Term, @Stem, @SearchCount, @FunctionModuleID, @LastSearchDate)";

                    using (SqlCommand com = new SqlCommand(sqlQuery, con))
                    {

                        com.Parameters.AddWithValue("@Term", keywords);
                        com.Parameters.AddWithValue("@Stem", stemToStirng);
                        com.Parameters.AddWithValue("@SearchCount", "1");
                        com.Parameters.AddWithValue("@FunctionModuleID", functionModule);
                        com.Parameters.AddWithValue("@LastSearchDate", DateTime.Now);

                        con.Open();

                        int queryResult = com.ExecuteNonQuery();

                        if (queryResult < 0)
                            Console.WriteLine("Error inserting data into Database!");
                    }
                }
            }
        }


        /// <summary>
        /// Returns terms beginning with keywords, because LIKE appends '%' to the parameter; -1000
        /// is the sentinel for all modules.
        /// </summary>
        public List<string> GetTerms(string keywords, int functionModule = -1000)
        {
            var sql1 = "";
            // The filter text is used only by the single-module query built below.
            if (functionModule != -1000)
                sql1 = String.Format(" AND FunctionModuleID = ({0}) ", functionModule); 

            
            List<string> matchingTerms = new List<string>();
          
                string sqlQuery = "";

                using (SqlConnection con = new SqlConnection(PortalController.Settings.ConnectionString))
                {
                    // Without a module filter, rows are grouped by term and their counts summed,
                    // so "abc" saved with counts 3 and 4 under two modules comes back once, ranked
                    // by 7.
                    if (functionModule != -1000)
                        sqlQuery = "SELECT Term FROM " + PortalController.Settings.DBSchema + "qi_SearchedTerms "
                                              + "WHERE Term LIKE @Term + '%' " + sql1
                                              + "ORDER BY SearchCount DESC";
                    else
                        sqlQuery = "SELECT Term, SUM(SearchCount) sc FROM " + PortalController.Settings.DBSchema + "qi_SearchedTerms "
                                              + "WHERE Term LIKE @Term + '%' "
                                              + "GROUP BY Term "
                                              + "ORDER BY sc DESC";

                    using (SqlCommand com = new SqlCommand(sqlQuery, con))
                    {
                        com.Parameters.AddWithValue("@Term", keywords ?? "");

                        con.Open();

                        SqlDataReader reader = com.ExecuteReader();

                        while (reader.Read())
                        {
                            // Column 0 is Term in both query shapes, so one read works for either
                            // branch.
                            matchingTerms.Add(reader.GetString(0));
                        }

                        reader.Close();
                    }
                }                         
            return matchingTerms;
            }
        }
    }
