namespace Util
{
    public enum TipoCodigoBarra
    {
        CODE128,
        EAN13,
        EAN8,
        UPCA,
        UPCE
    }
}
