/*
 * Routes storing, fetching and removing data through a kernel service registered as "DtmStorage".
 * Each call passes a transfer type and its arguments to ExecuteInternalService and reads the first
 * element of the object array that comes back. Each operation exists as a static method that takes
 * the kernel explicitly and as an instance method that forwards the kernel given to the
 * constructor. A null kernel, or a null or empty reply, yields false or null instead of an
 * exception. Two nested classes adapt plain delegates to the storage creator interfaces, so
 * callers can supply a lambda that builds missing data.
 */
using ArchitectureLayer.Architecture;
using System.Globalization;

namespace ATV71Dtm.Services.Common.Common
{
    public class DataStorageTools
    {
        //----------------------------------------------------------------------
        //  Constants

        //  Private

        private const string                _FunctionNameDataStorageTools       = "DataStorageTools";

        /// <summary>
        /// Method names, used as the second placeholder in the message formats below.
        /// </summary>
        private const string                _FunctionNameStoreDtmData           = "_StoreDtmData";
        private const string                _FunctionNameGetDtmData             = "_GetDtmData";
        private const string                _FunctionNameRemoveDtmData          = "_RemoveDtmData";
        private const string                _FunctionNameGetDtmDataWithStore    = "_GetDtmDataWithStore";
        private const string                _FunctionNameGetDtmDataWithCreate   = "_GetDtmDataWithCreate";

        private const string                _ParameterNameKernel                = "kernel";

        /// <summary>
        /// Placeholders in order: declaring type's full name, method name, then the parameter or
        /// service name.
        /// </summary>
        private const string                _ErrorMsgParameterCanNotBeNull      = "{0}-{1} : parameter \"{2}\" can not be null.";
        
        private const string                _ErrorMsgCanNotFindService          = "{0}-{1} : can not find service with id \"{2}\".";

        /// <summary>
        /// Slot in the service's reply array from which the stored, fetched or removed object is
        /// read.
        /// </summary>
        private const int                   _ResultDtmStorageServiceReturnIndex = 0;

        //----------------------------------------------------------------------
        //  Fields

        //  Private

        private        IKernel              kernel;

        //----------------------------------------------------------------------
        //  Constructor

        //  Public

        public DataStorageTools(IKernel kernel)
        {
            // The kernel is not checked here. With a null kernel, every instance method returns
            // false or null rather than throwing.
            this.kernel = kernel;
        }

        //----------------------------------------------------------------------
        //  Methods

        //  Public

        public static bool _StoreDtmData(IKernel kernel, string dataId, object data, bool isReadOnly)
        {
            bool    result = false;

            if (kernel != null)
            {
                // Only the store path checks that the service is registered before calling it; the
                // get and remove methods call ExecuteInternalService directly.
                bool    findResult = kernel.ServicesManager.SynchronousServiceRegistered("DtmStorage");

                if (findResult)
                {
                    // Arguments go in this order: transfer type, id, value and read-only flag.
                    object[]    resultReturn = kernel.ServicesManager.ExecuteInternalService("DtmStorage", DtmStorage.TransferType.Store, dataId, data, isReadOnly);

                    if ((resultReturn != null) && (resultReturn.Length > 0))
                    {
                        // Success means the service echoed back the very object passed in. Because
                        // == on object compares references, an equal but distinct copy counts as
                        // failure. Example: storing string s succeeds only if element 0 is that
                        // same instance s. Storing null succeeds if the reply is [null].
                        if (resultReturn[_ResultDtmStorageServiceReturnIndex] == data)
                        {
                            result = true;
                        }
                    }
                }

                else
                {
                    string.Format(CultureInfo.InvariantCulture, _ErrorMsgCanNotFindService, typeof(DataStorageTools).FullName, _FunctionNameStoreDtmData, "DtmStorage");
                }
            }

            else
            {
                string.Format(CultureInfo.InvariantCulture, _ErrorMsgParameterCanNotBeNull, typeof(DataStorageTools).FullName, _FunctionNameStoreDtmData, _ParameterNameKernel);
            }

            return result;
        }

        /// <summary>
        /// Stores the data as writable, with read-only defaulting to false.
        /// </summary>
        public static bool _StoreDtmData(IKernel kernel, string dataId, object data)
        {
            bool    result = _StoreDtmData(kernel, dataId, data, false);

            return result;
        }

