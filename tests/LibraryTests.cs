/*
 * Checks BrabezoService registration against AKRTransInterface. Also checks that TransactionStore
 * gives back a stored id, an empty string for an unknown key and false for a failed write.
 */
using System;
using AlteNor;
using SVCHostAdapter;
using Xunit;
using static Tests.Frames;

namespace Tests
{
    public class LibraryTests
    {
        [Fact]
        public void RegisterClient_AcceptsAGoodPinAndRefusesABlankOne()
        {
            BrabezoError error;
            // REG1 and REG2 differ because AKRTransInterface refuses a client ID that has
            // registered before.
            Assert.True(new BrabezoService(Settings("REG1", "1234"), Log).RegisterClient(out error));

            Assert.False(new BrabezoService(Settings("REG2", ""), Log).RegisterClient(out error));
            Assert.Equal("Invalid registration PIN!", error.Message);
        }

        [Fact]
        public void TransactionStore_ReadsBackWhatWasPut()
        {
            // A fresh GUID key keeps entries from earlier runs from matching.
            string key = Guid.NewGuid().ToString();

            Assert.True(TransactionStore.PutTransactionId(key, "T-42", Log));
            Assert.Equal("T-42", TransactionStore.GetTransactionId(key, Log));
            Assert.Equal("", TransactionStore.GetTransactionId(key + "-unknown", Log));
            // A write that fails says so
            Assert.False(TransactionStore.PutTransactionId("missing\\" + key, "T-43", Log));
        }
    }
}
