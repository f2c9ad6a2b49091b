/*
 * Category record pairing a numeric identifier with a name that defaults to empty.
 */
namespace Dalvozo.Models
{
    public class Kategori
    {
        public int Id { get; set; }
        public string Ad { get; set; } = string.Empty;
    }
}
