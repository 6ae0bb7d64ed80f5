/*
 * Enumerations for color bar placement and size, and for the keys used to look up conduits.
 */
namespace ZALVAREN.Conduits
{
    /// <summary>
    /// Results settings cast prompt list indices directly to these values, so the member order must
    /// match the order of the option labels.
    /// </summary>
    public enum ColorBarPosition
    {
        TOP_LEFT,
        TOP_RIGHT,
        BOTTOM_LEFT,
        BOTTOM_RIGHT
    }

    public enum ColorBarSize {
        SMALL,
        MEDIUM,
        LARGE
    }

    public enum LabelType
    {
        UNKNOWN = 0,
        ELEMENTID = 1,
        NODEID = 2,
        MESH = 3,
        COLORBAR = 10,
        VOLTAGE = 100,
        CHARGE = 110,
        CHARGEIN = 111,
        CHARGEOUT = 112,
        DOMAINVOLTAGE = 120,
        ELECTRICFIELD = 130
    }
}
