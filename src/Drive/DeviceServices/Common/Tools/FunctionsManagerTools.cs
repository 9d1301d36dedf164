/*
 * Keeps, per kernel, links in which activating one function path holds other functions off, by
 * writing the boolean "enabled" attribute under each linked function's "Status" parameter. Callers
 * normally use the static underscore methods, which fetch or create the FunctionsManagerTools
 * stored for the kernel and forward to its instance methods. AddFunctionPathToDisable records a
 * link and creates one nested FunctionManager per disabled path. ActivateFunction and
 * DeactivateFunction then walk those links, making each FunctionManager add or drop one disable
 * owned by the activated path. A FunctionManager keeps per-owner disable counts, turns the
 * attribute off while any count remains and back on when none do, and listens to the attribute so
 * outside changes are counted too; Initialize must run before the link methods act, and Release
 * drops every link and manager.
 */
namespace ATV71Dtm.Drive.DeviceServices.Common.Tools
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using ArchitectureLayer.Architecture;
    using ATV71Dtm.Services.Common.Common;
    using ATV71Dtm.Services.Common.Common.DtmStorage;
    using DD.FM.Architecture;
    using log4net;
    using ParametersManager.Architecture;
    using ParametersManager.Valorizations.Attributes;
    using ParametersManager.Valorizations.Configurations;
    using ParametersManager.Valorizations.Parameters;

    /// <summary>
    /// Instance state is the kernel plus three link tables; every public link method takes
    /// _LockObject, so link changes on one instance run one at a time.
    /// </summary>
    public class FunctionsManagerTools
    {
        /// <summary>
        /// Logger name shared by this class, its static lookup and every nested FunctionManager, so
        /// all their messages go to one log4net logger.
        /// </summary>
        public const string _DtmDriveCommonToolsDebugLoggerId = "Dtm.Drive.Common.Tools";

        /// <summary>
        /// Kernel this instance serves; its DomainId builds the functions manager path and its
        /// ElementsProvider resolves that path.
        /// </summary>
        readonly IKernel kernel;

        /// <summary>
        /// Set by Initialize and cleared by Release; while false, AddFunctionPathToDisable,
        /// RemoveFunctionPathToDisable, ActivateFunction and DeactivateFunction only log an error
        /// (when error logging is enabled) and change nothing.
        /// </summary>
        bool isInitialized = false;

        /// <summary>
        /// Maps an activated function path to the managers of the functions it disables; a key is
        /// added only together with its first manager and removed when its last one goes, so stored
        /// lists are never empty.
        /// </summary>
        Dictionary<string, List<FunctionManager>> activeFunctionPathesFunctionManagers = new Dictionary<string, List<FunctionManager>>();
        /// <summary>
        /// Reverse of the table above: for each manager, the activated paths linked to it. When a
        /// list empties the manager is released and dropped; Release reads these lists to log links
        /// still present.
        /// </summary>
        Dictionary<FunctionManager, List<string>> functionManagersActiveFunctionPathes = new Dictionary<FunctionManager, List<string>>();
        /// <summary>
        /// One manager per disabled function path, keyed by that path, so several activated paths
        /// disabling the same function share one manager and its disable counts.
        /// </summary>
        Dictionary<string, FunctionManager> functionManagers = new Dictionary<string, FunctionManager>();

        /// <summary>
        /// Guards isInitialized and the three tables; each FunctionManager has its own separate
        /// lock for its counts.
        /// </summary>
        readonly object _LockObject = new object();

        readonly ILog commonToolsDebugLogger = LogManager.GetLogger(_DtmDriveCommonToolsDebugLoggerId);

        public FunctionsManagerTools(IKernel kernel)
        {
            this.kernel = kernel;
        }

        protected ILog DebugLogger
        {
            get
            {
                return this.commonToolsDebugLogger;
            }
        }

        const string _FunctionNameAddFunctionPathToDisable = "AddFunctionPathToDisable";
        const string _FunctionNameRemoveFunctionPathToDisable = "RemoveFunctionPathToDisable";
        const string _FunctionNameActivateFunction = "ActivateFunction";
        const string _FunctionNameDeactivateFunction = "DeactivateFunction";
        const string _FunctionNameGetFunctionsManagerBrick = "_GetFunctionsManagerBrick";
        const string _FunctionNameGetFunctionsProvider = "_GetFunctionsProvider";
        const string _FunctionNameGetFunctionsManagerTools = "_GetFunctionsManagerTools";
        const string _FunctionNameGetFunctionsParametersManager = "_GetFunctionsParametersManager";
        const string _FunctionNameRelease = "Release";

        /// <summary>
        /// Every message takes the full type name as {0} and a method name constant as {1}; further
        /// placeholders carry paths or counts.
        /// </summary>
        const string _ErrorMsgCanNotFindFunctionsManagerFromPath = "{0}-{1} : error : can not find functions manager from path \"{2}\".";
        const string _ErrorMsgCanNotFindFunctionsProvider = "{0}-{1} : error : can not find functions provider.";
        const string _ErrorMsgCanNotGetFunctionsManagerTools = "{0}-{1} : error : can not get FunctionsManagerTools instance.";
        const string _ErrorMsgCanNotGetFunctionsParametersManager = "{0}-{1} : error : can not get functions parameters manager.";
        const string _ErrorMsgFunctionHasRemainingLink = "{0}-{1} : error : function with path \"{2}\" has remainding link with function with path \"{3}\".";
        const string _ErrorMsgFunctionsManagerToolsNotInitialized = "{0}-{1} : error : call to a functions manager tools function when functions manager tools not initialized.";

        /// <summary>
        /// Key under which DataStorageTools keeps the per-kernel instance.
        /// </summary>
        const string _StorageId = "FunctionsManagerTools";

        /// <summary>
        /// {0} receives kernel.DomainId; e.g. DomainId "D1" gives
        /// "D1#FunctionModule#FunctionModule.DD.UserFunctions", the element path of the functions
        /// manager brick.
        /// </summary>
        const string _FunctionsManagerPath = "{0}#FunctionModule#FunctionModule.DD.UserFunctions";

        /// <summary>
        /// GetFunctionEnableAttribute walks from a function's configuration to the parameter with
        /// this id, then to the attribute with the next id; that attribute is the switch a
        /// FunctionManager reads and writes.
        /// </summary>
        const string _FunctionStatusParameterId = "Status";
        const string _FunctionEnableAttributeId = "enabled";

        /// <summary>
        /// Only sets the flag; no link or manager is created here, and a second call has no further
        /// effect.
        /// </summary>
        public void Initialize()
        {
            lock (this._LockObject)
            {
                this.isInitialized = true;
            }
        }

        /// <summary>
        /// Does nothing when not initialized. Otherwise each manager is released, which
        /// unsubscribes it and may turn its attribute back on; afterwards all three tables are
        /// emptied and the flag cleared, so the instance can be initialized and used again.
        /// </summary>
        public void Release()
        {
            lock (this._LockObject)
            {
                if (this.isInitialized == true)
                {
                    foreach (KeyValuePair<string, FunctionManager> functionManagerEntry in this.functionManagers)
                    {
                        functionManagerEntry.Value.Release();
                        if (this.DebugLogger.IsErrorEnabled == true)
                        {
                            // Indexing without a check relies on every manager in functionManagers
                            // having a reverse entry, which AddFunctionPathToDisable and
                            // RemoveFunctionPathToDisable keep by adding and removing both
                            // together.
                            List<string> activeFunctionPathesToDisable = this.functionManagersActiveFunctionPathes[functionManagerEntry.Value];
                            int activeFunctionPathesToDisableCount = activeFunctionPathesToDisable.Count;
                            for (int activeFunctionPathesToDisableIndex = 0; activeFunctionPathesToDisableIndex < activeFunctionPathesToDisableCount; activeFunctionPathesToDisableIndex++)
                            {
                                string message = string.Format(CultureInfo.InvariantCulture, _ErrorMsgFunctionHasRemainingLink, this.GetType().FullName, _FunctionNameRelease, functionManagerEntry.Key, activeFunctionPathesToDisable[activeFunctionPathesToDisableIndex]);
                                this.DebugLogger.Error(message);
                            }
                        }
                    }
                    this.activeFunctionPathesFunctionManagers.Clear();
                    this.functionManagersActiveFunctionPathes.Clear();
                    this.functionManagers.Clear();
                    this.isInitialized = false;
                }
            }
        }

        /// <summary>
        /// Links an activated path to a disabled path. Returns false when not initialized or either
        /// path is null or empty, otherwise true, including when the link already exists. Creating
        /// the link does not change the disabled function's attribute; a disable is counted only
        /// when ActivateFunction later runs for the activated path.
        /// </summary>
        public bool AddFunctionPathToDisable(string activatedFunctionPath, string disabledFunctionPath)
        {
            bool retour = false;
            lock (this._LockObject)
            {
                if (this.isInitialized == true)
                {
                    if (string.IsNullOrEmpty(activatedFunctionPath) == false)
                    {
                        if (string.IsNullOrEmpty(disabledFunctionPath) == false)
                        {
                            List<FunctionManager> functionManagers = null;
                            bool functionActivatorAdded = false;
                            if (this.activeFunctionPathesFunctionManagers.ContainsKey(activatedFunctionPath) == false)
                            {
                                functionManagers = new List<FunctionManager>();
                                this.activeFunctionPathesFunctionManagers.Add(activatedFunctionPath, functionManagers);
                            }
                            else
                            {
                                functionManagers = this.activeFunctionPathesFunctionManagers[activatedFunctionPath];
                            }
                            FunctionManager functionManager = null;
                            // Reuses the manager if another activated path already linked this
                            // function. A new one is initialized at once, which reads the enable
                            // attribute and, if it is already off, counts one disable under the
                            // initialize sender id.
                            if (this.functionManagers.ContainsKey(disabledFunctionPath) == true)
                            {
                                functionManager = this.functionManagers[disabledFunctionPath];
                            }
                            else
                            {
                                functionManager = new FunctionManager(disabledFunctionPath, this);
                                functionManager.Initialize();
                                this.functionManagers.Add(disabledFunctionPath, functionManager);
                            }
                            // A repeated call with the same two paths finds the manager already
                            // listed and skips both table updates, so each link is stored once and
                            // one removal call undoes it.
                            functionActivatorAdded = functionManagers.Contains(functionManager);
                            if (functionActivatorAdded == false)
                            {
                                functionManagers.Add(functionManager);
                                List<string> activeFunctionPathes = null;
                                bool activeFunctionPathesAdded = this.functionManagersActiveFunctionPathes.ContainsKey(functionManager);
                                if (activeFunctionPathesAdded == false)
                                {
                                    activeFunctionPathes = new List<string>();
                                    this.functionManagersActiveFunctionPathes.Add(functionManager, activeFunctionPathes);
                                }
                                else
                                {
                                    activeFunctionPathes = this.functionManagersActiveFunctionPathes[functionManager];
                                }
                                activeFunctionPathes.Add(activatedFunctionPath);
                            }
                            retour = true;
                        }
                    }
                }
                else if (this.DebugLogger.IsErrorEnabled == true)
                {
                    string message = string.Format(CultureInfo.InvariantCulture, _ErrorMsgFunctionsManagerToolsNotInitialized, this.GetType().FullName, _FunctionNameAddFunctionPathToDisable);
                    this.DebugLogger.Error(message);
                }
            }
            return retour;
        }

        /// <summary>
        /// Removes one link. Returns true once the activated path has any link, even if the
        /// disabled path was not among them; false when not initialized, either path is null or
        /// empty, or the activated path has no links.
        /// </summary>
        public bool RemoveFunctionPathToDisable(string activatedFunctionPath, string disabledFunctionPath)
        {
            bool retour = false;
            lock (this._LockObject)
            {
                if (this.isInitialized == true)
                {
                    if (string.IsNullOrEmpty(activatedFunctionPath) == false)
                    {
                        if (string.IsNullOrEmpty(disabledFunctionPath) == false)
                        {
                            if (this.activeFunctionPathesFunctionManagers.ContainsKey(activatedFunctionPath) == true)
                            {
                                List<FunctionManager> functionManagers = this.activeFunctionPathesFunctionManagers[activatedFunctionPath];
                                if (this.functionManagers.ContainsKey(disabledFunctionPath) == true)
                                {
                                    FunctionManager functionManager = this.functionManagers[disabledFunctionPath];
                                    if (functionManagers.Contains(functionManager) == true)
                                    {
                                        // ForceEnable drops every disable this activated path
                                        // still holds on the function, whatever its count, so
                                        // repeated ActivateFunction calls cannot leave the
                                        // function held off after the link is gone; the attribute
                                        // goes back on if no other owner holds a disable.
                                        functionManager.ForceEnable(activatedFunctionPath);
                                        functionManagers.Remove(functionManager);
                                        int functionManagersCount = functionManagers.Count;
                                        // The key goes with its last link, keeping the rule that
                                        // stored lists are never empty.
                                        if (functionManagersCount <= 0)
                                        {
                                            this.activeFunctionPathesFunctionManagers.Remove(activatedFunctionPath);
                                        }
                                        List<string> activeFunctionPathes = this.functionManagersActiveFunctionPathes[functionManager];
                                        activeFunctionPathes.Remove(activatedFunctionPath);
                                        // With no activated path left, the manager is released
                                        // (unsubscribed, and its attribute turned on if nothing
                                        // holds it off) and removed from both manager tables;
                                        // FunctionParametersManagerPath equals the
                                        // disabledFunctionPath key it was stored under.
                                        if (activeFunctionPathes.Count <= 0)
                                        {
                                            functionManager.Release();
                                            this.functionManagersActiveFunctionPathes.Remove(functionManager);
                                            this.functionManagers.Remove(functionManager.FunctionParametersManagerPath);
                                        }
                                    }
                                }
                                retour = true;
                            }
                        }
                    }
                }
                else if (this.DebugLogger.IsErrorEnabled == true)
                {
                    string message = string.Format(CultureInfo.InvariantCulture, _ErrorMsgFunctionsManagerToolsNotInitialized, this.GetType().FullName, _FunctionNameRemoveFunctionPathToDisable);
                    this.DebugLogger.Error(message);
                }
            }
            return retour;
        }

        /// <summary>
        /// Adds one disable, owned by activatedFunctionPath, on every function linked to it; an
        /// unknown path does nothing. Each call adds one, so activating a path twice needs two
        /// DeactivateFunction calls before it stops holding those functions off. A null path
        /// reaches Dictionary.ContainsKey, which throws ArgumentNullException.
        /// </summary>
        public void ActivateFunction(string activatedFunctionPath)
        {
            lock (this._LockObject)
            {
                if (this.isInitialized == true)
                {
                    bool functionManagersPresents = this.activeFunctionPathesFunctionManagers.ContainsKey(activatedFunctionPath);
                    if (functionManagersPresents == true)
                    {
                        List<FunctionManager> activeFunctionManagers = this.activeFunctionPathesFunctionManagers[activatedFunctionPath];
                        int functionManagersCount = activeFunctionManagers.Count;
                        for (int functionManagerIndex = 0; functionManagerIndex < functionManagersCount; functionManagerIndex++)
                        {
                            FunctionManager functionManager = activeFunctionManagers[functionManagerIndex];
                            functionManager.Disable(activatedFunctionPath);
                        }
                    }
                }
                else if (this.DebugLogger.IsErrorEnabled == true)
                {
                    string message = string.Format(CultureInfo.InvariantCulture, _ErrorMsgFunctionsManagerToolsNotInitialized, this.GetType().FullName, _FunctionNameActivateFunction);
                    this.DebugLogger.Error(message);
                }
            }
        }

        /// <summary>
        /// Drops one disable owned by the path on each linked function; a function comes back on
        /// only when no owner has a count left. Example: F linked from A1 and A2; activating both
        /// gives {A1:1, A2:1}; deactivating A1 leaves {A2:1} and F stays off; deactivating A2
        /// empties the counts and F is turned on.
        /// </summary>
        public void DeactivateFunction(string deactivatedFunctionPath)
        {
            lock (this._LockObject)
            {
                if (this.isInitialized == true)
                {
                    bool functionManagersPresents = this.activeFunctionPathesFunctionManagers.ContainsKey(deactivatedFunctionPath);
                    if (functionManagersPresents == true)
                    {
                        List<FunctionManager> activeFunctionManagers = this.activeFunctionPathesFunctionManagers[deactivatedFunctionPath];
                        int functionManagersCount = activeFunctionManagers.Count;
                        for (int functionManagerIndex = 0; functionManagerIndex < functionManagersCount; functionManagerIndex++)
                        {
                            FunctionManager functionManager = activeFunctionManagers[functionManagerIndex];
                            functionManager.Enable(deactivatedFunctionPath);
                        }
                    }
                }
                else if (this.DebugLogger.IsErrorEnabled == true)
                {
                    string message = string.Format(CultureInfo.InvariantCulture, _ErrorMsgFunctionsManagerToolsNotInitialized, this.GetType().FullName, _FunctionNameDeactivateFunction);
                    this.DebugLogger.Error(message);
                }
            }
        }

        /// <summary>
        /// Resolves the functions manager brick for this kernel's domain and returns null when the
        /// elements provider yields none. This lookup needs no Initialize and logs its error
        /// without checking IsErrorEnabled.
        /// </summary>
        public FunctionsManagerBrick GetFunctionsManagerBrick()
        {
            FunctionsManagerBrick functionsManager = this.kernel.ElementsProvider.GetElement<FunctionsManagerBrick>(string.Format(_FunctionsManagerPath, this.kernel.DomainId));
            if (functionsManager == null)
            {
                string message = string.Format(CultureInfo.InvariantCulture, _ErrorMsgCanNotFindFunctionsManagerFromPath, typeof(FunctionsManagerTools).FullName, _FunctionNameGetFunctionsManagerBrick, string.Format(_FunctionsManagerPath, this.kernel.DomainId));
                this.DebugLogger.Error(message);
            }
            return functionsManager;
        }

        /// <summary>
        /// Returns the brick's functionsProvider field. A missing brick logs twice, once inside
        /// GetFunctionsManagerBrick and once here, because this check covers both a missing brick
        /// and a null provider.
        /// </summary>
        public IFunctionsProvider GetFunctionsProvider()
        {
            IFunctionsProvider functionsProvider = null;
            FunctionsManagerBrick functionsManager = this.GetFunctionsManagerBrick();
            if (functionsManager != null)
            {
                functionsProvider = functionsManager.functionsProvider;
            }
            if (functionsProvider == null)
            {
                string message = string.Format(CultureInfo.InvariantCulture, _ErrorMsgCanNotFindFunctionsProvider, typeof(FunctionsManagerTools).FullName, _FunctionNameGetFunctionsProvider, string.Format(_FunctionsManagerPath, this.kernel.DomainId));
                this.DebugLogger.Error(message);
            }
            return functionsProvider;
        }

        /// <summary>
        /// Same pattern for the brick's parametersManager field, the store GetFunctionConfiguration
        /// searches by function path.
        /// </summary>
        public IParametersManagerPort GetFunctionsParametersManager()
        {
            IParametersManagerPort functionsParametersManager = null;
            FunctionsManagerBrick functionsManager = this.GetFunctionsManagerBrick();
            if (functionsManager != null)
            {
                functionsParametersManager = functionsManager.parametersManager;
            }
            if (functionsParametersManager == null)
            {
                string message = string.Format(CultureInfo.InvariantCulture, _ErrorMsgCanNotGetFunctionsParametersManager, typeof(FunctionsManagerTools).FullName, _FunctionNameGetFunctionsParametersManager, string.Format(_FunctionsManagerPath, this.kernel.DomainId));
                this.DebugLogger.Error(message);
            }
            return functionsParametersManager;
        }

        /// <summary>
        /// Returns null when the parameters manager is unavailable or the element at functionPath
        /// is not an IConfiguration; a missing path is not logged.
        /// </summary>
        public IConfiguration GetFunctionConfiguration(string functionPath)
        {
            IConfiguration functionConfiguration = null;
            IParametersManagerPort functionsParametersManager = this.GetFunctionsParametersManager();
            if (functionsParametersManager != null)
            {
                functionConfiguration = functionsParametersManager.GetElement(functionPath) as IConfiguration;
            }
            return functionConfiguration;
        }

        /// <summary>
        /// Each of these two lookups adds one step to the chain and returns null as soon as any
        /// step is missing, so callers need only one null check on the final result.
        /// </summary>
        public IParameter GetFunctionStatusParameter(string functionPath)
        {
            IParameter functionStatusParameter = null;
            IConfiguration functionConfiguration = this.GetFunctionConfiguration(functionPath);
            if (functionConfiguration != null)
            {
                functionStatusParameter = functionConfiguration.GetParameter(_FunctionStatusParameterId);
            }
            return functionStatusParameter;
        }

        /// <summary>
        /// Returns the attribute that FunctionManager reads with AsBoolean and writes with
        /// ChangeFrom.
        /// </summary>
        public IAttribute GetFunctionEnableAttribute(string functionPath)
        {
            IAttribute functionEnableAttribute = null;
            IParameter functionStatusParameter = this.GetFunctionStatusParameter(functionPath);
            if (functionStatusParameter != null)
            {
                functionEnableAttribute = functionStatusParameter.GetAttribute(_FunctionEnableAttributeId);
            }
            return functionEnableAttribute;
        }

        /// <summary>
        /// Controls one disabled function. It keeps, per owner id, how many disables that owner
        /// holds; the enable attribute is kept off while any owner has a count and turned on when
        /// the table empties. Owner ids are activated function paths, the initialize sender id, or
        /// the text of an outside sender that changed the attribute.
        /// </summary>
        class FunctionManager
        {
            const string _FunctionNameEnableChangedHandler = "EnableChangedHandler";
            const string _FunctionNameEnable = "Enable";
            const string _FunctionNameDisable = "Disable";
            const string _FunctionNameEnableAttribute = "EnableAttribute";

            const string _ErrorMsgDisableCountInconsistencyFromSender = "{0}-{1} : error : disable count (current value = \"{2}\") inconsistency from sender \"{3}\".";
            const string _ErrorMsgBadAttributeType = "{0}-{1} : error : bad attribute type : found \"{2}\", \"{3}\" was expected.";
            const string _WarningMsgCanNotFindAttribute = "{0}-{1} : warning : can not find attribute from path \"{2}\".";

            /// <summary>
            /// Stored counts lie between 1 and the maximum; an entry that falls to the initial
            /// value is removed, so CanBeEnable only tests whether the table is empty.
            /// </summary>
            const int _DisableCountInitialValue = 0;
            const int _DisableCountMaxValue = int.MaxValue;

            /// <summary>
            /// Owner for a disable found already in place: an attribute that is off on first read
            /// is counted once under this id, and DecreaseDisableCount falls back to it for an
            /// owner holding nothing.
            /// </summary>
            const string _InitializeSenderId = "InitializeSender";
            /// <summary>
            /// Owner id used when an outside change arrives with a null sender.
            /// </summary>
            const string _UnknownSenderId = "UnknownSender";

            /// <summary>
            /// The disabled function's path, used to find the enable attribute and as this
            /// manager's key in the outer table.
            /// </summary>
            readonly string functionParametersManagerPath = string.Empty;

            readonly FunctionsManagerTools functionsManagerTools;

            /// <summary>
            /// Guards disableCounts; the counting helpers lock it again when called from Disable,
            /// Enable or the handler, which works because C# lock is re-entrant on the same thread.
            /// </summary>
            object disableCountLockObject = new object();
            Dictionary<string, int> disableCounts = new Dictionary<string, int>();

            /// <summary>
            /// Cached after the first successful lookup; stays null while the attribute is missing
            /// or not boolean, so each access retries the lookup.
            /// </summary>
            IAttribute enableAttribute = null;

            /// <summary>
            /// Keeps the handler from being attached twice and lets UnsubscribeToEnable do nothing
            /// when nothing was attached.
            /// </summary>
            bool enableSubscribed = false;

            log4net.ILog debugLogger = log4net.LogManager.GetLogger(FunctionsManagerTools._DtmDriveCommonToolsDebugLoggerId);

            /// <summary>
            /// Re-entry guard: initialization reads EnableAttribute, and that first successful read
            /// itself calls InitializeEnableAttributePart; the flag makes the inner call return at
            /// once, so the initial disable is counted once and the handler attached once.
            /// </summary>
            private bool isInitializingEnableAttributePart = false;

            /// <summary>
            /// Function manager constructor.
            /// </summary>
            public FunctionManager(string parametersManagerPath, FunctionsManagerTools functionsManagerTools)
            {
                this.functionParametersManagerPath = parametersManagerPath;
                this.functionsManagerTools = functionsManagerTools;
            }

            private log4net.ILog DebugLogger
            {
                get
                {
                    return this.debugLogger;
                }
            }

            public string FunctionParametersManagerPath
            {
                get
                {
                    return this.functionParametersManagerPath;
                }
            }

            /// <summary>
            /// True when no owner holds a disable. It reads the table without locking, and every
            /// caller here calls it while holding disableCountLockObject.
            /// </summary>
            public bool CanBeEnable()
            {
                bool retour = true;
                if (this.disableCounts.Count > 0)
                {
                    retour = false;
                }
                return retour;
            }

            /// <summary>
            /// Looks the attribute up through the outer class on first use. AsBoolean is called
            /// once as a type test: an InvalidOperationException marks a non-boolean attribute,
            /// which is logged and not cached. If the lookup first succeeds after Initialize, this
            /// getter still runs the initialize step then, counting an initial disable and
            /// attaching the handler.
            /// </summary>
            private IAttribute EnableAttribute
            {
                get
                {
                    if (this.enableAttribute == null)
                    {
                        this.enableAttribute = this.functionsManagerTools.GetFunctionEnableAttribute(this.FunctionParametersManagerPath);
                        if (this.enableAttribute != null)
                        {
                            bool isCorrectAttributeType = true;
                            try
                            {
                                this.enableAttribute.AsBoolean();
                            }
                            catch (InvalidOperationException)
                            {
                                isCorrectAttributeType = false;
                            }
                            if (isCorrectAttributeType == true)
                            {
                                this.InitializeEnableAttributePart();
                            }
                            else
                            {
                                if (this.DebugLogger.IsErrorEnabled == true)
                                {
                                    string message = string.Format(CultureInfo.InvariantCulture, _ErrorMsgBadAttributeType, typeof(FunctionsManagerTools).FullName, _FunctionNameEnableAttribute, this.enableAttribute.GetType().FullName, typeof(BooleanAttribute).FullName);
                                    this.DebugLogger.Error(message);
                                }
                                this.enableAttribute = null;
                            }
                        }
                        else
                        {
                            if (this.DebugLogger.IsWarnEnabled == true)
                            {
                                string message = string.Format(CultureInfo.InvariantCulture, _WarningMsgCanNotFindAttribute, typeof(FunctionsManagerTools).FullName, _FunctionNameEnableAttribute, this.FunctionParametersManagerPath);
                                this.DebugLogger.Warn(message);
                            }
                        }
                    }
                    return this.enableAttribute;
                }
            }

            public void Initialize()
            {
                this.InitializeEnableAttributePart();
            }

            public void Release()
            {
                this.ReleaseEnableAttributePart();
            }

            /// <summary>
            /// Adds one count for ownerId and, since a count is then held, turns the attribute off
            /// if it is on. The result is ChangeFrom's result when the attribute was written,
            /// otherwise whether the count was added; a count already at int.MaxValue stays there
            /// and is logged.
            /// </summary>
            public bool Disable(string ownerId)
            {
                bool retour = false;
                lock (this.disableCountLockObject)
                {
                    retour = this.IncreaseDisableCount(ownerId);
                    if (retour == false)
                    {
                        if (this.DebugLogger.IsErrorEnabled == true)
                        {
                            string message = string.Format(CultureInfo.InvariantCulture, _ErrorMsgDisableCountInconsistencyFromSender, typeof(FunctionsManagerTools).FullName, _FunctionNameEnable, this.GetDisableCount(ownerId), this);
                            this.DebugLogger.Error(message);
                        }
                    }
                    bool functionCanNotBeEnabled = !this.CanBeEnable();
                    if (functionCanNotBeEnabled == true && EnableAttribute != null)
                    {
                        if (EnableAttribute.AsBoolean() == true)
                        {
                            retour = EnableAttribute.ChangeFrom(this, false);
                        }
                    }
                }
                return retour;
            }

            /// <summary>
            /// Removes every count ownerId holds in one step, treats that as success, then turns
            /// the attribute on if nothing else is held; used when a link is removed.
            /// </summary>
            public bool ForceEnable(string ownerId)
            {
                return this.Enable(ownerId, true);
            }

            public bool Enable(string ownerId)
            {
                return this.Enable(ownerId, false);
            }

            private void InitializeEnableAttributePart()
            {
                if (this.isInitializingEnableAttributePart == false)
                {
                    this.isInitializingEnableAttributePart = true;
                    this.InitializeDisableCount();
                    this.SubscribeToEnable();
                    this.isInitializingEnableAttributePart = false;
                }
            }

            /// <summary>
            /// Detaches the handler before the counts are released, so the handler no longer
            /// adjusts counts while the table is cleared.
            /// </summary>
            private void ReleaseEnableAttributePart()
            {
                this.UnsubscribeToEnable();
                this.ReleaseDisableCount();
            }

            /// <summary>
            /// An attribute already off when first seen counts as one disable held by the
            /// initialize sender, so it keeps the function off until some owner's decrease falls
            /// back to it.
            /// </summary>
            private void InitializeDisableCount()
            {
                if (this.EnableAttribute != null)
                {
                    if (this.EnableAttribute.AsBoolean() == false)
                    {
                        this.IncreaseDisableCount(_InitializeSenderId);
                    }
                }
            }

            /// <summary>
            /// Turns the attribute back on only when no owner holds a disable; if counts remain the
            /// attribute keeps its value, and the table is cleared in both cases.
            /// </summary>
            private void ReleaseDisableCount()
            {
                lock (this.disableCountLockObject)
                {
                    bool functionCanBeEnabled = this.CanBeEnable();
                    if (functionCanBeEnabled == true && EnableAttribute != null)
                    {
                        bool isEnabled = EnableAttribute.AsBoolean();
                        if (isEnabled == false)
                        {
                            EnableAttribute.ChangeFrom(this, true);
                        }
                    }
                    this.disableCounts.Clear();
                }
            }

            /// <summary>
            /// Removes ownerId's entry whatever its count; an absent owner is ignored.
            /// </summary>
            private void ReleaseDisableCount(string ownerId)
            {
                lock (this.disableCountLockObject)
                {
                    bool ownerIdPresent = this.disableCounts.ContainsKey(ownerId);
                    if (ownerIdPresent == true)
                    {
                        this.disableCounts.Remove(ownerId);
                    }
                }
            }

            /// <summary>
            /// Creates the owner at 0 and adds one, e.g. a first call gives 1, a second 2. Returns
            /// false only when the count is already int.MaxValue; it then stays there and the entry
            /// remains.
            /// </summary>
            private bool IncreaseDisableCount(string ownerId)
            {
                bool retour = false;
                lock (this.disableCountLockObject)
                {
                    bool ownerIdPresent = this.disableCounts.ContainsKey(ownerId);
                    if (ownerIdPresent == false)
                    {
                        this.disableCounts.Add(ownerId, _DisableCountInitialValue);
                    }
                    if (this.disableCounts[ownerId] < _DisableCountMaxValue)
                    {
                        this.disableCounts[ownerId] = this.disableCounts[ownerId] + 1;
                        retour = true;
                    }
                }
                return retour;
            }

            /// <summary>
            /// Takes one count from ownerId; if that owner holds nothing but the initialize sender
            /// does, that count is taken instead, e.g. {InitializeSender:1} with a decrease for
            /// "A1" leaves the table empty. Returns false when neither has a count; an entry
            /// reaching zero is removed.
            /// </summary>
            private bool DecreaseDisableCount(string ownerId)
            {
                bool retour = false;
                lock (this.disableCountLockObject)
                {
                    bool ownerIdPresent = this.disableCounts.ContainsKey(ownerId);
                    if (ownerIdPresent == false)
                    {
                        bool initializeSenderIdPresent = this.disableCounts.ContainsKey(_InitializeSenderId);
                        if (initializeSenderIdPresent == true)
                        {
                            ownerId = _InitializeSenderId;
                            ownerIdPresent = true;
                        }
                    }
                    if (ownerIdPresent == true && this.disableCounts[ownerId] > _DisableCountInitialValue)
                    {
                        this.disableCounts[ownerId] = this.disableCounts[ownerId] - 1;
                        if (this.disableCounts[ownerId] <= _DisableCountInitialValue)
                        {
                            this.disableCounts.Remove(ownerId);
                        }
                        retour = true;
                    }
                }
                return retour;
            }

            /// <summary>
            /// Returns 0 for an absent owner; used only to fill log messages.
            /// </summary>
            private int GetDisableCount(string ownerId)
            {
                int retour = _DisableCountInitialValue;
                if (this.disableCounts.ContainsKey(ownerId) == true)
                {
                    retour = this.disableCounts[ownerId];
                }
                return retour;
            }

            /// <summary>
            /// Without force, drops one count through DecreaseDisableCount and logs when nothing
            /// could be dropped; with force, removes the owner's whole entry and counts that as
            /// success. Either way, when no owner holds a disable and the attribute is off, it is
            /// turned on and the result becomes ChangeFrom's result.
            /// </summary>
            private bool Enable(string ownerId, bool forceEnable)
            {
                bool retour = false;
                lock (this.disableCountLockObject)
                {
                    if (forceEnable == false)
                    {
                        retour = this.DecreaseDisableCount(ownerId);
                    }
                    else
                    {
                        this.ReleaseDisableCount(ownerId);
                        retour = true;
                    }
                    if (retour == false)
                    {
                        if (this.DebugLogger.IsErrorEnabled == true)
                        {
                            string message = string.Format(CultureInfo.InvariantCulture, _ErrorMsgDisableCountInconsistencyFromSender, typeof(FunctionsManagerTools).FullName, _FunctionNameDisable, this.GetDisableCount(ownerId), this);
                            this.DebugLogger.Error(message);
                        }
                    }

                    bool functionCanBeEnabled = this.CanBeEnable();
                    if (functionCanBeEnabled == true && EnableAttribute != null)
                    {
                        if (EnableAttribute.AsBoolean() == false)
                        {
                            retour = EnableAttribute.ChangeFrom(this, true);
                        }
                    }
                }
                return retour;
            }

            /// <summary>
            /// Handles attribute changes from any sender other than this manager, which passes
            /// itself to ChangeFrom and is skipped here. The sender's text becomes the owner id.
            /// Switching on removes one of that sender's counts or the initialize count; if others
            /// still hold disables the value is forced back off. Example: counts {A1:1}, another
            /// sender switches it on, nothing is removed, an error is logged and the attribute is
            /// set off again. Switching off counts a disable held by the sender.
            /// </summary>
            void EnableChangedHandler(object sender, IAttribute attribute)
            {
                if (sender != this)
                {
                    lock (this.disableCountLockObject)
                    {
                        string senderId = _UnknownSenderId;
                        if (sender != null)
                        {
                            senderId = sender.ToString();
                        }
                        bool enable = attribute.AsBoolean();
                        if (enable == true)
                        {
                            bool disableDecreased = this.DecreaseDisableCount(senderId);
                            if (disableDecreased == false)
                            {
                                if (this.DebugLogger.IsErrorEnabled == true)
                                {
                                    string message = string.Format(CultureInfo.InvariantCulture, _ErrorMsgDisableCountInconsistencyFromSender, typeof(FunctionsManagerTools).FullName, _FunctionNameEnableChangedHandler, this.GetDisableCount(senderId), senderId);
                                    this.DebugLogger.Error(message);
                                }
                            }
                            bool functionCanBeEnabled = this.CanBeEnable();
                            if (functionCanBeEnabled == false)
                            {
                                EnableAttribute.ChangeFrom(this, false);
                            }
                        }
                        else
                        {
                            bool disableIncreased = this.IncreaseDisableCount(senderId);
                            if (disableIncreased == false)
                            {
                                if (this.DebugLogger.IsErrorEnabled == true)
                                {
                                    string message = string.Format(CultureInfo.InvariantCulture, _ErrorMsgDisableCountInconsistencyFromSender, typeof(FunctionsManagerTools).FullName, _FunctionNameEnableChangedHandler, this.GetDisableCount(senderId), senderId);
                                    this.DebugLogger.Error(message);
                                }
                            }
                            bool functionCanBeEnabled = this.CanBeEnable();
                            if (functionCanBeEnabled == true)
                            {
                                EnableAttribute.ChangeFrom(this, true);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Attaches the handler at most once; returns false only when not yet attached and the
            /// attribute cannot be found, so a later call can retry.
            /// </summary>
            private bool SubscribeToEnable()
            {
                bool retour = false;
                if (this.enableSubscribed == false)
                {
                    if (EnableAttribute != null)
                    {
                        EnableAttribute.ValueChanged += this.EnableChangedHandler;
                        this.enableSubscribed = true;
                        retour = true;
                    }
                }
                else
                {
                    retour = true;
                }
                return retour;
            }

            /// <summary>
            /// Detaches the handler if attached; returns false only when attached but the attribute
            /// cannot be read now.
            /// </summary>
            private bool UnsubscribeToEnable()
            {
                bool retour = false;
                if (this.enableSubscribed == true)
                {
                    if (EnableAttribute != null)
                    {
                        EnableAttribute.ValueChanged -= this.EnableChangedHandler;
                        this.enableSubscribed = false;
                        retour = true;
                    }
                }
                else
                {
                    retour = true;
                }
                return retour;
            }
        }

        /// <summary>
        /// Fetches the kernel's stored instance and forwards; returns false when no instance can be
        /// had, and otherwise the instance method's result.
        /// </summary>
        public static bool _AddFunctionPathToDisable(IKernel kernel, string activatedFunctionPath, string disabledFunctionPath)
        {
            bool retour = false;
            FunctionsManagerTools functionsManagerTools = FunctionsManagerTools._GetFunctionsManagerTools(kernel);
            if (functionsManagerTools != null)
            {
                retour = functionsManagerTools.AddFunctionPathToDisable(activatedFunctionPath, disabledFunctionPath);
            }
            return retour;
        }

        /// <summary>
        /// Same forwarding for link removal; false when no instance can be had.
        /// </summary>
        public static bool _RemoveFunctionPathToDisable(IKernel kernel, string activatedFunctionPath, string disabledFunctionPath)
        {
            bool retour = false;
            FunctionsManagerTools functionsManagerTools = FunctionsManagerTools._GetFunctionsManagerTools(kernel);
            if (functionsManagerTools != null)
            {
                retour = functionsManagerTools.RemoveFunctionPathToDisable(activatedFunctionPath, disabledFunctionPath);
            }
            return retour;
        }

        /// <summary>
        /// Forwards to ActivateFunction; does nothing when no instance can be had.
        /// </summary>
        public static void _ActivateFunction(IKernel kernel, string activatedFunctionPath)
        {
            FunctionsManagerTools functionsManagerTools = FunctionsManagerTools._GetFunctionsManagerTools(kernel);
            if (functionsManagerTools != null)
            {
                functionsManagerTools.ActivateFunction(activatedFunctionPath);
            }
        }

        /// <summary>
        /// Forwards to DeactivateFunction; does nothing when no instance can be had.
        /// </summary>
        public static void _DeactivateFunction(IKernel kernel, string deactivatedFunctionPath)
        {
            FunctionsManagerTools functionsManagerTools = FunctionsManagerTools._GetFunctionsManagerTools(kernel);
            if (functionsManagerTools != null)
            {
                functionsManagerTools.DeactivateFunction(deactivatedFunctionPath);
            }
        }

        /// <summary>
        /// Asks DataStorageTools for the object under _StorageId for this kernel, handing over the
        /// creator and the kernel as its argument; the as cast turns any other stored type into
        /// null, which is logged. Initialize is not called here, and the link methods on the
        /// returned instance act only after it has run.
        /// </summary>
        public static FunctionsManagerTools _GetFunctionsManagerTools(IKernel kernel)
        {
            FunctionsManagerTools functionsManagerTools = DataStorageTools._GetDtmDataWithCreate(kernel, _StorageId, _FunctionsManagerToolsCreator, new object[] { kernel }) as FunctionsManagerTools;
            if (functionsManagerTools == null)
            {
                ILog DebugLogger = LogManager.GetLogger(_DtmDriveCommonToolsDebugLoggerId);
                if (DebugLogger != null)
                {
                    if (DebugLogger.IsErrorEnabled == true)
                    {
                        string message = string.Format(CultureInfo.InvariantCulture, _ErrorMsgCanNotGetFunctionsManagerTools, typeof(FunctionsManagerTools).FullName, _FunctionNameGetFunctionsManagerTools);
                        DebugLogger.Error(message);
                    }
                }
            }
            return functionsManagerTools;
        }

        /// <summary>
        /// These lookup wrappers return null when no instance can be had; otherwise they return
        /// what the instance method returns, including its own null results.
        /// </summary>
        public static FunctionsManagerBrick _GetFunctionsManagerBrick(IKernel kernel)
        {
            FunctionsManagerBrick functionsManager = null;
            FunctionsManagerTools functionsManagerTools = FunctionsManagerTools._GetFunctionsManagerTools(kernel);
            if (functionsManagerTools != null)
            {
                functionsManager = functionsManagerTools.GetFunctionsManagerBrick();
            }
            return functionsManager;
        }

        public static IFunctionsProvider _GetFunctionsProvider(IKernel kernel)
        {
            IFunctionsProvider functionsProvider = null;
            FunctionsManagerTools functionsManagerTools = FunctionsManagerTools._GetFunctionsManagerTools(kernel);
            if (functionsManagerTools != null)
            {
                functionsProvider = functionsManagerTools.GetFunctionsProvider();
            }
            return functionsProvider;
        }

        public static IParametersManagerPort _GetFunctionsParametersManager(IKernel kernel)
        {
            IParametersManagerPort functionsParametersManager = null;
            FunctionsManagerTools functionsManagerTools = FunctionsManagerTools._GetFunctionsManagerTools(kernel);
            if (functionsManagerTools != null)
            {
                functionsParametersManager = functionsManagerTools.GetFunctionsParametersManager();
            }
            return functionsParametersManager;
        }

        public static IConfiguration _GetFunctionConfiguration(IKernel kernel, string functionPath)
        {
            IConfiguration functionConfiguration = null;
            FunctionsManagerTools functionsManagerTools = FunctionsManagerTools._GetFunctionsManagerTools(kernel);
            if (functionsManagerTools != null)
            {
                functionConfiguration = functionsManagerTools.GetFunctionConfiguration(functionPath);
            }
            return functionConfiguration;
        }

        public static IParameter _GetFunctionStatusParameter(IKernel kernel, string functionPath)
        {
            IParameter functionStatusParameter = null;
            FunctionsManagerTools functionsManagerTools = FunctionsManagerTools._GetFunctionsManagerTools(kernel);
            if (functionsManagerTools != null)
            {
                functionStatusParameter = functionsManagerTools.GetFunctionStatusParameter(functionPath);
            }
            return functionStatusParameter;
        }

        public static IAttribute _GetFunctionEnableAttribute(IKernel kernel, string functionPath)
        {
            IAttribute functionEnableAttribute = null;
            FunctionsManagerTools functionsManagerTools = FunctionsManagerTools._GetFunctionsManagerTools(kernel);
            if (functionsManagerTools != null)
            {
                functionEnableAttribute = functionsManagerTools.GetFunctionEnableAttribute(functionPath);
            }
            return functionEnableAttribute;
        }

        /// <summary>
        /// Builds an instance from the first argument, which _GetFunctionsManagerTools supplies as
        /// the kernel; a non-kernel argument becomes a null kernel.
        /// </summary>
        private static object _CreateFunctionsManagerTools(object[] arguments)
        {
            return new FunctionsManagerTools(arguments[0] as IKernel);
        }

        /// <summary>
        /// Creator passed to DataStorageTools; held in a static field so every lookup hands over
        /// the same creator object.
        /// </summary>
        private static IDataParameterizedCreator _FunctionsManagerToolsCreator = new DataStorageTools.DataParameterizedCreatorDefault(_CreateFunctionsManagerTools);
    }
}
