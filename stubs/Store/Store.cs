// Stand-in for the Windows Phone Store (billing), Windows.ApplicationModel.Store, with the app's listing from listing.txt.
// It answers unpaid: the app is a trial and a purchase leaves its licence inactive. Only a test's own call, through
// the internal members, makes the licence full or purchases paid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Windows.ApplicationModel.Store
{
    public enum ProductType { Durable, Consumable }

    public class ProductListing
    {
        public string ProductId { get; internal set; }
        public ProductType ProductType { get; internal set; }
        public string Name { get; internal set; }
        public string FormattedPrice { get; internal set; }
    }

    public class ListingInformation
    {
        public IReadOnlyDictionary<string, ProductListing> ProductListings { get; internal set; }
    }

    public class ProductLicense
    {
        public bool IsActive { get; internal set; }
    }

    public class LicenseInformation
    {
        public bool IsTrial { get; internal set; } = true;
        public IReadOnlyDictionary<string, ProductLicense> ProductLicenses { get; internal set; }
    }

    public static class CurrentApp
    {
        internal static bool s_paid;
        private static readonly ListingInformation s_listing = new ListingInformation
        {
            ProductListings = new StreamReader(typeof(CurrentApp).Assembly.GetManifestResourceStream("listing.txt")).ReadToEnd()
                .Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(line => line.Split('\t'))
                .ToDictionary(f => f[0], f => new ProductListing { ProductId = f[0], ProductType = Enum.Parse<ProductType>(f[1]), Name = f[2], FormattedPrice = f[3] })
        };

        public static LicenseInformation LicenseInformation { get; } = new LicenseInformation
        {
            ProductLicenses = s_listing.ProductListings.Keys.ToDictionary(id => id, id => new ProductLicense())
        };

        public static Task<ListingInformation> LoadListingInformationAsync() => Task.FromResult(s_listing);

        public static Task<string> RequestProductPurchaseAsync(string productId, bool includeReceipt)
        {
            ProductLicense licence = LicenseInformation.ProductLicenses[productId];
            Report.Line("store", "purchase", productId, s_listing.ProductListings[productId].Name, s_paid ? "paid" : "not paid: its licence stays inactive");
            licence.IsActive |= s_paid;
            // The receipt here holds only the product id, while the Store's receipt also carries
            // dates, app and certificate data; unpaid purchases and those without a receipt give
            // an empty string.
            return Task.FromResult(s_paid && includeReceipt ? "<Receipt><ProductReceipt ProductId=\"" + productId + "\" /></Receipt>" : "");
        }

        public static void ReportProductFulfillment(string productId)
        {
            Report.Line("store", "fulfilled", productId);
            LicenseInformation.ProductLicenses[productId].IsActive = false;
        }
    }
}
