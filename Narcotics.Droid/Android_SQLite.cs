/*
 * Gives shared code, through the Xamarin.Forms DependencyService, a new SQLite connection to one
 * fixed database file on each call.
 */
using SQLite;
using System;
using Xamarin.Forms;
using System.IO;

[assembly: Dependency(typeof(Narcotics.Droid.Android_SQLite))]

namespace Narcotics.Droid
{
    public class Android_SQLite : ISQLite
    {
        public SQLiteConnection GetConnection()
        {
            var dbFileName = "Narcotics.sqlite";
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), dbFileName);
            // The true argument makes sqlite-net store DateTime values as ticks.
            return new SQLiteConnection(path, true);
        }
    }
}
