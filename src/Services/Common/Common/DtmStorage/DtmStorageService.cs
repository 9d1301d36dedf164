using System.Collections.Generic;

namespace ATV71Dtm.Services.Common.Common.DtmStorage
{
    /// <summary>
    /// Keeps data by identifier for one kernel, which registers Execute as its synchronous service
    /// "DtmStorage". Execute answers the argument arrays that DataStorageTools sends, and its value
    /// is always the first element of the array it returns.
    /// </summary>
    public class DtmStorageService
    {
        //----------------------------------------------------------------------
        //  Constants

        //  Private

        private const int                   _ArgumentIndexTransferType          = 0;
        private const int                   _ArgumentIndexDataId                = 1;
        private const int                   _ArgumentIndexData                  = 2;
        private const int                   _ArgumentIndexIsReadOnly            = 3;
        private const int                   _ArgumentIndexCreatorArguments      = 4;

        //----------------------------------------------------------------------
        //  Fields

        //  Private

        private readonly object                     _LockObject     = new object();

        private readonly Dictionary<string, object> datas           = new Dictionary<string, object>();

        private readonly HashSet<string>            readOnlyDataIds = new HashSet<string>();

        //----------------------------------------------------------------------
        //  Methods

        //  Public

        /// <summary>
        /// [Store, dataId, data, isReadOnly] keeps the data unless a read-only entry is kept, and
        /// gives what is kept. [Get, dataId] gives what is kept, or null. [GetWithStore, dataId,
        /// data] and [GetWithCreate, dataId, creator(, null, creatorArguments)] give what is kept,
        /// keeping the given or created data first when nothing is. [Remove, dataId] removes the
        /// entry and gives what it held, or null.
        /// </summary>
        public object[] Execute(params object[] arguments)
        {
            object          result          = null;
            TransferType    transferType    = (TransferType)arguments[_ArgumentIndexTransferType];
            string          dataId          = (string)arguments[_ArgumentIndexDataId];

            lock (this._LockObject)
            {
                bool    dataPresent = this.datas.TryGetValue(dataId, out result);

                switch (transferType)
                {
                    case TransferType.Store:
                        if (this.readOnlyDataIds.Contains(dataId) == false)
                        {
                            result = arguments[_ArgumentIndexData];
                            this.datas[dataId] = result;
                            if ((bool)arguments[_ArgumentIndexIsReadOnly] == true)
                            {
                                this.readOnlyDataIds.Add(dataId);
                            }
                        }
                        break;

                    case TransferType.GetWithStore:
                        if (dataPresent == false)
                        {
                            result = arguments[_ArgumentIndexData];
                            this.datas.Add(dataId, result);
                        }
                        break;

                    case TransferType.GetWithCreate:
                        if (dataPresent == false)
                        {
                            if (arguments.Length > _ArgumentIndexCreatorArguments)
                            {
                                result = ((IDataParameterizedCreator)arguments[_ArgumentIndexData]).CreateData((object[])arguments[_ArgumentIndexCreatorArguments]);
                            }
                            else
                            {
                                result = ((IDataParameterLessCreator)arguments[_ArgumentIndexData]).CreateData();
                            }
                            this.datas.Add(dataId, result);
                        }
                        break;

                    case TransferType.Remove:
                        this.datas.Remove(dataId);
                        this.readOnlyDataIds.Remove(dataId);
                        break;
                }
            }

            return new object[] { result };
        }
    }
}
