/*
 * Runs one Library.Book table through every data operation against a SQL Server named on the
 * command line, printing each result. It first creates the table over a plain connection, then
 * creates, gets, updates, lists, marks deleted and back, and deletes books. The table must not
 * exist yet, because CREATE TABLE throws otherwise and ends the run. The values traced below
 * assume that fresh table.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

using MzDataAccess;
using MzDataAccessSqlServer;

namespace Example
{
    public static class Program
    {
        // dotnet run --project example -- <server> <port>
        public static void Main(
            string[] args)
        {
            SqlServerDatabase database = SqlServerDatabaseContext.Instance.Database;
            // Logs in with fixed sa credentials to schema Library. args[0] is the server and
            // args[1] the port, so fewer than two arguments or a non-numeric port throw before any
            // connection is made.
            Console.WriteLine("Init: " + database.Init("sa", "password", args[0], "Library", "", int.Parse(args[1])));
            Console.WriteLine("Type: " + database.GetDatabaseType() + ", schema: " + database.GetDatabaseSchemaName());

            using (SqlConnection connection = new SqlConnection(database.GetDatabaseConnectionString()))
            {
                connection.Open();
                // Besides Book's five properties the table has a Deleted column, not null with
                // default '0', that no Book property fills. Lent is CHAR(1), matching the "1" or
                // "0" strings DataHelper makes for bools.
                new SqlCommand("CREATE TABLE Library.Book (Id INT IDENTITY(1,1) PRIMARY KEY, Title NVARCHAR(100), " +
                    "Pages INT, Lent CHAR(1), Shelf INT, Deleted CHAR(1) NOT NULL DEFAULT '0')", connection).ExecuteNonQuery();
            }

            SqlServerData<Book> books = new SqlServerData<Book>();
            int dune = books.Create(new Book { Title = "Dune", Pages = 412, Lent = true, Shelf = Shelf.Fiction });
            int cosmos = books.Create(new Book { Title = "Cosmos", Pages = 365, Shelf = Shelf.Science });
            int panic = books.Create(new Book { Title = "Don't Panic", Pages = 208, Shelf = Shelf.Fiction });
            Console.WriteLine("Create: " + dune + ", " + cosmos + ", " + panic);
            Console.WriteLine("Get " + panic + ": " + books.Get(panic));

            Console.WriteLine("Update " + cosmos + ": " + books.Update(cosmos,
                new Book { Title = "Cosmos", Pages = 396, Lent = true, Shelf = Shelf.Science }));
            Console.WriteLine("Get " + cosmos + ": " + books.Get(cosmos));

            Print("List where Shelf = Fiction", books.List(new DataWhereFilter("Shelf", Shelf.Fiction)));
            Print("List like Title 'D%'", books.List(likeFilter: new DataLikeFilter("Title", "D%")));
            Print("List order by Pages DESC", books.List(orderByFilter: new DataOrderByFilter("Pages", true)));
            // Sorted by Title the rows are Cosmos, Don't Panic, Dune. Starting at record 0 with 2
            // records gives Cosmos and Don't Panic, and starting at record 2 gives Dune alone.
            Print("List order by Title, page 2 from record 0", books.List(null, null, new DataOrderByFilter("Title"), 0, 2));
            Print("List order by Title, page 2 from record 2", books.List(null, null, new DataOrderByFilter("Title"), 2, 2));

            Console.WriteLine("MarkDeleted " + dune + ": " + books.MarkDeleted(dune));
            // The marked row is hidden from Get. As the tests show, Get then returns an object
            // with Id 0 rather than null.
            Console.WriteLine("Get " + dune + ": " + books.Get(dune));
            // The plain count leaves out marked rows and the count with true includes them. Here
            // that gives 2 and 3, then 3 and 3 after MarkUndeleted.
            Console.WriteLine("Count: " + books.GetRecordCount() + ", with deleted: " + books.GetRecordCount(true));
            Console.WriteLine("MarkUndeleted " + dune + ": " + books.MarkUndeleted(dune));
            Console.WriteLine("Count: " + books.GetRecordCount() + ", with deleted: " + books.GetRecordCount(true));

            Console.WriteLine("Delete " + panic + ": " + books.Delete(panic));
            Console.WriteLine("Count: " + books.GetRecordCount() + ", with deleted: " + books.GetRecordCount(true));
            Print("List", books.List());
        }

        /// <summary>
        /// Prints the heading, then each book indented by two spaces. An empty list prints the
        /// heading alone.
        /// </summary>
        private static void Print(
            string job,
            List<Book> books)
        {
            Console.WriteLine(job + ":");
            foreach (Book book in books)
            {
                Console.WriteLine("  " + book);
            }
        }
    }
}
