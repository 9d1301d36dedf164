namespace ATV71Dtm.Services.Common.Common.DtmStorage
{
    /// <summary>
    /// Makes the data of a get-with-create request from the creator arguments sent with it.
    /// </summary>
    public interface IDataParameterizedCreator
    {
        object CreateData(object[] creatorArguments);
    }
}
