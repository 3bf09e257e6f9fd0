/*
 * Row type for Test.Person. Its properties match the table's columns except Deleted.
 */
namespace Tests
{
    public class Person
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int Age { get; set; }

        public bool Active { get; set; }

        public Kind Kind { get; set; }
    }
}
