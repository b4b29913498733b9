/*
 * Exercises FoldersController end to end: each test creates its folders through the controller
 * itself with NewFolder, then reads them back with GetFolder or GetFolders, with each controller
 * prepared by Request.For as if a request to the given URL had arrived. Paging, sorting and
 * filtering options travel in the URL's query string, and the language in the route selects which
 * product names are returned. The only shared state is the static nextUser counter, which gives
 * each test its own user ID so that folders from other tests or earlier runs don't match the user
 * filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;
using Models;
using WebService.Controllers;
using Xunit;

namespace BackEnd.Tests
{
    // Seed (90_seed_folders.sql): products 201 "Zebra mug" (colour 1, has a batch), 202 "Apple pen" (colour 2),
    // 203 "Mango cap" (colour 1), named in en and de.
    public class FoldersTests
    {
        /// <summary>
        /// Starts at a random multiple of 10 between 20000 and 1019990, so a rerun against the same
        /// database most likely gets unused user IDs; tests take the next one with nextUser++.
        /// </summary>
        static int nextUser = 20000 + new Random().Next(100000) * 10;

        /// <summary>
        /// Creates the folder with one POST and, only when product IDs are given, adds them with a
        /// second POST to the folder's URL, in the order given, which later assertions depend on.
        /// </summary>
        static int NewFolder(int userID, int customerID, string type, params int[] productIDs)
        {
            // CreateFolder returns int?, so .Value throws here if no ID comes back, failing the
            // test at creation.
            int id = Request.For<FoldersController>("api/en/folders", null, "POST")
                .CreateFolder(new Folder { Name = "F" + userID, UserID = userID, CustomerID = customerID, FoldersType = type }).Value;
            if (productIDs.Length > 0)
                Request.For<FoldersController>("api/en/folders/" + id, null, "POST")
                    .AddProductToFolder(id, productIDs.Select(p => new ProductPreview { ProductID = p }).ToList());
            return id;
        }

        static Folder Get(int id, string query = "", string lang = "en")
        {
            // The language goes both into the URL and into the language_id route value; an empty
            // query still leaves a bare '?' on the URL.
            return Request.For<FoldersController>("api/" + lang + "/folders/" + id + "?" + query, new { language_id = lang }).GetFolder(id);
        }

        static List<string> Names(Folder f) { return f.ItemsCollection.Select(p => p.Name).ToList(); }

        [Fact]
        public void GetFolders_FiltersByUserCustomerAndType_NamesInRouteLanguage()
        {
            int user = nextUser++;
            // The three folders that follow each differ from this one in exactly one of customer,
            // type or user, so getting a single result proves that all three filters apply.
            int id = NewFolder(user, 5, "gifts", 201, 202);
            NewFolder(user, 6, "gifts");
            NewFolder(user, 5, "other");
            NewFolder(user + 1, 5, "gifts");

            var folders = Request.For<FoldersController>("api/de/" + user + "/folders?customerID=5&foldersType=gifts", new { language_id = "de" })
                .GetFolders(user);

            Assert.Equal(id, Assert.Single(folders).FolderID);
            // The "de" route language yields the German names, in the order the products were
            // added.
            Assert.Equal(new[] { "Zebra-Becher", "Apfel-Stift" }, folders[0].ProductsPreview.Select(p => p.Name));
        }

        [Fact]
        public void GetFolder_PagesSortsAndFiltersProducts()
        {
            int id = NewFolder(nextUser++, 5, "gifts", 203, 201, 202);

            // Products added in the order 203, 201, 202; a page size of 2 with page index 2 leaves
            // only the third item, which under sortBy=1 is Zebra mug.
            var page = Get(id, "pageSize=2&pageIndex=2&sortBy=1");
            Assert.Equal(new[] { "Zebra mug" }, Names(page));
            // GetFolder fills ItemsCollection; ProductsPreview stays null for a single folder.
            Assert.Null(page.ProductsPreview);
            Assert.Equal(2, page.PageIndex);
            // Colour 1 matches Mango cap and Zebra mug, and filterBatchProducts=true then drops
            // Zebra mug, which has a batch.
            Assert.Equal(new[] { "Mango cap" }, Names(Get(id, "colorID=1&filterBatchProducts=true")));
            // sortBy=2 puts Zebra mug ahead of Mango cap, which is not the insertion order.
            Assert.Equal(new[] { "Zebra mug", "Mango cap" }, Names(Get(id, "colorID=1&sortBy=2")));
        }

        [Fact]
        public void GetFolder_UnknownOrOtherCustomer_404()
        {
            int id = NewFolder(nextUser++, 5, "gifts");
            // An unknown ID and an existing folder asked for under another customer must give the
            // same 404 with the same message.
            foreach (var f in new Func<Folder>[] { () => Get(int.MaxValue), () => Get(id, "customerID=6") })
            {
                var e = Assert.Throws<HttpResponseException>(() => f());
                Assert.Equal(HttpStatusCode.NotFound, e.Response.StatusCode);
                Assert.Contains("Folder not found.", e.Response.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void CreateFolder_ReturnsNewID()
        {
            int user = nextUser++;
            int? id = Request.For<FoldersController>("api/en/folders", null, "POST")
                .CreateFolder(new Folder { Name = "Summer", UserID = user, FoldersType = "gifts" });

            var f = Get(id.Value);
            Assert.Equal("Summer", f.Name);
            Assert.Equal(user, f.UserID);
            // A new folder comes back with an empty, non-null ItemsCollection.
            Assert.Empty(f.ItemsCollection);
        }

        [Fact]
        public void PutFolder_RenamesKeepingUnsentValues()
        {
            int id = NewFolder(nextUser++, 5, "gifts");
            var c = Request.For<FoldersController>("api/en/folders/" + id, null, "PUT");

            Assert.True(c.PUT_Folder(id, new Folder { Name = "Renamed" }));
            // An unknown ID gives false rather than an exception.
            Assert.False(c.PUT_Folder(int.MaxValue, new Folder { Name = "Renamed" }));
            var f = Get(id);
            Assert.Equal("Renamed", f.Name);
            // Only Name was sent, yet the type and customer set at creation survive the PUT.
            Assert.Equal("gifts", f.FoldersType);
            Assert.Equal(5, f.CustomerID);
        }

        [Fact]
        public void AddProductToFolder_AddsEachProductOnce()
        {
            int id = NewFolder(nextUser++, 5, "gifts", 202);
            var c = Request.For<FoldersController>("api/en/folders/" + id, null, "POST");

            // 201 appears twice in the request and 202 is already in the folder; the result keeps
            // 202 first and holds 201 once.
            Assert.True(c.AddProductToFolder(id, new[] { 201, 202, 201 }.Select(p => new ProductPreview { ProductID = p }).ToList()));
            Assert.False(c.AddProductToFolder(int.MaxValue, new List<ProductPreview> { new ProductPreview { ProductID = 201 } }));
            Assert.Equal(new[] { 202, 201 }, Get(id).ItemsCollection.Select(p => p.ProductID));
        }

        [Fact]
        public void DeleteFolder_ReturnsMessageAndHidesFolder()
        {
            int user = nextUser++;
            int id = NewFolder(user, 5, "gifts");
            var c = Request.For<FoldersController>("api/en/folders/" + id, null, "DELETE");

            Assert.Equal("Folder deleted.", c.DeleteFolder(id));
            // A second delete of the same ID returns the not-found message instead of throwing.
            Assert.Equal("Folder not found.", c.DeleteFolder(id));
            // Listing the user's folders without filters comes back empty, so a deleted folder is
            // hidden from the list too.
            Assert.Empty(Request.For<FoldersController>("api/en/" + user + "/folders").GetFolders(user));
            Assert.Throws<HttpResponseException>(() => Get(id));
        }
    }
}
