/// <summary>
/// Defines bit-flag constants packed into a uint, where each two-bit slot holds a negative flag and
/// a positive flag. Five slots in bits 0 to 9 form the hard group, and the same five slots shifted
/// up by 16 form the soft group. The All masks set one flag in every slot of a group, so a whole
/// group can be tested or cleared with one mask.
/// </summary>
public static class CollLock
{
    public const uint None = 0;
    public const uint Negative = 1U << 0;
    public const uint Positive = 1U << 1;
    public const uint Axis = (Negative | Positive);

    /// <summary>
    /// Negative repeated at every second bit gives 0x155, and PositiveHardAll gives 0x2AA; together
    /// they cover bits 0 to 9.
    /// </summary>
    public const uint NegativeHardAll = Negative << 0 | Negative << 2 | Negative << 4 | Negative << 6 | Negative << 8;
    public const uint PositiveHardAll = Positive << 0 | Positive << 2 | Positive << 4 | Positive << 6 | Positive << 8;
    public const uint AxisHardAll = NegativeHardAll | PositiveHardAll;

    /// <summary>
    /// Shifting by 16 puts the soft flags at bits 16 and 17, clear of the hard group's bits.
    /// </summary>
    public const uint NegativeSoft = Negative << 16;
    public const uint PositiveSoft = Positive << 16;
    public const uint AxisSoft = (NegativeSoft | PositiveSoft);
    public const uint NegativeSoftAll = NegativeSoft << 0 | NegativeSoft << 2 | NegativeSoft << 4 | NegativeSoft << 6 | NegativeSoft << 8;
    public const uint PositiveSoftAll = PositiveSoft << 0 | PositiveSoft << 2 | PositiveSoft << 4 | PositiveSoft << 6 | PositiveSoft << 8;
    public const uint AxisSoftAll = NegativeSoftAll | PositiveSoftAll;

    public const uint NegativeAll = NegativeHardAll | NegativeSoftAll;
    public const uint PositiveAll = PositiveHardAll | PositiveSoftAll;
    public const uint AxisAll = NegativeAll | PositiveAll;
}
