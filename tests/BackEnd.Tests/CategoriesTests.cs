/*
 * Tests CategoriesController and DataLayer.Categories against the seeded category rows and the two
 * seeded webshops. Each test builds a fresh controller from a request URL whose route and query
 * string choose the options, such as language, translations, customer, paging and search. It then
 * checks the returned tree, counts or flags. Create, update and delete tests clean up after
 * themselves, and the gifting test uses a random cart id, so tests do not rely on one another's
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;
using Models;
using Newtonsoft.Json.Linq;
using WebService.Controllers;
using Xunit;

namespace BackEnd.Tests
{
    // Seed (90_seed_categories.sql): 1 Office (2 Paper [supplier 1 'SUP-PAPER'], 3 Pens [2 batches]), 4 Cleaning,
    // 5 Celebrations (made by 1160), 6 deleted. Webshop 1160: Office > Paper, Celebrations; its child 1161: Paper, Celebrations.
    public class CategoriesTests
    {
        /// <summary>
        /// Each call passes the URL and a language_id route value to Request.For, so the query
        /// string in the URL drives the action's options while the lang argument picks the name
        /// language, for example "da" giving "Kontor" in place of "Office".
        /// </summary>
        static CategoriesController C(string url, string lang = "en") => Request.For<CategoriesController>(url, new { language_id = lang });

        /// <summary>
        /// Single throws when no category, or more than one, has that name, so it also checks that
        /// the name is unique at that level.
        /// </summary>
        static Category Named(List<Category> list, string name) => list.Single(x => x.Name == name);

        [Fact]
        public void GetCategories_BuildsTreeWithCountsTranslationsAndWebshops()
        {
            // existsOnWebshopCustomerID=1160 asks for the ExistsOnCustomerWebshop flag per node,
            // and translations=true fills Translations, which the later assertions need.
            var cats = C("api/da/categories?translations=true&existsOnWebshopCustomerID=1160", "da").GetCategories();
            var office = Named(cats, "Kontor");
            Assert.Equal(3, office.ProductsCount);                            // Paper 1 + Pens 2
            Assert.True(office.ExistsOnCustomerWebshop);
            // Sorting before comparing makes the check independent of the order in which the
            // subcategories come back.
            Assert.Equal(new[] { "Kuglepenne", "Papir" }, office.SubCategories.Select(s => s.Name).OrderBy(n => n));
            Assert.False(Named(office.SubCategories, "Kuglepenne").ExistsOnCustomerWebshop);
            // The child shop 1161 shows up alongside 1160, so Webshops lists every shop carrying
            // the category, not only the one asked about.
            Assert.Equal(new[] { 1160, 1161 }, Named(office.SubCategories, "Papir").Webshops.Select(w => w.CustomerID).OrderBy(i => i));
            Assert.Contains(office.Translations, t => t.LanguageCode == "en" && t.PropertyValue == "Office");
            Assert.DoesNotContain(cats, x => x.CategoryID == 6);             // deleted
        }

        [Fact]
        public void GetCategories_ChildShopPromotesCategoryWhoseParentIsNotOnIt()
        {
            // Paper's parent Office is on 1160 but not on 1161, so Paper is lifted to a root. The
            // result is exactly Celebrations and Paper.
            var cats = C("api/en/categories?customerID=1160&childCustomerID=1161").GetCategories();
            Assert.Equal(new[] { "Celebrations", "Paper" }, cats.Select(x => x.Name).OrderBy(n => n));
        }

        [Fact]
        public void GetCategory_FilterBatchProductsCountsBatches_UnknownIdThrows_ZeroGivesDefaults()
        {
            var pens = C("api/en/categories/3?filterBatchProducts=true").GetCategory(3);
            Assert.Equal(1, pens.ProductsMainCount);                          // the pen with batches left out
            Assert.Equal(3, pens.ProductsCount);                              // ... and its 2 batches counted
            // The message text is compared exactly, so changing the wording in the controller
            // breaks this test.
            Assert.Equal("Category doesn't Exist.", Assert.Throws<Exception>(() => C("api/en/categories/999999").GetCategory(999999)).Message);
            // Id 0 gives an empty category whose Translations hold a placeholder per language with
            // a null value, for example da/CategoryName/null, for a new-category form.
            var fresh = C("api/en/categories/0").GetCategory(0);
            Assert.Contains(fresh.Translations, t => t.LanguageCode == "da" && t.PropertyName == "CategoryName" && t.PropertyValue == null);
        }

        [Fact]
        public void CreateCategory_WithoutTranslations_Is400()
        {
            // A Category with no translations has no name, so the create call is expected to
            // reject it with 400 instead of inserting a row.
            var ex = Assert.Throws<HttpResponseException>(() => C("api/en/categories").CreateCategory(new Category()));
            Assert.Equal(HttpStatusCode.BadRequest, ex.Response.StatusCode);
        }

        [Fact]
        public void CreateUpdateDeleteCategory()
        {
            // CreateCategory returns a nullable id, and Value throws if it is null, so a failed
            // create fails the test here.
            var id = C("api/en/categories").CreateCategory(new Category
            {
                ParentID = 4,
                Translations = new List<Translation> { new Translation { LanguageCode = "en", PropertyName = "CategoryName", PropertyValue = "Mops" } }
            }).Value;
            var created = C("api/en/categories/" + id + "?translations=true").GetCategory(id);
            Assert.Equal("Mops", created.Name);
            Assert.Equal(4, created.ParentID);

            // Only the en translation was given, so Single also checks that no other languages
            // were added on create.
            var en = created.Translations.Single();
            // Each translation carries its own Action, so one update can change the en row and
            // insert a da row in the same call.
            en.PropertyValue = "Brooms"; en.Action = ActionOptions.update;
            var da = new Translation { LanguageCode = "da", PropertyName = "CategoryName", PropertyValue = "Koste", Action = ActionOptions.insert };
            Assert.True(C("api/en/categories/" + id).UpdateCategory(id, new Category { ParentID = 4, IconName = "b.svg", Action = ActionOptions.update, Translations = new List<Translation> { en, da } }));
            // Reading in "da" shows the inserted translation took effect, because Name then
            // resolves to "Koste".
            var updated = C("api/da/categories/" + id, "da").GetCategory(id);
            Assert.Equal("Koste", updated.Name);
            Assert.Equal("b.svg", updated.IconName);

            Assert.True(C("api/en/categories/" + id).DeleteCategory(id).Status);
            // A second delete of the same id reports Status false, so Status tells whether a row
            // was actually removed.
            Assert.False(C("api/en/categories/" + id).DeleteCategory(id).Status);   // gone
        }

        [Fact]
        public void AddAndRemoveCompanyCategory()
        {
            // The third argument sets the parent within shop 1160, so category 4 hangs under 5
            // only in that shop's tree.
            Assert.True(C("api/en/categories/4/1160/5").AddCompanyCategory(4, 1160, 5));   // Cleaning under Celebrations
            Assert.Equal(4, C("api/en/categories?customerID=1160").GetCategories().Single(x => x.CategoryID == 5).SubCategories.Single().CategoryID);
            Assert.True(C("api/en/categories/4/1160").RemoveCompanyCategory(4, 1160));
            // The link is already gone, so removing it again returns false.
            Assert.False(C("api/en/categories/4/1160").RemoveCompanyCategory(4, 1160));
            // The two-argument overload still returns false for a category id that doesn't exist.
            Assert.False(C("api/en/categories/999999/1160").AddCompanyCategory(999999, 1160));
        }

        [Fact]
        public void AutoCompleteCategories_ReturnsMatchUnderItsParent()
        {
            // The match "pap" is returned nested under its parent rather than as a root, so Office
            // is the only root and holds only Paper.
            var cats = C("api/en/AutoCompleteCategories?name=pap").GetCategoriesByName("pap");
            Assert.Equal("Paper", Named(cats, "Office").SubCategories.Single().Name);
            Assert.Single(cats);
        }

        [Fact]
        public void CategoriesWithPagination_PagesRootsBySearch()
        {
            // TotalItemsCount on the page counts matching roots, here 1 because only Office holds
            // "Pens"; its subcategories are trimmed to the match.
            var page = C("api/en/CategoriesWithPagination?search=pens&pageSize=1&pageIndex=1").GetCategoriesWithPagination();
            Assert.Equal(1, page.TotalItemsCount);
            Assert.Equal("Pens", page.ItemsCollection.Single(x => x.Name == "Office").SubCategories.Single().Name);
            // The total is set on the page object, not on each item.
            Assert.Null(page.ItemsCollection[0].TotalItemsCount);
        }

        [Fact]
        public void CategoriesWithPaginationJSON_GivesOneJsonDocument()
        {
            // This action returns a raw HTTP response, so the body is read as a string and parsed.
            // id=1 narrows the result to Office.
            var resp = C("api/en/CategoriesWithPaginationJSON?id=1&translations=true").GetCategoriesWithPaginationJSON();
            var json = JObject.Parse(resp.Content.ReadAsStringAsync().Result);
            Assert.Equal(1, (int)json["TotalItemsCount"]);
            var office = json["ItemsCollection"].Single();
            Assert.Equal("Office", (string)office["Name"]);
            Assert.Equal(2, office["SubCategories"].Count());
            Assert.Contains(office["Translations"], t => (string)t["PropertyValue"] == "Kontor");
        }

        [Fact]
        public void FetchCategoriesWithPagination_PagesWebshopRoots()
        {
            // With pageSize 1 and a total of 2, pageIndex 2 yields Office, so paging starts at 1
            // and Celebrations comes first.
            var page = C("api/en/FetchCategoriesWithPagination?customerID=1160&pageSize=1&pageIndex=2").FetchCategoriesWithPagination();
            Assert.Equal(2, page.TotalItemsCount);                             // Celebrations, Office
            var office = page.ItemsCollection.Single();
            Assert.Equal("Office", office.Name);
            // Within the shop's tree Office holds only Paper, because Pens is not on 1160.
            Assert.Equal("Paper", office.SubCategories.Single().Name);
        }

        [Fact]
        public void WebshopCategories_CountShopProductsAndFilterByTags()
        {
            var cats = C("api/en/webshopcategories?customerID=1160").GetWebshopCategories();
            // The check is a lower bound because other data can add products to this category.
            Assert.True(Named(cats, "Celebrations").ProductsCount >= 2);       // the voucher import adds its products here
            Assert.Equal(1, Named(cats, "Office").ProductsCount);              // A4 paper through Paper
            // Passing tag id 7 leaves only Celebrations, so the tag filter applies on top of the
            // shop's categories.
            var tagged = C("api/en/webshopcategories?customerID=1160").GetWebshopCategoriesWithTags(new List<int> { 7 });
            Assert.Equal("Celebrations", tagged.Single().Name);
        }

        [Fact]
        public void CategoryBySupplier()
        {
            // Supplier 1 with code "SUP-PAPER" maps to category 2, and an unknown code gives null
            // rather than throwing.
            Assert.Equal(2, C("api/en/categories/by_supplier/1/SUP-PAPER").GetCategoryBySupplier(1, "SUP-PAPER").CategoryID);
            Assert.Null(C("api/en/categories/by_supplier/1/NONE").GetCategoryBySupplier(1, "NONE"));
        }

        [Fact]
        public void CompareCategories_SplitsProducts()
        {
            var cc = C("api/en/comparecategories").CompareCategories(new CategoriesCompare { CategoryID1 = 5, CustomerID1 = 1160, CategoryID2 = 2, CustomerID2 = 1160 });
            Assert.Equal("Celebrations", cc.CategoryName1);
            // ImageURL comes back as a full absolute URL, which is compared here character for
            // character.
            Assert.Equal("http://127.0.0.1:8080/files/ProductImages/1/P-104/balloons.jpg", cc.ProductsOnlyInCategory1.Single(p => p.Name == "Balloons").ImageURL);
            // Product 101 is in both categories, and Paper has nothing of its own, so
            // ProductsOnlyInCategory2 is empty.
            Assert.Equal(101, cc.ProductsInBothCategories.Single().ProductID);
            Assert.Empty(cc.ProductsOnlyInCategory2);
        }

        [Fact]
        public void PackingTypesCountriesAndGifting()
        {
            // These calls return DataTables, and Select() with no filter yields every row for the
            // Contains checks.
            Assert.Contains(C("api/en/Categories/PackingType").GetPackingType().Select(), r => (string)r["Name"] == "Box");
            Assert.Contains(C("api/en/Categories/GetCountryName").GetCountryName().Select(), r => (string)r["CountryName"] == "India");
            // A random cart id keeps rows from earlier runs out of the Single check below.
            int cart = new Random().Next(100000, int.MaxValue);
            C("api/en/Categories/InsertGiftingDetails").InsertGiftingDetails(new GiftingRequest { ReceiverName = "Ravi", Message = "Happy birthday", ShoppingCartID = cart });
            var row = C("api/en/Categories/GetGiftingDetails").GetGiftingDetails(cart).Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal("Ravi", row["ReceiverName"]);
        }

        [Fact]
        public void GetVoucherPrice_OfUser()
        {
            // The data layer is called directly, and an unknown user gives 0 instead of an error.
            Assert.Equal(500, new DataLayer.Categories().GetVoucherPrice(1160));
            Assert.Equal(0, new DataLayer.Categories().GetVoucherPrice(999999));
        }
    }
}
