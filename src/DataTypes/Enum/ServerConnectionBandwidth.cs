/*
 * Ordered bandwidth tiers with implicit values 0 (Three) through 7 (Unlimited).
 */
namespace Dranetia.Phoenix.DataTypes.Enum
{
    public enum ServerConnectionBandwidth
    {
        Three,
        Ten,
        Fifty,
        OneHundred,
        FiveHundred,
        OneMega,
        FiveMega,
        Unlimited
    }
}
