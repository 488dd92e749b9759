namespace PlusDomain;

// Unit ownership and billable status
public enum OwnStatusID
{   
    NOSTATUS = 0,
    SALE = 1,
    LEASE = 2,
    UNBILLED = 3,
    DEMO = 4,
    NOCHARGE = 5,
    TEST = 6,
    STOCK = 7,
    SCRAPPED = 8,
    STOLEN = 9,
    CONVERTED = 10
}
