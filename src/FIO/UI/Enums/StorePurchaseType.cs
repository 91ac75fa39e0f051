/*
 * Who a store purchase is for, personal or friend, or not set.
 */
namespace FIO.UI.Enums
{
    public enum StorePurchaseType : int
    {
        notSet,
        personal,
        friend
    }
}
