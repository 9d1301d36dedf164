namespace ATV71Dtm.Services.Common.Common.DtmStorage
{
    /// <summary>
    /// Makes the data of a get-with-create request when nothing is stored yet.
    /// </summary>
    public interface IDataParameterLessCreator
    {
        object CreateData();
    }
}
