/*
 * Tests the function links of FunctionsManagerTools on a kernel whose brick holds functions A, B
 * and C, all enabled. A link makes activating one function turn another's enabled attribute off
 * until every activator of it is deactivated. The tests also check how ChangeFrom calls from other
 * senders interact with links, and what removing a link and Release do. They check what each
 * lookup returns and when it is null, and that links are refused before Initialize or for an empty
 * path.
 */
namespace Program.Tests
{
    using ArchitectureLayer.Architecture;
    using ATV71Dtm.Drive.DeviceServices.Common.Tools;
    using ATV71Dtm.Services.Common.Common.DtmStorage;
    using DD.FM.Architecture;
    using log4net;
    using log4net.Appender;
    using log4net.Config;
    using ParametersManager.Architecture;
    using ParametersManager.Valorizations.Attributes;
    using ParametersManager.Valorizations.Configurations;
    using ParametersManager.Valorizations.Parameters;
    using Xunit;

    public class FunctionsManagerToolsTests
    {
        /// <summary>
        /// A kernel for domain "D1" with the storage service and a functions brick holding the
        /// enabled functions A, B and C; its FunctionsManagerTools is initialized.
        /// </summary>
        private static Kernel NewKernel()
        {
            Kernel kernel = new Kernel("D1");
            kernel.ServicesManager.RegisterSynchronousService("DtmStorage", new DtmStorageService().Execute);
            ParametersManagerPort parametersManager = new ParametersManagerPort();
            foreach (string functionPath in new[] { "A", "B", "C" })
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
            // The path matches domain "D1"; a brick under another domain's path is not found, as
            // the D2 case in the lookups test shows.
            kernel.ElementsProvider.Add("D1#FunctionModule#FunctionModule.DD.UserFunctions", brick);
            // Links are refused until this runs.
            FunctionsManagerTools._GetFunctionsManagerTools(kernel).Initialize();
            return kernel;
        }

        /// <summary>
        /// Gives the "enabled" attribute of the function's "Status" parameter, or null when the
        /// function or the brick is missing.
        /// </summary>
        private static IAttribute Enable(IKernel kernel, string functionPath)
        {
            return FunctionsManagerTools._GetFunctionEnableAttribute(kernel, functionPath);
        }

        [Fact]
        public void ActivatingALinkedFunction_DisablesTheOther_UntilEveryActivatorIsDeactivated()
        {
            Kernel kernel = NewKernel();
            Assert.True(FunctionsManagerTools._AddFunctionPathToDisable(kernel, "A", "B"));
            // B now has two activators, A and C.
            Assert.True(FunctionsManagerTools._AddFunctionPathToDisable(kernel, "C", "B"));

            FunctionsManagerTools._ActivateFunction(kernel, "A");
            Assert.False(Enable(kernel, "B").AsBoolean());
            FunctionsManagerTools._DeactivateFunction(kernel, "A");
            Assert.True(Enable(kernel, "B").AsBoolean());

            FunctionsManagerTools._ActivateFunction(kernel, "A");
            FunctionsManagerTools._ActivateFunction(kernel, "C");
            // A and C are both active and holding B off; deactivating A leaves C holding it, so B
            // stays false until C is deactivated too.
            FunctionsManagerTools._DeactivateFunction(kernel, "A");
            Assert.False(Enable(kernel, "B").AsBoolean());
            FunctionsManagerTools._DeactivateFunction(kernel, "C");
            Assert.True(Enable(kernel, "B").AsBoolean());
        }

        [Fact]
        public void AnOutsideDisable_HoldsUntilTheSameSenderEnables_AndAnOutsideEnableIsRevertedWhileAnActivatorHolds()
        {
            Kernel kernel = NewKernel();
            FunctionsManagerTools._AddFunctionPathToDisable(kernel, "A", "B");
            IAttribute enable = Enable(kernel, "B");

            // A change from another sender turns B off. Deactivating A is expected not to turn it
            // back on, because only a true from that same sender restores it.
            enable.ChangeFrom("someone", false);
            FunctionsManagerTools._ActivateFunction(kernel, "A");
            FunctionsManagerTools._DeactivateFunction(kernel, "A");
            Assert.False(enable.AsBoolean());
            enable.ChangeFrom("someone", true);
            Assert.True(enable.AsBoolean());

            FunctionsManagerTools._ActivateFunction(kernel, "A");
            // While A is active, a true from any sender is expected to be reverted at once, so B
            // reads false right after ChangeFrom.
            enable.ChangeFrom("other", true);
            Assert.False(enable.AsBoolean());
        }

        [Fact]
        public void RemovingALink_GivesTheFunctionBackWhileTheActivatorIsActive()
        {
            Kernel kernel = NewKernel();
            FunctionsManagerTools._AddFunctionPathToDisable(kernel, "A", "B");
            FunctionsManagerTools._ActivateFunction(kernel, "A");

            // Removing the link while A is active is asserted to enable B at once, and a further
            // activation of A no longer touches it.
            Assert.True(FunctionsManagerTools._RemoveFunctionPathToDisable(kernel, "A", "B"));
            Assert.True(Enable(kernel, "B").AsBoolean());
            FunctionsManagerTools._ActivateFunction(kernel, "A");
            Assert.True(Enable(kernel, "B").AsBoolean());
        }

