public enum ShopItemProductType
{
}