        /// <summary>
        /// Instance form of the store call, using the kernel captured by the constructor.
        /// </summary>
        public bool StoreDtmData(string dataId, object data, bool isReadOnly)
        {
            bool    result = _StoreDtmData(this.kernel, dataId, data, isReadOnly);

            return result;
        }

        public bool StoreDtmData(string dataId, object data)
        {
            bool    result = this.StoreDtmData(dataId, data, false);

            return result;
        }

        public static object _GetDtmData(IKernel kernel, string dataId)
        {
            object  result = null;

            if (kernel != null)
            {
                // Fetches by id without the registration check made when storing.
                object[]    resultService = kernel.ServicesManager.ExecuteInternalService("DtmStorage", DtmStorage.TransferType.Get, dataId);

                if ((resultService != null) && (resultService.Length > 0))
                {
                    // A reply whose first element is null gives the same null as an empty reply or
                    // a null kernel, so callers can't tell a missing id from a stored null.
                    result = resultService[_ResultDtmStorageServiceReturnIndex];
                }
            }

            else
            {
                string.Format(CultureInfo.InvariantCulture, _ErrorMsgParameterCanNotBeNull, typeof(DataStorageTools).FullName, _FunctionNameGetDtmData, _ParameterNameKernel);
            }

            return result;
        }

        public static object _GetDtmDataWithStore(IKernel kernel, string dataId, object data)
        {
            object  result = null;

            if (kernel != null)
            {
                // Sends data along with the id. The result is whatever the service puts first in
                // its reply, which need not be the data passed in.
                object[]    resultService = kernel.ServicesManager.ExecuteInternalService("DtmStorage", DtmStorage.TransferType.GetWithStore, dataId, data);

                if ((resultService != null) && (resultService.Length > 0))
                {
                    result = resultService[_ResultDtmStorageServiceReturnIndex];
                }
            }

            else
            {
                string.Format(CultureInfo.InvariantCulture, _ErrorMsgParameterCanNotBeNull, typeof(DataStorageTools).FullName, _FunctionNameGetDtmDataWithStore, _ParameterNameKernel);
            }

            return result;
        }

        public static object _GetDtmDataWithCreate(IKernel kernel, string dataId, DtmStorage.IDataParameterLessCreator dataCreator)
        {
            object  result = null;

            if (kernel != null)
            {
                // Hands the creator to the service, which decides whether to call it. The creator
                // is never called in this class.
                object[]    resultService = kernel.ServicesManager.ExecuteInternalService("DtmStorage", DtmStorage.TransferType.GetWithCreate, dataId, dataCreator);

                if ((resultService != null) && (resultService.Length > 0))
                {
                    result = resultService[_ResultDtmStorageServiceReturnIndex];
                }
            }

            else
            {
                string.Format(CultureInfo.InvariantCulture, _ErrorMsgParameterCanNotBeNull, typeof(DataStorageTools).FullName, _FunctionNameGetDtmDataWithCreate, _ParameterNameKernel);
            }

            return result;
        }

        public static object _GetDtmDataWithCreate(IKernel kernel, string dataId, DtmStorage.IDataParameterizedCreator dataCreator, params object[] creatorArguments)
        {
            object  result = null;

            if (kernel != null)
            {
                // The service receives the creator, a null, then creatorArguments as a single
                // array element. The parameterless overload sends only the creator, so this layout
                // differs between the two overloads.
                object[]    resultService = kernel.ServicesManager.ExecuteInternalService("DtmStorage", DtmStorage.TransferType.GetWithCreate, dataId, dataCreator, null, creatorArguments);

                if ((resultService != null) && (resultService.Length > 0))
                {
                    result = resultService[_ResultDtmStorageServiceReturnIndex];
                }
            }

            else
            {
                string.Format(CultureInfo.InvariantCulture, _ErrorMsgParameterCanNotBeNull, typeof(DataStorageTools).FullName, _FunctionNameGetDtmDataWithCreate, _ParameterNameKernel);
            }

            return result;
        }

        public object GetDtmData(string dataId)
        {
            object  result = _GetDtmData(this.kernel, dataId);

            return result;
        }
        
        public object GetDtmDataWithStore(string dataId, object data)
        {
            object  result = _GetDtmDataWithStore(this.kernel, dataId, data);

            return result;
        }

