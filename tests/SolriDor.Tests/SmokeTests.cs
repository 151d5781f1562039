using Xunit;
namespace SolriDor.Tests { public class SmokeTests { [Fact] public void Runs() { Assert.True(true); } } }