        [Fact]
        public void Release_KeepsAHeldFunctionOff_AndDropsAllLinks()
        {
            Kernel kernel = NewKernel();
            FunctionsManagerTools functionsManagerTools = FunctionsManagerTools._GetFunctionsManagerTools(kernel);
            FunctionsManagerTools._AddFunctionPathToDisable(kernel, "A", "B");
            FunctionsManagerTools._AddFunctionPathToDisable(kernel, "C", "A");
            // A is active and holds B off; C is linked to A but not active, so A stays enabled.
            FunctionsManagerTools._ActivateFunction(kernel, "A");

            // Release is expected to leave B off because it was held when released, leave A
            // enabled, and drop all links, so a new link is refused until Initialize runs again.
            functionsManagerTools.Release();
            Assert.False(Enable(kernel, "B").AsBoolean());
            Assert.True(Enable(kernel, "A").AsBoolean());
            Assert.False(FunctionsManagerTools._AddFunctionPathToDisable(kernel, "A", "B"));

            // B is turned back on by hand so the second round starts clean. After Initialize
            // neither old link exists, so activating A and C changes nothing.
            Enable(kernel, "B").ChangeFrom("someone", true);
            functionsManagerTools.Initialize();
            FunctionsManagerTools._ActivateFunction(kernel, "A");
            FunctionsManagerTools._ActivateFunction(kernel, "C");
            Assert.True(Enable(kernel, "B").AsBoolean());
            Assert.True(Enable(kernel, "A").AsBoolean());
        }

        [Fact]
        public void Lookups_GiveWhatTheKernelHolds_OrNull()
        {
            Kernel kernel = NewKernel();
            // The expected objects come straight from the kernel and the brick, so the asserts
            // check identity, not equal values.
            FunctionsManagerBrick brick = kernel.ElementsProvider.GetElement<FunctionsManagerBrick>("D1#FunctionModule#FunctionModule.DD.UserFunctions");
            IConfiguration configuration = (IConfiguration)brick.parametersManager.GetElement("B");

            Assert.Same(brick, FunctionsManagerTools._GetFunctionsManagerBrick(kernel));
            Assert.Same(brick.functionsProvider, FunctionsManagerTools._GetFunctionsProvider(kernel));
            Assert.Same(brick.parametersManager, FunctionsManagerTools._GetFunctionsParametersManager(kernel));
            Assert.Same(configuration, FunctionsManagerTools._GetFunctionConfiguration(kernel, "B"));
            Assert.Same(configuration.GetParameter("Status"), FunctionsManagerTools._GetFunctionStatusParameter(kernel, "B"));
            Assert.Same(configuration.GetParameter("Status").GetAttribute("enabled"), Enable(kernel, "B"));
            // "Z" has no configuration, so the lookup is expected to stop at null instead of
            // throwing.
            Assert.Null(FunctionsManagerTools._GetFunctionStatusParameter(kernel, "Z"));
            Assert.Null(Enable(kernel, "Z"));

            // The MemoryAppender collects the log4net events of the tools' assembly repository, so
            // the missing-brick message can be checked at the end.
            MemoryAppender appender = new MemoryAppender();
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(FunctionsManagerTools).Assembly), appender);
            // Domain "D2" gives the path "D2#FunctionModule#FunctionModule.DD.UserFunctions", and
            // nothing is added under it.
            Kernel kernelWithoutBrick = new Kernel("D2");
            kernelWithoutBrick.ServicesManager.RegisterSynchronousService("DtmStorage", new DtmStorageService().Execute);
            Assert.Null(FunctionsManagerTools._GetFunctionsManagerBrick(kernelWithoutBrick));
            Assert.Null(FunctionsManagerTools._GetFunctionsProvider(kernelWithoutBrick));
            Assert.Null(FunctionsManagerTools._GetFunctionsParametersManager(kernelWithoutBrick));
            Assert.Null(Enable(kernelWithoutBrick, "B"));
            Assert.Contains(appender.GetEvents(), loggingEvent => loggingEvent.RenderedMessage.Contains("can not find functions manager from path \"D2#FunctionModule#FunctionModule.DD.UserFunctions\""));
        }

        [Fact]
        public void Links_AreRefusedBeforeInitialize_AndForAnEmptyPath()
        {
            // No brick is added and Initialize is not called, so the link is expected to be
            // refused.
            Kernel kernel = new Kernel("D1");
            kernel.ServicesManager.RegisterSynchronousService("DtmStorage", new DtmStorageService().Execute);
            Assert.False(FunctionsManagerTools._AddFunctionPathToDisable(kernel, "A", "B"));

            FunctionsManagerTools._GetFunctionsManagerTools(kernel).Initialize();
            // After Initialize, an empty function path or an empty path to disable is refused, and
            // so is removing a link to an empty path; string.Empty and "" are the same value.
            Assert.False(FunctionsManagerTools._AddFunctionPathToDisable(kernel, "", "B"));
            Assert.False(FunctionsManagerTools._AddFunctionPathToDisable(kernel, "A", string.Empty));
            Assert.False(FunctionsManagerTools._RemoveFunctionPathToDisable(kernel, "A", ""));
        }
    }
}
