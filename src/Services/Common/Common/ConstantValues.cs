/*
 * Shared constants: a four-placeholder exception message format and a zero elapsed time.
 */
namespace ATV71Dtm.Services.Common.Common
{
    public class ConstantValues
    {
        public const string _ErrorMsgException = "{0}-{1} : error : exception \"{2}\" : \"{3}\".";
        public const int _NullElapsedTime = 0;
    }
}
