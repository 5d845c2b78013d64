using System.Net.WebSockets;
using YiddishDesktop.Core;

namespace YiddishDesktop.Tests;

public class EngineTests
{
    [Fact]
    public void Builds() => Assert.Equal("/v1/dictation/live", Protocol.Path);
}
