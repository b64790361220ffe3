namespace CyteNix.Tests
{
    public class DebugTests
    {
        [Fact]
        public void Debug()
        {
            var sample = new Sample();
            var vm = sample.Load();
            Assert.Equal("", string.Join(";", sample.Messages));
            Assert.Equal(3, vm.Documents.Count);
        }
    }
}
