/*
 * Shelf of a book, stored as a number: Fiction 0, Science 1.
 */
namespace Example
{
    public enum Shelf
    {
        Fiction,
        Science
    }
}
