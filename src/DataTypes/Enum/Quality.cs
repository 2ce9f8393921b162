/*
 * Quality levels whose underlying integers match their names: 25, 50 and 90.
 */
namespace Dranetia.Phoenix.DataTypes.Enum
{
    public enum Quality
    {
        TwentyFive = 25,
        Fifty = 50,
        Ninety = 90
    }
}
