namespace Caltavex.Utils
{
    /// <summary>Units of storage size; each value is the unit's size in bytes.</summary>
    public enum StorageSizeUnits : long
    {
        /// <summary>A plain count, with no unit: a factor of one.</summary>
        Units = 1,
        Byte = 1,
        KiloByte = 1L << 10,
        MegaByte = 1L << 20,
        GigaByte = 1L << 30,
        TeraByte = 1L << 40,
        PetaByte = 1L << 50,
        ExaByte = 1L << 60
    }
}
