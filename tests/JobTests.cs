using Xunit;

public class JobTests
{
    [Fact]
    public void Placeholder() { Assert.True(true); }
}
