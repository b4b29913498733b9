/*
 * Runs the voucher import actions of CategoriesController against the provider's catalogue and
 * checks what they leave in the database. Each test first counts the rows already there, or finds
 * the highest mapping ID, then inspects only what the awaited action added, so earlier runs do not
 * affect the result. Rows reads tables the controller has no list for with plain SQL on the
 * BackEnd connection. The last test changes a private field by reflection to make the provider
 * refuse the request.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using DataLayer;
using Models;
using Newtonsoft.Json.Linq;
using WebService.Controllers;
using Xunit;

namespace BackEnd.Tests
{
    // The voucher jobs against the provider stand-in (stubs/VoucherApi, its catalogue.json) and the database.
    // Each import action is awaited: when it returns, its rows are saved or its error is thrown.
    public class VoucherTests
    {
        /// <summary>
        /// Builds the controller with a request for the route api/en/Categories.
        /// </summary>
        static CategoriesController Controller() => Request.For<CategoriesController>("api/en/Categories");

        /// <summary>
        /// Returns every row of the query as an object array, with columns in SELECT order. The
        /// reader and connection close at the end of their using blocks.
        /// </summary>
        static List<object[]> Rows(string sql)
        {
            using (var conn = new SqlConnection(ConfigurationManager.ConnectionStrings["BackEnd"].ConnectionString))
            {
                conn.Open();
                var rows = new List<object[]>();
                using (var r = new SqlCommand(sql, conn).ExecuteReader())
                    while (r.Read()) { var row = new object[r.FieldCount]; r.GetValues(row); rows.Add(row); }
                return rows;
            }
        }

        [Fact]
        public async Task GetCategoryList_SavesEveryProviderCategory()
        {
            var c = Controller();
            int before = c.GetVoucherCategoryList().Count;
            await c.GetCategoryList();
            var rows = c.GetVoucherCategoryList().Skip(before).ToList();
            // The catalogue holds four categories with IDs 101 to 104. The second of them sits
            // under a parent category, shown by its parent_external_id.
            Assert.Equal(new int?[] { 101, 102, 103, 104 }, rows.Select(r => r.id));
            Assert.Equal(("Fashion", 9002, 9001, "Shopping"), (rows[1].name, rows[1].external_id, rows[1].parent_external_id, rows[1].category));
        }

        [Fact]
        public async Task GetBrandList_SavesEveryProviderBrand()
        {
            var c = Controller();
            int before = c.GetVoucherBrandList().Count;
            await c.GetBrandList();
            var rows = c.GetVoucherBrandList().Skip(before).ToList();
            Assert.Equal(new[] { 201, 202, 203, 204 }, rows.Select(r => r.ID));
            Assert.Equal(("MegaMart", "physical", "2023-10-07 12:30:00"), (rows[3].brand_name, rows[3].type, rows[3].created));
        }

        // Brand 201 has products 301 and 305; the list shows the links whose product is imported.
        [Fact]
        public async Task GetBrandProductMapping_LinksBrandsToImportedProducts()
        {
            var c = Controller();
            // Product 305 is inserted directly so that brand 201 has a second imported product to
            // link to.
            new Categories().InsertVoucherProduct(new VoucherProducts { id = 305, external_parent_product_id = 3000, name = "Urban Threads Festive Card" });
            // The highest mapping ID before the import. DefaultIfEmpty makes it 0 on an empty
            // list, so every link the import adds has a higher ID.
            int last = c.GetBrandProductMappingList(null).Select(r => r.MappingId).DefaultIfEmpty().Max();
            await c.GetBrandProductMapping();
            var rows = c.GetBrandProductMappingList("201");
            Assert.Contains(rows, r => r.MappingId > last && r.name == "Urban Threads Festive Card");
            // Every link listed for brand 201 points to product 301 or 305.
            Assert.All(rows, r => Assert.Contains(r.id, new int?[] { 301, 305 }));
        }

        // Category 104 (Entertainment) has product 303 only.
        [Fact]
        public async Task GetCategoryProductMapping_LinksCategoriesToImportedProducts()
        {
            var c = Controller();
            new Categories().InsertVoucherProduct(new VoucherProducts { id = 303, external_parent_product_id = 3002, name = "CineStar Movie Ticket" });
            int last = c.GetCategoryProductMappingList(null).Select(r => r.MappingId).DefaultIfEmpty().Max();
            await c.GetCategoryProductMapping();
            var rows = c.GetCategoryProductMappingList("104");
            Assert.Contains(rows, r => r.MappingId > last && r.name == "CineStar Movie Ticket");
            Assert.All(rows, r => Assert.Equal(303, r.id));
        }

        // Each provider product becomes a shop product of customer 1160 in Celebrations, priced as the provider
        // prices it, with an image folder. One that can't be made (a file where its folder goes) is skipped.
        [Fact]
        public async Task GetProductList_CreatesAProductPerProviderProduct()
        {
            var c = Controller();
            int before = c.GetVoucherProductList().Count;
            // Fetched before the import. The product the import creates first carries this manual
            // ID, which is used below to find it.
            string manual = new Products().GetProductIDManual();
            await c.GetProductList();
            var rows = c.GetVoucherProductList().Skip(before).ToList();
            Assert.Equal(new int?[] { 301, 302, 303, 304, 305 }, rows.Select(r => r.id));
            Assert.Equal(("Urban Threads Gift Card", "UT-GV-001", 3000), (rows[0].name, rows[0].external_product_id, rows[0].external_parent_product_id));

            int productID = new Products().GetProductID(manual);
            int celebrations = new Products().GetIdforValues("Celebrations", "CI", 1160);
            // Returns one row: MRP, price, translated product name, and the number of links to the
            // Celebrations category for customer 1160.
            var product = Rows("SELECT p.MRP, (SELECT pp.Price FROM ProductPrices pp WHERE pp.ProductID = p.ProductID), (SELECT t.PropertyValue FROM Translations t WHERE t.ObjectType = 'Products' AND t.ObjectID = p.ProductID AND t.PropertyName = 'ProductName'), "
                + "(SELECT COUNT(*) FROM ProductCategories pc WHERE pc.ProductID = p.ProductID AND pc.CustomerID = 1160 AND pc.CategoryID = " + celebrations + ") "
                + "FROM Products p WHERE p.ProductID = " + productID).Single();
            Assert.Equal(new object[] { 500m, 500m, "Urban Threads Gift Card", 1 }, product);
            // The image folder sits at FilesPhysicalPath40 + ProductImages\2\ + the manual ID.
            Assert.True(Directory.Exists(ConfigurationManager.AppSettings["FilesPhysicalPath40"] + "ProductImages\\2\\" + manual + "\\"));

            // A file placed at the next product's folder path stops that folder from being made.
            // The finally block deletes the file even when the import throws.
            string blocked = ConfigurationManager.AppSettings["FilesPhysicalPath40"] + "ProductImages\\2\\" + new Products().GetProductIDManual();
            File.WriteAllText(blocked, "");
            try { await c.GetProductList(); } finally { File.Delete(blocked); }
            // The second run completes without throwing and leaves five new voucher rows in all,
            // so the blocked run adds none.
            Assert.Equal(before + 5, c.GetVoucherProductList().Count);
        }

        // Seed order 5001: Urban Threads Gift Card x2, CineStar Movie Ticket x1.
        [Fact]
        public async Task PushOrderDetails_SendsEachVoucherItemAndSavesTheAnswer()
        {
            const string sql = "SELECT Request, Responses FROM VoucherOrderResponses WHERE OrderId = 5001 ORDER BY VoucherOrderResponseID";
            int before = Rows(sql).Count;
            await Controller().PushOrderDetails(5001);
            // Pairs each saved request with the data part of the saved answer, taking only rows
            // added by this push.
            var saved = Rows(sql).Skip(before).Select(r => (request: JObject.Parse((string)r[0]), answer: JObject.Parse((string)r[1])["data"])).ToList();
            // One request is sent per voucher item of the order, in order-line order.
            Assert.Equal(new[] { "301", "303" }, saved.Select(s => (string)s.request["product_id"]));
            Assert.Equal("01/03/2024", (string)saved[0].request["start_date"]);
            Assert.Equal(("Urban Threads Gift Card", 2), ((string)saved[0].answer["product_name"], saved[0].answer["vouchers"].Count()));
        }

        [Fact]
        public async Task WrongProviderPassword_FailsAndSavesNothing()
        {
            var c = Controller();
            int before = c.GetVoucherBrandList().Count;
            // Sets the private instance field TokenPassword to a wrong value, so the provider
            // refuses the sign-in.
            typeof(CategoriesController).GetField("TokenPassword", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(c, "not-the-password");
            // The refusal surfaces as an HttpRequestException whose message contains status 401,
            // and the brand list stays as it was.
            Assert.Contains("401", (await Assert.ThrowsAsync<HttpRequestException>(() => c.GetBrandList())).Message);
            Assert.Equal(before, c.GetVoucherBrandList().Count);
        }
    }
}
