public static class Item
{
    public enum Ident
    {
        Nail
    }
}
