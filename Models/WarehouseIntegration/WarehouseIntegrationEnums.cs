/*
 * Defines numeric states for purchase orders, sales orders and products handled by a warehouse
 * integration; each member has an explicit value, so the numbers stay fixed whatever order members
 * are declared in.
 */
namespace Models.WarehouseIntegration
{
    public enum PurchaseOrderState
    {
        IN_QUEUE = 1,
        SENT_TO_WAREHOUSE = 2,
        RECEIVED = 3,
        CANCELED = 5,
        DEFLECTED = 6,
        ARRIVED = 7,
        START_RECEIVING = 8,
        RECEIVED_WITH_ERROR = 4,
        ERROR = 10,
        UNSUPPORTED_WAREHOUSE = 11
    }
    public enum SalesOrderState
    {
        IN_QUEUE = 1,
        SENT_TO_WAREHOUSE = 2,
        DISPATCHED = 3,
        CANCELED = 5,
        DISPATCHED_WITH_ERROR = 4,
        ERROR = 10,
        UNSUPPORTED_WAREHOUSE = 11,
        SENT_TO_WAREHOUSE_WITH_ERROR = 12
    }

    public enum WarehouseIntegrationProductDeliveryStatus
    {
        /// <summary>
        /// Queue states use 1 and 2, while states reached after sending start at 10.
        /// </summary>
        NEW_IN_QUEUE = 1,
        UPDATED_IN_QUEUE = 2,
        SENT_TO_VENDOR = 10,
        FAILED = 11,
        INTERNAL_ERROR = 12
    }

    public enum WarehouseIntegrationProductStatus
    {
        IN_WAREHOUSE = 0,
        IN_QUEUE = 1,
        ERROR = 2        
    }

    public enum WarehouseIntegrationProductAddUpdateStatus
    {
        ADDED = 1,
        UPDATED = 2,

        ALREADY_IN_LIST = 12,
        NOT_IN_LIST = 13,

        NOT_ISP = 21,
        /// <summary>
        /// Shares the value 21 with NOT_ISP, so the two compare equal.
        /// </summary>
        NO_WAREHOUSE = 21,

        FAILED = 30,
        INTERNAL_ERROR = 31,

        NONE = 900        
    }

}
