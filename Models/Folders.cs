/*
 * Data model for a folder of products, holding its owner, its paging values and two lists of
 * ProductPreview; it contains no logic.
 */
using System.Collections.Generic;

namespace Models
{
    public class Folder
    {
        public int FolderID { get; set; }
        public string Name { get; set; }
        public int UserID { get; set; }
        public int? CustomerID { get; set; }
        public string FoldersType { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public List<ProductPreview> ProductsPreview { get; set; }
        public List<ProductPreview> ItemsCollection { get; set; }
    }
}
