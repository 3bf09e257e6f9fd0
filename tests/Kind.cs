/*
 * Kind of a person, stored as an INT column: Guest 0, Member 1, Admin 2.
 */
namespace Tests
{
    public enum Kind
    {
        Guest,
        Member,
        Admin
    }
}
