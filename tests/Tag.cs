namespace Tests
{
    // Declares Id last, after the columns that Create and Update write.
    public class Tag
    {
        public string Name { get; set; }

        public int Id { get; set; }
    }
}
