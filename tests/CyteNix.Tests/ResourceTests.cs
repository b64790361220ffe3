/*
 * Checks that two TelerikMessages properties return their English texts, a single word and a full
 * sentence.
 */
using CyteNix.Resources;

namespace CyteNix.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void TelerikMessagesReturnTheirEnglishText()
        {
            Assert.Equal("Average", TelerikMessages.Aggregate_Average);
            Assert.Equal("Are you sure you want to permanently delete the selected items?", TelerikMessages.FileManager_ConfirmDeleteText);
        }
    }
}
