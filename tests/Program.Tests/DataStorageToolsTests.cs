/*
 * Tests DataStorageTools against a real DtmStorageService registered as "DtmStorage", using both
 * the instance methods and the static ones that take a kernel, and checks that both reach the same
 * store. The cases are store and read back, read-only protection, get-with-store, get-with-create
 * with either creator, and remove. The last case covers the false or null results when the kernel
 * is null or has no storage service.
 */
namespace Program.Tests
{
    using ArchitectureLayer.Architecture;
    using ATV71Dtm.Services.Common.Common;
    using ATV71Dtm.Services.Common.Common.DtmStorage;
    using Xunit;

    public class DataStorageToolsTests
    {
        /// <summary>
        /// A fresh kernel and service for each test, so no entries carry over from one test to the
        /// next.
        /// </summary>
        private static Kernel NewKernel()
        {
            Kernel kernel = new Kernel("D1");
            kernel.ServicesManager.RegisterSynchronousService("DtmStorage", new DtmStorageService().Execute);
            return kernel;
        }

        [Fact]
        public void StoredData_IsReadBack_AndAReadOnlyEntryIsNotReplaced()
        {
            Kernel kernel = NewKernel();
            DataStorageTools storage = new DataStorageTools(kernel);
            object first = new object();
            object second = new object();

            Assert.True(storage.StoreDtmData("id", first));
            Assert.Same(first, DataStorageTools._GetDtmData(kernel, "id"));
            // The fourth argument true marks "id" read-only. Execute then skips later Store
            // requests for it and returns the kept second object, so the next store is asserted
            // false and "id" still holds second.
            Assert.True(DataStorageTools._StoreDtmData(kernel, "id", second, true));
            Assert.False(storage.StoreDtmData("id", first));
            Assert.Same(second, storage.GetDtmData("id"));
        }

        [Fact]
        public void GetWithStore_KeepsTheFirstData()
        {
            Kernel kernel = NewKernel();
            object first = new object();

            // Nothing is kept under "id" yet, so the given data is added and returned; the next
            // call finds it and its new object is ignored.
            Assert.Same(first, DataStorageTools._GetDtmDataWithStore(kernel, "id", first));
            Assert.Same(first, new DataStorageTools(kernel).GetDtmDataWithStore("id", new object()));
        }

        [Fact]
        public void GetWithCreate_CallsEachCreatorOnce_AndHandsOnItsArguments()
        {
            Kernel kernel = NewKernel();
            DataStorageTools storage = new DataStorageTools(kernel);
            int parameterLessCalls = 0;
            int parameterizedCalls = 0;
            object[] received = null;
            // Each creator counts its calls, so the test can show the service runs a creator only
            // when nothing is kept under the id.
            DataStorageTools.DataParameterLessCreatorDefault parameterLessCreator = new DataStorageTools.DataParameterLessCreatorDefault(() => { parameterLessCalls++; return new object(); });
            DataStorageTools.DataParameterizedCreatorDefault parameterizedCreator = new DataStorageTools.DataParameterizedCreatorDefault(arguments => { parameterizedCalls++; received = arguments; return new object(); });

            object created = storage.GetDtmDataWithCreate("a", parameterLessCreator);
            Assert.NotNull(created);
            Assert.Same(created, DataStorageTools._GetDtmDataWithCreate(kernel, "a", parameterLessCreator));
            // Execute casts to IDataParameterizedCreator only when the request carries creator
            // arguments at index 4. The later call with 2 finds "b" kept and never reaches the
            // creator, which is why received stays [1, "x"].
            object made = DataStorageTools._GetDtmDataWithCreate(kernel, "b", parameterizedCreator, 1, "x");
            Assert.NotNull(made);
            Assert.Same(made, storage.GetDtmDataWithCreate("b", parameterizedCreator, 2));

            Assert.Equal(1, parameterLessCalls);
            Assert.Equal(1, parameterizedCalls);
            Assert.Equal(new object[] { 1, "x" }, received);
        }

        [Fact]
        public void Remove_GivesTheDataBack_ThenGetGivesNull()
        {
            Kernel kernel = NewKernel();
            object data = new object();
            // Remove returns what was held and also clears any read-only mark; a second remove
            // finds nothing and gives null.
            DataStorageTools._StoreDtmData(kernel, "id", data);

            Assert.Same(data, new DataStorageTools(kernel).RemoveDtmData("id"));
            Assert.Null(DataStorageTools._GetDtmData(kernel, "id"));
            Assert.Null(DataStorageTools._RemoveDtmData(kernel, "id"));
        }

        [Fact]
        public void NullKernel_OrNoStorageService_GivesFalseOrNull()
        {
            // With a null kernel every call is asserted to give false or null rather than throw.
            DataStorageTools storage = new DataStorageTools(null);

            Assert.False(storage.StoreDtmData("id", new object()));
            Assert.Null(storage.GetDtmData("id"));
            Assert.Null(storage.GetDtmDataWithStore("id", new object()));
            Assert.Null(storage.GetDtmDataWithCreate("id", new DataStorageTools.DataParameterLessCreatorDefault(() => new object())));
            Assert.Null(storage.GetDtmDataWithCreate("id", new DataStorageTools.DataParameterizedCreatorDefault(arguments => new object())));
            Assert.Null(storage.RemoveDtmData("id"));

            // ExecuteInternalService gives null when no service is registered under the id, and
            // the static calls are asserted to turn that into false or null.
            Kernel kernelWithoutStorage = new Kernel("D1");
            Assert.False(DataStorageTools._StoreDtmData(kernelWithoutStorage, "id", new object()));
            Assert.Null(DataStorageTools._GetDtmData(kernelWithoutStorage, "id"));
        }
    }
}
