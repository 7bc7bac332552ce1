/*
 * How many receivers the program connects to at once (one-to-many: eight, the limit the
 * connect paths check).
 */
namespace garvafen.Model
{
    public enum MaxClient : byte
    {
        OneToMany = 8
    }
}
