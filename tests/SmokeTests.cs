using Xunit;
public class SmokeTests { [Fact] public void Runs() { Assert.True(new MidaDor.Configuration.CFGHelper() != null); } }
