/*
 * Keeps the user's license answer in a local SQLite table, using a connection from the platform's
 * ISQLite dependency service. The constructor opens the connection and creates the EULA table
 * before any method queries it, and callers pass raw SQL text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using SQLite;

namespace Narcotics
{
    public class EULA
    {
        [PrimaryKey, AutoIncrement]
        public int IDs { get; set; }
        public string ButtonValue { get; set; }
    }
    public class EULADatabase
    {
        SQLiteConnection conn;
        public EULADatabase()
        {
            conn = DependencyService.Get<ISQLite>().GetConnection();
            conn.CreateTable<EULA>();
        }
        public IEnumerable<EULA> GetEULA(string query)
        {
            return (from t in conn.Query<EULA>(query) select t).ToList();
        }
        public String AddEULA(EULA service)
        {
            conn.Insert(service);
            return "success";
        }
        public String DeleteEULA()
        {
            // Clears every stored answer and returns the same text whatever happens.
            conn.Query<EULA>("delete from EULA");
            return "success";
        }
        public String CustomEULA(string query)
        {
            conn.Query<EULA>(query);
            return "success";
        }
    }
}
