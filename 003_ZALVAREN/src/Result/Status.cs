namespace ZALVAREN.ResultCodes
{
    /// <summary>
    /// Status of execution (return value) of external calculation program beeing nonzero </br>
    /// An error message should provide more details
    /// </summary>s
    public enum Status
    {
        /// <summary>
        /// SUCCESS is the only zero value, so any nonzero return code means the external
        /// calculation failed.
        /// </summary>
        SUCCESS = 0,
        FAILURE = 1,

        /// Unknown error
        ERROR_UNKNOWN = 2,

        /// Insufficient memory
        ERROR_MEMORY = 10,

        /// No floating license
        ERROR_LICENSE = 20,

        /// Network problems
        ERROR_NETWORK = 30
    }
}