        public object GetDtmDataWithCreate(string dataId, DtmStorage.IDataParameterLessCreator dataCreator)
        {
            object  result = _GetDtmDataWithCreate(this.kernel, dataId, dataCreator);

            return result;
        }

        /// <summary>
        /// With params, callers can list creator arguments directly; they reach the service packed
        /// into one array.
        /// </summary>
        public object GetDtmDataWithCreate(string dataId, DtmStorage.IDataParameterizedCreator dataCreator, params object[] creatorArguments)
        {
            object  result = _GetDtmDataWithCreate(this.kernel, dataId, dataCreator, creatorArguments);

            return result;
        }

        public static object _RemoveDtmData(IKernel kernel, string dataId)
        {
            object  result = null;

            if (kernel != null)
            {
                // Returns whatever the service puts first in its Remove reply, or null for a null
                // kernel or an empty reply.
                object[]    resultService = kernel.ServicesManager.ExecuteInternalService("DtmStorage", DtmStorage.TransferType.Remove, dataId);

                if ((resultService != null) && (resultService.Length > 0))
                {
                    result = resultService[_ResultDtmStorageServiceReturnIndex];
                }
            }

            else
            {
                string.Format(CultureInfo.InvariantCulture, _ErrorMsgParameterCanNotBeNull, typeof(DataStorageTools).FullName, _FunctionNameRemoveDtmData, _ParameterNameKernel);
            }

            return result;
        }

        public object RemoveDtmData(string dataId)
        {
            object  result = _RemoveDtmData(this.kernel, dataId);

            return result;
        }

        //----------------------------------------------------------------------
        //  Subclasses

        //  Public

        public class DataParameterLessCreatorDefault : DtmStorage.IDataParameterLessCreator
        {
            //------------------------------------------------------------------
            //  Constants

            //  Private

            private const string            _FunctionNameDataParameterLessCreatorDefault    = "DataParameterLessCreatorDefault";

            private const string            _ParameterNameCreateDataHandler                 = "createDataHandler";

            private const string            _ErrorMsgParameterCanNotBeNull                  = "{0}-{1} : parameter \"{2}\" can not be null.";

            //------------------------------------------------------------------
            //  Fields

            //  Private

            private readonly CreateDataDelegate createDataHandler;

            //------------------------------------------------------------------
            //  Constructor

            //  Public

            public DataParameterLessCreatorDefault(CreateDataDelegate createDataHandler)
            {
                // A null handler is accepted here; CreateData would then throw
                // NullReferenceException.
                this.createDataHandler = createDataHandler;
            }

            //------------------------------------------------------------------
            //  Methods

            //  Public

            public object CreateData()
            {
                // Each call runs the delegate again. This class caches nothing, so whether
                // repeated calls share one object depends on the delegate alone.
                return this.createDataHandler();
            }

            //------------------------------------------------------------------
            //  Delegates

            //  Public

            public delegate object CreateDataDelegate();
        }

        /// <summary>
        /// Same adapter for creators that need input: the argument array given to CreateData goes
        /// to the delegate unchanged.
        /// </summary>
        public class DataParameterizedCreatorDefault : DtmStorage.IDataParameterizedCreator
        {
            //------------------------------------------------------------------
            //  Constants

            //  Private

            private const string            _FunctionNameDataParameterizedCreatorDefault    = "DataParameterizedCreatorDefault";

            private const string            _ParameterNameCreateDataHandler                 = "createDataHandler";

            private const string            _ErrorMsgParameterCanNotBeNull                  = "{0}-{1} : parameter \"{2}\" can not be null.";

            //------------------------------------------------------------------
            //  Fields

            //  Private

            private readonly CreateDataDelegate createDataHandler;

            //------------------------------------------------------------------
            //  Constructor

            //  Public

            public DataParameterizedCreatorDefault(CreateDataDelegate createDataHandler)
            {
                this.createDataHandler = createDataHandler;
            }

            //------------------------------------------------------------------
            //  Methods

            //  Public

            public object CreateData(object[] creatorArguments)
            {
                // The array is passed through as is, including when it is null or empty.
                return this.createDataHandler(creatorArguments);
            }

            //------------------------------------------------------------------
            //  Delegates

            //  Public

            public delegate object CreateDataDelegate(object[] creatorArguments);
        }
    }
}
