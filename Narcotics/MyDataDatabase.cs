using System.Collections.Generic;
using System.Linq;
using SQLite;
using Xamarin.Forms;

namespace Narcotics
{
	public class MyDataDatabase
	{
		SQLiteConnection conn;

		public MyDataDatabase()
		{
			conn = DependencyService.Get<ISQLite>().GetConnection();

			// CreateTable leaves an existing MyData table as is, so building this class again
			// keeps saved rows.
			conn.CreateTable<MyData>();
		}

		public IEnumerable<MyData> GetMyData(string query)
		{
			return (conn.Query<MyData>(query)).ToList();
		}
		public string AddMyData(MyData service)
		{
			conn.Insert(service);
			return "success";
		}

		public string DeleteMyData()
		{
			// Deletes every MyData row; the query returns no rows, so its result is discarded.
			conn.Query<MyData>("delete from MyData");
			return "success";
		}
	}
}
