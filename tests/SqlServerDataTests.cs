/*
 * Drives SqlServerData<T> through every operation against an in-process server on a free local
 * port. The static constructor starts that server once, sets up the shared database settings for
 * schema Test and creates the Test.Person, Test.Pet and Test.Tag tables, so all tests share those
 * tables and their rows. Rows from other tests pile up in Test.Person, so its tests compare counts
 * before and after or use their own ids. Only the list test writes Test.Pet, so its expected lists
 * are exact.
 */
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Sockets;

using MzDataAccess;
using MzDataAccessSqlServer;
using Stubs;
using Xunit;

namespace Tests
{
    // Every test goes through SqlServerDatabaseContext and SqlServerData<T> to the SQL Server stand-in.
    public class SqlServerDataTests
    {
        static SqlServerDataTests()
        {
            // Port 0 lets the system pick a free port. Server.Port reads back the one chosen for
            // Init and for the connection string check.
            Server = new SqlServerStandIn(0);
            SqlServerDatabaseContext.Instance.Database.Init("sa", "pw", "127.0.0.1", "Test", "", Server.Port);
            using (SqlConnection connection = new SqlConnection(
                SqlServerDatabaseContext.Instance.Database.GetDatabaseConnectionString()))
            {
                connection.Open();
                foreach (string table in new[] { "Person", "Pet", "Tag" })
                {
                    // Tag's table gets the same columns, though the Tag class has only Name and
                    // Id.
                    new SqlCommand("CREATE TABLE Test." + table + " (Id INT IDENTITY(1,1) PRIMARY KEY, Name NVARCHAR(50), " +
                        "Age INT, Active CHAR(1), Kind INT, Deleted CHAR(1) NOT NULL DEFAULT '0')", connection).ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public void InitConnectsAndKeepsTheConnection()
        {
            SqlServerDatabase database = SqlServerDatabaseContext.Instance.Database;
            Assert.True(database.Init("sa", "pw", "127.0.0.1", "Test", "", Server.Port));
            Assert.Equal(DatabaseTypes.DATABASE_TYPE_SQLSERVER, database.GetDatabaseType());
            Assert.Equal("Test", database.GetDatabaseSchemaName());
            // Checks only that the connection string names the server and port in host,port form.
            Assert.Contains("Data Source=127.0.0.1," + Server.Port, database.GetDatabaseConnectionString());
        }

        [Fact]
        public void CreateThenGetReadsEveryProperty()
        {
            // The quote in O'Brien checks that a name with a single quote survives the round trip.
            int id = People.Create(new Person { Name = "O'Brien", Age = 42, Active = true, Kind = Kind.Admin });
            Person person = People.Get(id);
            Assert.True(id > 0);
            Assert.Equal((id, "O'Brien", 42, true, Kind.Admin), (person.Id, person.Name, person.Age, person.Active, person.Kind));
        }

        [Fact]
        public void UpdateWritesTheNewValues()
        {
            int id = People.Create(new Person { Name = "Ann", Age = 30, Active = true, Kind = Kind.Member });
            Assert.Equal(id, People.Update(id, new Person { Name = "Ann's", Age = 31, Active = false, Kind = Kind.Guest }));
            Person person = People.Get(id);
            Assert.Equal(("Ann's", 31, false, Kind.Guest), (person.Name, person.Age, person.Active, person.Kind));

            // Repeats the update with Tag, whose Id property comes after Name, to check that
            // Update and Get also work in that order.
            SqlServerData<Tag> tags = new SqlServerData<Tag>();
            int tagId = tags.Create(new Tag { Name = "Red" });
            Assert.Equal(tagId, tags.Update(tagId, new Tag { Name = "Blue" }));
            Assert.Equal("Blue", tags.Get(tagId).Name);
        }

        [Fact]
        public void MarkDeletedHidesTheRowAndMarkUndeletedBringsItBack()
        {
            int id = People.Create(new Person { Name = "Bob" });
            // Counts are taken relative to this moment because other tests also add rows to
            // Test.Person.
            int count = People.GetRecordCount();
            Assert.Equal(id, People.MarkDeleted(id));
            // A null from Get would throw here, so the assertion also requires Get to return an
            // object whose Id is 0.
            Assert.Equal(0, People.Get(id).Id);
            Assert.Empty(People.List(new DataWhereFilter("Id", id)));
            Assert.Equal(count - 1, People.GetRecordCount());
            Assert.Equal(id, People.MarkUndeleted(id));
            Assert.Equal("Bob", People.Get(id).Name);
            Assert.Single(People.List(new DataWhereFilter("Id", id)));
            Assert.Equal(count, People.GetRecordCount());
        }

        [Fact]
        public void DeleteRemovesTheRow()
        {
            int id = People.Create(new Person { Name = "Cid" });
            People.MarkDeleted(id);
            // Counts with deleted rows included, because the row is already marked and the plain
            // count would not see it go.
            int count = People.GetRecordCount(true);
            Assert.Equal(id, People.Delete(id));
            Assert.Equal(count - 1, People.GetRecordCount(true));
            // An id that no longer exists gives 0, while a negative id gives -1 in the last test.
            Assert.Equal(0, People.MarkUndeleted(id));
        }

        [Fact]
        public void GetRecordCountCountsRowsNotDeletedOrAll()
        {
            (int live, int all) = (People.GetRecordCount(), People.GetRecordCount(true));
            People.Create(new Person { Name = "Dee" });
            People.MarkDeleted(People.Create(new Person { Name = "Eve" }));
            // Dee adds to both counts and Eve only to the count with deleted rows. For example, 5
            // live and 6 in all become 6 and 8.
            Assert.Equal((live + 1, all + 2), (People.GetRecordCount(), People.GetRecordCount(true)));
        }

        [Fact]
        public void ListFiltersOrdersAndPages()
        {
            SqlServerData<Pet> pets = new SqlServerData<Pet>();
            pets.Create(new Pet { Name = "Rex", Age = 5, Active = true, Kind = Kind.Member });
            pets.MarkDeleted(pets.Create(new Pet { Name = "Rover", Age = 7, Active = true }));
            pets.Create(new Pet { Name = "Rocky", Age = 9, Active = true, Kind = Kind.Admin });
            pets.Create(new Pet { Name = "O'Malley", Age = 3, Active = true });

            // Rover is marked deleted, so the active names matching R% are Rex, age 5, and Rocky,
            // age 9. Ordering by Age descending gives Rocky then Rex, which shows the three
            // filters apply together.
            Assert.Equal(new[] { "Rocky", "Rex" }, pets.List(new DataWhereFilter("Active", true),
                new DataLikeFilter("Name", "R%"), new DataOrderByFilter("Age", true)).Select(pet => pet.Name));
            Assert.Equal(new[] { "O'Malley" }, pets.List(new DataWhereFilter("Name", "O'Malley")).Select(pet => pet.Name));
            // The live pets sorted by Name are O'Malley, Rex, Rocky. Start 1 with no count gives
            // the rest, and numRecords alone starts from record 0.
            Assert.Equal(new[] { "Rex", "Rocky" }, pets.List(null, null, new DataOrderByFilter("Name"), 1).Select(pet => pet.Name));
            Assert.Equal(new[] { "O'Malley", "Rex" }, pets.List(null, null, new DataOrderByFilter("Name"), 0, 2).Select(pet => pet.Name));
            Assert.Equal(new[] { "O'Malley", "Rex" },
                pets.List(orderByFilter: new DataOrderByFilter("Name"), numRecords: 2).Select(pet => pet.Name));
            // With no order the expected sequence is insertion order without Rover: Rex, Rocky,
            // O'Malley. Skipping one and taking two gives Rocky and O'Malley.
            Assert.Equal(new[] { "Rocky", "O'Malley" }, pets.List(null, null, null, 1, 2).Select(pet => pet.Name));
        }

        [Fact]
        public void NullObjectsAndNegativeIdsGiveMinusOneAndADeadServerThrows()
        {
            Assert.Equal(-1, People.Create(null));
            Assert.Equal(-1, People.Update(1, null));
            Assert.Equal(-1, People.Update(-1, new Person()));
            Assert.Equal(-1, People.MarkDeleted(-1));
            Assert.Equal(-1, People.MarkUndeleted(-1));
            Assert.Equal(-1, People.Delete(-1));

            // Binding port 0 and stopping at once yields a port nothing listens on. Init must then
            // throw SqlException rather than return false.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Assert.Throws<SqlException>(() => new SqlServerDatabase().Init("sa", "pw", "127.0.0.1", "Test", "", port));
        }

        private static readonly SqlServerStandIn Server;
        /// <summary>
        /// xUnit builds a new test class instance for each test, so this field is fresh every time,
        /// while the static Server is shared.
        /// </summary>
        private readonly SqlServerData<Person> People = new SqlServerData<Person>();
    }
}
