/*
 * Row type for Library.Book in the example. Its properties match that table's columns except
 * Deleted, and ToString prints one line per book.
 */
namespace Example
{
    public class Book
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public int Pages { get; set; }

        public bool Lent { get; set; }

        public Shelf Shelf { get; set; }

        public override string ToString()
        {
            return Id + " " + Title + ", " + Pages + " pages, lent: " + Lent + ", " + Shelf;
        }
    }
}
