/*
 * Item category lookup; ItemCategoryId becomes the key by EF naming convention.
 */
namespace AppOne.Models
{
    public class ItemCategory
    {
        public int ItemCategoryId { get; set; }
        public string Name { get; set; }
    }
}
