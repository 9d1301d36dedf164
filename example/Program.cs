/*
 * Builds a kernel for domain "D1" the way a host would: a DtmStorageService registered as the
 * "DtmStorage" synchronous service, and a functions brick whose parameters manager holds functions
 * A and B, each with an "enabled" Status attribute set to true. It then initializes the kernel's
 * FunctionsManagerTools. Next it stores one entry through DataStorageTools and reads it back. It
 * links A to disable B and prints B's enabled value as A is activated, deactivated, activated
 * again and unlinked, then releases the tools. With two arguments it also checks a file against an
 * MD5 given in hex, then loads and frees it as a native library.
 */
namespace Example
{
    using System;
    using ArchitectureLayer.Architecture;
    using ATV71Dtm.Drive.DeviceServices.Common.Tools;
    using ATV71Dtm.Services.Common.Common;
    using ATV71Dtm.Services.Common.Common.DtmStorage;
    using DD.FM.Architecture;
    using ParametersManager.Architecture;
    using ParametersManager.Valorizations.Attributes;
    using ParametersManager.Valorizations.Configurations;
    using ParametersManager.Valorizations.Parameters;

    /// <summary>
    /// Does a host program's part on the stand-in kernel, then runs each job of the library and
    /// prints what it returns.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            //------------------------------------------------------------------
            //  Host part: a kernel with the storage service and two functions

            Kernel kernel = new Kernel("D1");
            // DataStorageTools reaches the store only through this service id; the storage tests
            // assert that without it, storing gives false and reads give null.
            kernel.ServicesManager.RegisterSynchronousService("DtmStorage", new DtmStorageService().Execute);
            ParametersManagerPort parametersManager = new ParametersManagerPort();
            // Each path maps to a Configuration whose "Status" parameter holds an "enabled"
            // attribute, the chain that _GetFunctionEnableAttribute is asserted to follow.
            foreach (string functionPath in new[] { "A", "B" })
            {
                Parameter status = new Parameter();
                status.Add("enabled", new BooleanAttribute(true));
                Configuration configuration = new Configuration();
                configuration.Add("Status", status);
                parametersManager.Add(functionPath, configuration);
            }
            FunctionsManagerBrick brick = new FunctionsManagerBrick();
            brick.functionsProvider = new FunctionsProvider();
            brick.parametersManager = parametersManager;
            // The brick is looked up under the domain id followed by
            // "#FunctionModule#FunctionModule.DD.UserFunctions", here
            // "D1#FunctionModule#FunctionModule.DD.UserFunctions"; under any other path the
            // lookups give null.
            kernel.ElementsProvider.Add(kernel.DomainId + "#FunctionModule#FunctionModule.DD.UserFunctions", brick);
            FunctionsManagerTools functionsManagerTools = FunctionsManagerTools._GetFunctionsManagerTools(kernel);
            // The tests assert that linking is refused on a kernel whose tools were not
            // initialized, so this has to run before _AddFunctionPathToDisable.
            functionsManagerTools.Initialize();

            //------------------------------------------------------------------
            //  Storage

            DataStorageTools storage = new DataStorageTools(kernel);
            Console.WriteLine("stored: {0}", storage.StoreDtmData("greeting", "hello"));
            Console.WriteLine("read back: {0}", storage.GetDtmData("greeting"));

            //------------------------------------------------------------------
            //  Functions: A disables B

            Console.WriteLine("link A to B: {0}", FunctionsManagerTools._AddFunctionPathToDisable(kernel, "A", "B"));
            FunctionsManagerTools._ActivateFunction(kernel, "A");
            // Expected False: A is linked to disable B, so activating A turns B's enabled
            // attribute off.
            Console.WriteLine("B enabled after A is activated: {0}", FunctionsManagerTools._GetFunctionEnableAttribute(kernel, "B").AsBoolean());
            FunctionsManagerTools._DeactivateFunction(kernel, "A");
            // Expected True: A was the only activator holding B off.
            Console.WriteLine("B enabled after A is deactivated: {0}", FunctionsManagerTools._GetFunctionEnableAttribute(kernel, "B").AsBoolean());
            FunctionsManagerTools._ActivateFunction(kernel, "A");
            // A is active again, so B is off until this call; the tests assert that removing the
            // link gives B back at once, so the next line prints True.
            Console.WriteLine("unlink A from B: {0}", FunctionsManagerTools._RemoveFunctionPathToDisable(kernel, "A", "B"));
            Console.WriteLine("B enabled after A is activated again and unlinked: {0}", FunctionsManagerTools._GetFunctionEnableAttribute(kernel, "B").AsBoolean());
            // The tests assert that Release drops every link and leaves a function that is being
            // held off still off; here B is already back on.
            functionsManagerTools.Release();

            //------------------------------------------------------------------
            //  Checksum and library

            if (args.Length >= 2)
            {
                // Convert.FromHexString throws FormatException on an odd-length or non-hex string,
                // so a bad second argument ends the program here; the key list holds one hash.
                Console.WriteLine("checksum valid: {0}", ChecksumValidator.ValidateChecksum(args[0], new[] { Convert.FromHexString(args[1]) }));
                IntPtr handle = LibraryManager.LibraryLoader(args[0]);
                // A zero handle counts as not loaded.
                Console.WriteLine("library loaded: {0}", handle != IntPtr.Zero);
                Console.WriteLine("library freed: {0}", LibraryManager.LibraryUnLoader(handle));
            }
            else
            {
                Console.WriteLine("To check and load a native library: dotnet run --project example -- <file> <md5 in hex>");
            }
        }
    }
}
