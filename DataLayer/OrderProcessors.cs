/*
 * Turns the row sets of an order into suborders, items, pricing agreements and UPS shipments.
 * Suborders picks out each suborder's item rows by SuborderID and hands them to OrderItems.
 * OrderItems computes item amounts, VAT and agreement shares from the first rate of each agreement
 * it is given. The agreement classes build agreements and their rates in separate calls and never
 * link them. Because OrderItems reads only the agreements' rate lists, the rates must be put on
 * the agreements before ProcessOrderDataRows runs, or every share comes out as 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Models;

namespace DataLayer
{
    /// <summary>
    /// Turns the "Suborders" rows of an order into suborders holding their own items.
    /// Suborder rows: SuborderID (int), SuborderTransportationCost and
    /// SuborderTransportationHandlingCost (decimal). Item rows are matched by their SuborderID.
    /// </summary>
    public class Suborders : BaseClass
    {
        /// <summary>
        /// The simple form carries only IDs and flags, with no amounts or costs.
        /// </summary>
        public List<Suborder> ProcessSimpleOrderDataRows(IEnumerable<DataRow> suborderRows, IEnumerable<DataRow> orderItemRows)
        {
            List<Suborder> list = new List<Suborder>();
            foreach (DataRow r in suborderRows)
            {
                // Each suborder filters all item rows again. An item whose SuborderID matches no
                // suborder row, or is NULL, ends up in no suborder.
                list.Add(new Suborder
                {
                    SuborderID = (int)r["SuborderID"],
                    OrderItems = new OrderItems().ProcessSimpleOrderDataRows(SuborderItemRows(orderItemRows, (int)r["SuborderID"]))
                });
            }
            return list;
        }

        /// <summary>
        /// Items are built as OrderItems.ProcessOrderDataRows builds them. The suborder amount is
        /// its items' amount plus its transportation cost; the VAT-inclusive amount adds
        /// vatPercentage (whole percent) to that. The remaining tables and values are taken as the
        /// caller sends them and are not read here.
        /// </summary>
        public List<Suborder> ProcessOrderDataRows(IEnumerable<DataRow> suborderRows, IEnumerable<DataRow> orderItemRows,
            IEnumerable<DataRow> productProperties, IEnumerable<DataRow> productOptions,
            IEnumerable<DataRow> productAdditionalCosts, IEnumerable<DataRow> productAdditionalCostsOptions,
            IEnumerable<DataRow> productGovernmentalCosts,
            IEnumerable<DataRow> orderLogos, IEnumerable<DataRow> orderLogoColors, IEnumerable<DataRow> orderItemFiles,
            IEnumerable<DataRow> productionLines, IEnumerable<DataRow> productionLinePrices, IEnumerable<DataRow> productionLinePrintPrices,
            IEnumerable<DataRow> productionLinePriceSupplierProfits, IEnumerable<DataRow> productionLinePriceLinkNetworkCommissions, IEnumerable<DataRow> productionLinePriceCustomerFees,
            IEnumerable<DataRow> orderItemStates, IEnumerable<DataRow> orderItemStateOptions,
            int? parentCustomerID, int customerID,
            SupplierProfit supplierProfit, LinkNetworkCommission linkNetworkCommission, CustomerFee parentCustomerFee, CustomerFee customerFee,
            double? vatPercentage, int? customerSupplierID, bool option,
            int paymentTypeID, int orderStatusID, double? userDiscountPercentage)
        {
            List<Suborder> list = new List<Suborder>();
            foreach (DataRow r in suborderRows)
            {
                // A NULL in either transportation cost column makes its decimal cast throw.
                Suborder s = new Suborder
                {
                    SuborderID = (int)r["SuborderID"],
                    SuborderTransportationCost = (decimal)r["SuborderTransportationCost"],
                    SuborderTransportationHandlingCost = (decimal)r["SuborderTransportationHandlingCost"],
                    OrderItems = new OrderItems().ProcessOrderDataRows(SuborderItemRows(orderItemRows, (int)r["SuborderID"]),
                        productProperties, productOptions, productAdditionalCosts, productAdditionalCostsOptions, productGovernmentalCosts,
                        orderLogos, orderLogoColors, orderItemFiles,
                        productionLines, productionLinePrices, productionLinePrintPrices,
                        productionLinePriceSupplierProfits, productionLinePriceLinkNetworkCommissions, productionLinePriceCustomerFees,
                        orderItemStates, orderItemStateOptions,
                        parentCustomerID, customerID, supplierProfit, linkNetworkCommission, parentCustomerFee, customerFee,
                        vatPercentage, customerSupplierID, paymentTypeID, orderStatusID, userDiscountPercentage)
                };
                // SuborderTransportationHandlingCost is not added here. For example, items of 100
                // and 50.50 plus a transportation cost of 10 give 160.50.
                s.SuborderAmountWithTransportationCost = s.OrderItems.Sum(oi => oi.OrderItemAmount) + s.SuborderTransportationCost;
                // Continuing the example, a VAT of 21 adds 33.705 and gives 194.205. No rounding
                // is applied.
                s.SuborderAmountWithTransportationCostAndVAT = OrderItems.AddVAT(s.SuborderAmountWithTransportationCost, vatPercentage);
                list.Add(s);
            }
            return list;
        }

        /// <summary>
        /// The filter is deferred and runs when the item processor enumerates it. The DBNull test
        /// comes first because the &amp;&amp; short-circuits; without it the int cast on a NULL
        /// SuborderID would throw.
        /// </summary>
        private static IEnumerable<DataRow> SuborderItemRows(IEnumerable<DataRow> orderItemRows, int suborderID)
        {
            return orderItemRows.Where(x => x["SuborderID"] != DBNull.Value && (int)x["SuborderID"] == suborderID);
        }
    }

    /// <summary>
    /// Turns "OrderItems" rows into items. Item rows: OrderItemID (int), isInternalStockProduct,
    /// isRejected, isExpressOrder (bit), UserResponse (bit, NULL until the user answers), and the
    /// line amounts ProductPriceAmount, PrintPriceAmount and CostPriceAmount (decimal).
    /// </summary>
    public class OrderItems : BaseClass
    {
        public List<OrderItem> ProcessSimpleOrderDataRows(IEnumerable<DataRow> rows)
        {
            List<OrderItem> list = new List<OrderItem>();
            foreach (DataRow r in rows)
            {
                list.Add(new OrderItem
                {
                    OrderItemID = (int)r["OrderItemID"],
                    isInternalStockProduct = (bool)r["isInternalStockProduct"],
                    isRejected = (bool)r["isRejected"],
                    isExpressOrder = (bool)r["isExpressOrder"],
                    UserResponse = r["UserResponse"] == DBNull.Value ? null : (bool?)r["UserResponse"]
                });
            }
            return list;
        }

        /// <summary>
        /// The item amount is ProductPriceAmount + PrintPriceAmount, and the VAT-inclusive amount
        /// adds vatPercentage (whole percent) to it. Each agreement's first rate gives the product
        /// and print price percentages; its amount is ProductPriceAmount * product percentage /
        /// 100 + PrintPriceAmount * print percentage / 100, and 0 without an agreement or rate.
        /// The parent customer fee is set only when parentCustomerID is set. The remaining tables
        /// and values are taken as the caller sends them and are not read here.
        /// </summary>
        public List<OrderItem> ProcessOrderDataRows(IEnumerable<DataRow> rows,
            IEnumerable<DataRow> productProperties, IEnumerable<DataRow> productOptions,
            IEnumerable<DataRow> productAdditionalCosts, IEnumerable<DataRow> productAdditionalCostsOptions,
            IEnumerable<DataRow> productGovernmentalCosts,
            IEnumerable<DataRow> orderLogos, IEnumerable<DataRow> orderLogoColors, IEnumerable<DataRow> orderItemFiles,
            IEnumerable<DataRow> productionLines, IEnumerable<DataRow> productionLinePrices, IEnumerable<DataRow> productionLinePrintPrices,
            IEnumerable<DataRow> productionLinePriceSupplierProfits, IEnumerable<DataRow> productionLinePriceLinkNetworkCommissions, IEnumerable<DataRow> productionLinePriceCustomerFees,
            IEnumerable<DataRow> orderItemStates, IEnumerable<DataRow> orderItemStateOptions,
            int? parentCustomerID, int customerID,
            SupplierProfit supplierProfit, LinkNetworkCommission linkNetworkCommission, CustomerFee parentCustomerFee, CustomerFee customerFee,
            double? vatPercentage, int? customerSupplierID,
            int paymentTypeID, int orderStatusID, double? userDiscountPercentage)
        {
            // The rates are picked once, before the loop, so every item uses the same ones.
            // FirstOrDefault gives null for an empty list, and any later rates are ignored.
            SupplierProfitRate spr = supplierProfit == null || supplierProfit.SupplierProfitRates == null ? null : supplierProfit.SupplierProfitRates.FirstOrDefault();
            LinkNetworkCommissionRate lncr = linkNetworkCommission == null || linkNetworkCommission.LinkNetworkCommissionRates == null ? null : linkNetworkCommission.LinkNetworkCommissionRates.FirstOrDefault();
            CustomerFeeRate pcfr = parentCustomerFee == null || parentCustomerFee.CustomerFeeRates == null ? null : parentCustomerFee.CustomerFeeRates.FirstOrDefault();
            CustomerFeeRate cfr = customerFee == null || customerFee.CustomerFeeRates == null ? null : customerFee.CustomerFeeRates.FirstOrDefault();

            List<OrderItem> list = new List<OrderItem>();
            foreach (DataRow r in rows)
            {
                // A NULL price column makes its decimal cast throw.
                decimal productPrice = (decimal)r["ProductPriceAmount"];
                decimal printPrice = (decimal)r["PrintPriceAmount"];

                // The profit percentages stay null when the agreement or its rate is missing,
                // while the matching amounts below become 0.
                OrderItem oi = new OrderItem
                {
                    OrderItemID = (int)r["OrderItemID"],
                    isInternalStockProduct = (bool)r["isInternalStockProduct"],
                    isRejected = (bool)r["isRejected"],
                    isExpressOrder = (bool)r["isExpressOrder"],
                    UserResponse = r["UserResponse"] == DBNull.Value ? null : (bool?)r["UserResponse"],
                    OrderItemAmount = productPrice + printPrice,
                    OrderItemProfit = new OrderItemProfit
                    {
                        CostPriceAmount = (decimal)r["CostPriceAmount"],
                        ProductPriceSupplierProfitPercentage = spr == null ? null : (double?)spr.ProductPricePercentage,
                        PrintPriceSupplierProfitPercentage = spr == null ? null : (double?)spr.PrintPricePercentage,
                        ProductPriceLinkNetworkCommissionPercentage = lncr == null ? null : (double?)lncr.ProductPricePercentage,
                        PrintPriceLinkNetworkCommissionPercentage = lncr == null ? null : (double?)lncr.PrintPricePercentage,
                    }
                };
                // With an amount of 120 and a VAT of 21, this gives 145.2; with a null VAT it
                // stays 120.
                oi.OrderItemAmountWithVAT = AddVAT(oi.OrderItemAmount, vatPercentage);
                // With a product price of 100, a print price of 20 and rates of 10 and 5, this
                // gives 10 + 1 = 11.
                oi.OrderItemProfit.SupplierProfitAmount = spr == null ? 0 : Share(productPrice, spr.ProductPricePercentage) + Share(printPrice, spr.PrintPricePercentage);
                oi.OrderItemProfit.LinkNetworkCommissionAmount = lncr == null ? 0 : Share(productPrice, lncr.ProductPricePercentage) + Share(printPrice, lncr.PrintPricePercentage);
                // Without a parent customer, the three parent fee fields are not set here at all.
                if (parentCustomerID != null)
                {
                    oi.OrderItemProfit.ProductPriceParentCustomerFeePercentage = pcfr == null ? null : (double?)pcfr.ProductPricePercentage;
                    oi.OrderItemProfit.PrintPriceParentCustomerFeePercentage = pcfr == null ? null : (double?)pcfr.PrintPricePercentage;
                    oi.OrderItemProfit.ParentCustomerFeeAmount = pcfr == null ? 0 : Share(productPrice, pcfr.ProductPricePercentage) + Share(printPrice, pcfr.PrintPricePercentage);
                }
                // Unlike the parent fee, the customer fee is computed whether or not a parent
                // customer is set.
                oi.OrderItemProfit.CustomerFeeAmount = cfr == null ? 0 : Share(productPrice, cfr.ProductPricePercentage) + Share(printPrice, cfr.PrintPricePercentage);
                list.Add(oi);
            }
            return list;
        }

        /// <summary>
        /// amount plus vatPercentage (whole percent) of it; no VAT when null.
        /// </summary>
        internal static decimal AddVAT(decimal amount, double? vatPercentage)
        {
            // A null percentage counts as 0, so the amount comes back unchanged.
            return amount + Share(amount, vatPercentage ?? 0);
        }

        /// <summary>
        /// Multiplying before dividing keeps the decimal precision; for example, Share(80, 12.5) =
        /// 1000 / 100 = 10. A NaN or infinite percentage makes the decimal conversion throw
        /// OverflowException.
        /// </summary>
        private static decimal Share(decimal amount, double percentage)
        {
            return amount * (decimal)percentage / 100;
        }
    }

    /// <summary>
    /// Agreement rows: SupplierProfitID (int), ValidFrom, ValidTo (datetime). Rate rows:
    /// ProductPricePercentage, PrintPricePercentage (float, whole percent).
    /// </summary>
    public class SupplierProfits : BaseClass
    {
        /// <summary>
        /// rateRows is not read: Orders.ProcessDataSet passes null and attaches the rates itself
        /// through ProcessSupplierProfitRatesDataRows. The same holds for the two classes below.
        /// </summary>
        public List<SupplierProfit> ProcessOrdersDataRows(IEnumerable<DataRow> rows, IEnumerable<DataRow> rateRows)
        {
            // ValidFrom and ValidTo are only copied; no date is checked against them here, and the
            // rate list is left unset.
            List<SupplierProfit> list = new List<SupplierProfit>();
            foreach (DataRow r in rows)
            {
                SupplierProfit sp = new SupplierProfit
                {
                    SupplierProfitID = (int)r["SupplierProfitID"],
                    ValidFrom = (DateTime)r["ValidFrom"],
                    ValidTo = (DateTime)r["ValidTo"]
                };
                list.Add(sp);
            }
            return list;
        }

        public List<SupplierProfitRate> ProcessSupplierProfitRatesDataRows(IEnumerable<DataRow> rows)
        {
            // SQL float reads as double; a NULL or a real column would make these casts throw.
            return rows.Select(r => new SupplierProfitRate
            {
                ProductPricePercentage = (double)r["ProductPricePercentage"],
                PrintPricePercentage = (double)r["PrintPricePercentage"]
            }).ToList();
        }
    }

    /// <summary>
    /// Same row shapes as SupplierProfits, keyed by LinkNetworkCommissionID.
    /// </summary>
    public class LinkNetworkCommissions : BaseClass
    {
        /// <summary>
        /// Same mapping as SupplierProfits.ProcessOrdersDataRows: the dates are only copied and the
        /// rate list is left unset.
        /// </summary>
        public List<LinkNetworkCommission> ProcessOrdersDataRows(IEnumerable<DataRow> rows, IEnumerable<DataRow> rateRows)
        {
            List<LinkNetworkCommission> list = new List<LinkNetworkCommission>();
            foreach (DataRow r in rows)
            {
                LinkNetworkCommission lnc = new LinkNetworkCommission
                {
                    LinkNetworkCommissionID = (int)r["LinkNetworkCommissionID"],
                    ValidFrom = (DateTime)r["ValidFrom"],
                    ValidTo = (DateTime)r["ValidTo"]
                };
                list.Add(lnc);
            }
            return list;
        }

        /// <summary>
        /// The percentages are read as double, so NULL values throw.
        /// </summary>
        public List<LinkNetworkCommissionRate> ProcessLinkNetworkCommissionRatesDataRows(IEnumerable<DataRow> rows)
        {
            return rows.Select(r => new LinkNetworkCommissionRate
            {
                ProductPricePercentage = (double)r["ProductPricePercentage"],
                PrintPricePercentage = (double)r["PrintPricePercentage"]
            }).ToList();
        }
    }

    /// <summary>
    /// Same row shapes as SupplierProfits, keyed by CustomerFeeID.
    /// </summary>
    public class CustomerFees : BaseClass
    {
        /// <summary>
        /// Same mapping as the other agreements: rates are not attached here.
        /// </summary>
        public List<CustomerFee> ProcessOrdersDataRows(IEnumerable<DataRow> rows, IEnumerable<DataRow> rateRows)
        {
            List<CustomerFee> list = new List<CustomerFee>();
            foreach (DataRow r in rows)
            {
                CustomerFee cf = new CustomerFee
                {
                    CustomerFeeID = (int)r["CustomerFeeID"],
                    ValidFrom = (DateTime)r["ValidFrom"],
                    ValidTo = (DateTime)r["ValidTo"]
                };
                list.Add(cf);
            }
            return list;
        }

        /// <summary>
        /// The percentages are read as double, so NULL values throw.
        /// </summary>
        public List<CustomerFeeRate> ProcessCustomerFeeRatesDataRows(IEnumerable<DataRow> rows)
        {
            return rows.Select(r => new CustomerFeeRate
            {
                ProductPricePercentage = (double)r["ProductPricePercentage"],
                PrintPricePercentage = (double)r["PrintPricePercentage"]
            }).ToList();
        }
    }

    /// <summary>
    /// Only the mapping of UPS shipment rows is shown for this class.
    /// </summary>
    public class OrderItemStates : BaseClass
    {
        /// <summary>
        /// "UPSShipment" rows: TransactionIdentifier, SuborderNumber, TransStatus, GraphicImage.
        /// </summary>
        public List<UPSShipment> ProcessUPSShipmentDataRows(IEnumerable<DataRow> rows)
        {
            // Every column is read through ToString, so NULL values become empty strings and
            // GraphicImage is kept as the text it holds.
            return rows.Select(r => new UPSShipment
            {
                TransactionIdentifier = r["TransactionIdentifier"].ToString(),
                SuborderNumber = r["SuborderNumber"].ToString(),
                TransStatus = r["TransStatus"].ToString(),
                GraphicImage = r["GraphicImage"].ToString()
            }).ToList();
        }
    }
}
