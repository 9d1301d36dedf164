namespace ATV71Dtm.Services.Common.Common.DtmStorage
{
    /// <summary>
    /// The request that DataStorageTools sends first in the argument array of the "DtmStorage"
    /// service.
    /// </summary>
    public enum TransferType
    {
        Store,
        Get,
        GetWithStore,
        GetWithCreate,
        Remove
    }
}
