namespace Tests
{
    // The same columns as Person, in a table of its own (Test.Pet) for the list test.
    public class Pet :
        Person
    {
    }
}
