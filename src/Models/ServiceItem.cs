/*
 * Service entry holding an identifier, a name and an image string, with both strings defaulting to
 * empty.
 */
namespace Dalvozo.Models
{
    public class ServiceItem
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Image { get; set; } = string.Empty;
    }
}
