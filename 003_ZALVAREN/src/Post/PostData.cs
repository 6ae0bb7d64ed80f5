using ZALVAREN.Extensions;

namespace ZALVAREN.Post
{
    /// <summary>
    /// Definition of the result entity
    /// referanced on the result driving entity
    /// </summary>
    public enum ResultEntity
    {
        /// <summary>
        /// Results on nodes
        /// </summary>
        NODE,

        /// <summary>
        /// Results on elements
        /// </summary>
        ELEMENT,
    }


    /// <summary>
    /// Values shown to the user come from ResultData.DataTypes; UNKNOWN is -1, so it stays apart
    /// from the valid values that start at 1.
    /// </summary>
    public enum ResultType
    {
        UNKNOWN = -1,

        /// <summary>
        /// In SettingsResults these three types colour the faces of the grid mesh, while the others
        /// colour the vertices of the evaluation mesh.
        /// </summary>
        VOLTAGE = 1,
        CHARGEIN = 2,
        CHARGEOUT = 3,

        DOMAINVOLTAGE = 4,
        ELECTRICFIELD = 5
    }
}
